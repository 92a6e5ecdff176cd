/*
 * Drives a pickup-time picker for the refill flow. It formats the store's available times as
 * display strings and chooses an initial selection. Whenever SelectedTime changes, it writes the
 * chosen time into the shared RefillModel. SetPickupInfo must come before SelectedTime is set,
 * since the change handler indexes into PickupInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using TorvaNia.Base.Models;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.ViewModels
{
    public class PickupTimeViewModel : Bindable
    {
        public RefillModel Refill;
        public CompanyStorePickupInfo PickupInfo;

        public int SelectedTime
        {
            get => Get<int>();
            set => Set(value);
        }

        public IList PickupTimes
        {
            get => Get<IList>();
            set => Set(value);
        }

        public ICommand ContinueClicked
        {
            get => Get<ICommand>();
            set => Set(value);
        }

        public ICommand CancelClicked
        {
            get => Get<ICommand>();
            set => Set(value);
        }


        public PickupTimeViewModel( RefillModel refill)
        {
            this.Refill = refill;
        }


        public void SetPickupInfo(CompanyStorePickupInfo info)
        {
            PickupInfo = info;

            ResetTime();
        }


        public void ResetTime()
        {
            // Without any pickup times, the list and selection are left as they were.
            if (PickupInfo == null ||
                PickupInfo.PickupTimes == null ||
                PickupInfo.PickupTimes.Length == 0) return;


            var pickupTimes = new List<string>();

            // Each entry shows the short weekday, short month, day, and 12-hour time with AM or
            // PM.
            foreach (var t in PickupInfo.PickupTimes)
                pickupTimes.Add(t.ToString("ddd MMM d, h:mm tt"));

            PickupTimes = new List<string>(pickupTimes);

            var selectedIndex = -1;

            // If there was once a time selected before, pick that
            if (Refill.PickupTime != default(DateTime))
                selectedIndex = Array.IndexOf(PickupInfo.PickupTimes, Refill.PickupTime);

            if (selectedIndex == -1)
                // Pick the preferedTime
                selectedIndex = Array.IndexOf(PickupInfo.PickupTimes, PickupInfo.PreferredTime);


            //Covers case when preferred display is not in picker
            int finalSelectedTimeIndex;
            
            // A match at index 3 stays 3. No match, or a match at 0, gives -1, which the change
            // handler turns into 0, so both end on the first time.
            if (selectedIndex == -1 || selectedIndex == 0)
            {
                finalSelectedTimeIndex = -1;
            }
            else
            {
                finalSelectedTimeIndex = Math.Min(Math.Max(0, selectedIndex), PickupInfo.PickupTimes.Length - 1);
            }

            SelectedTime = finalSelectedTimeIndex;

        }


        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "SelectedTime")
            {
                // Setting 0 here re-enters this handler through Set, which stores PickupTimes[0];
                // the outer call then stores the same time. Assigning an unchanged index raises no
                // event, so Refill.PickupTime is not rewritten.
                if (this.SelectedTime < 0)
                    this.SelectedTime = 0;

                Refill.PickupTime = PickupInfo.PickupTimes[this.SelectedTime];
            }
        }
    }
}
