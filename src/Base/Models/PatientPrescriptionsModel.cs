/*
 * Splits a patient profile result into four prescription lists and keeps its pharmacy system and
 * history alongside.
 */
using System.Collections.Generic;
using TorvaNia.RxWebApi;

namespace TorvaNia.Base.Models
{
    public class PatientPrescriptionsModel
    {
        public PatientPrescriptionsModel(PatientProfileResult profile)
        {
            PharmacySystem = profile.PharmacySystem;
            ReadyPickup = new List<PatientProfile>();
            ReadyRefill = new List<PatientProfile>();
            InProgress = new List<PatientProfile>();
            Filled = new List<PatientProfile>();

            History = profile.PatientHistory;

            // A null profile list leaves all four lists empty rather than null.
            if (profile.PatientProfile != null)
            {
                foreach (var p in profile.PatientProfile)
                {
                    // Each prescription lands in exactly one list, checked in priority order:
                    // refillable first, then ready for pickup, then in progress, with anything
                    // else counted as filled. A record flagged both refillable and ready goes to
                    // ReadyRefill.
                    if (p.isRefillable == 1)
                        ReadyRefill.Add(p);
                    else if (p.isReadyAndWaiting == 1)
                        ReadyPickup.Add(p);
                    else if (p.isInProgress == 1)
                        InProgress.Add(p);
                    else
                        Filled.Add(p);
                }
            }

        }

        public int PharmacySystem { get; set; }

        public List<PatientProfile> ReadyPickup { get; set; }
        public List<PatientProfile> ReadyRefill { get; set; }
        public List<PatientProfile> InProgress { get; set; }
        public List<PatientProfile> Filled { get; set; }


        public List<PatientProfileHistory> History { get; set; }
    }
}
