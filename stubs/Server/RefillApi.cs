// Stand-in for the pharmacy web API: the Contact and Refill routes (refill contacts, Rx barcodes,
// refill validation and submission, push tokens, med-sync leads, transfers with a label photo).
using System.Globalization;
using System.Text.Json.Nodes;

namespace TorvaNia.Server
{
    /// <summary>
    /// Contact/* and Refill/*. The calls that send X-ContactId need a contact created by
    /// Contact/SubmitRefillContactInfo.
    /// </summary>
    public static class RefillApi
    {
        public static void Map(WebApplication app, PharmacyState s)
        {
            app.Post(s, "Contact/SubmitRefillContactInfo", c =>
            {
                if (string.IsNullOrWhiteSpace(c.S("nvcFirstName")) || string.IsNullOrWhiteSpace(c.S("nvcLastName")))
                    return Reply.Fail("First and last name are required.");
                var id = Guid.NewGuid();
                s.Contacts[id] = Contact(c, new ContactRecord());
                return Reply.Ok(id.ToString());
            });

            app.Post(s, "Contact/UpdateRefillContactInfo", c =>
            {
                if (ContactProblem(s, c) is string problem)
                    return Reply.Fail(problem);
                if (string.IsNullOrWhiteSpace(c.S("nvcFirstName")) || string.IsNullOrWhiteSpace(c.S("nvcLastName")))
                    return Reply.Fail("First and last name are required.");
                Contact(c, s.Contacts[c.ContactId.Value]);
                return Reply.Ok(c.ContactId.ToString());
            });

            // The Rx-number rule, for typed and scanned codes alike: spaces and dashes are ignored,
            // and an "RX" prefix; what is left must be digits. 7 digits are the Rx number itself.
            // 11 digits are a label barcode: the 4-digit number of one of the company's stores
            // (vcCompanyStoreID) followed by the 7-digit Rx number. Any other code holds no Rx number.
            app.Post(s, "Refill/ParseBarcode", c =>
            {
                var code = (c.S("vcRefillNumber") ?? c.S("barcode") ?? "").Replace(" ", "").Replace("-", "");
                if (code.StartsWith("RX", StringComparison.OrdinalIgnoreCase))
                    code = code[2..];
                if (code.Length == 0 || !code.All(char.IsAsciiDigit))
                    return Reply.Fail("This code holds no Rx number: an Rx number has digits only.");
                if (code.Length == 7)
                    return Reply.Ok(code);
                if (code.Length == 11 && s.Stores.Any(st => st.vcCompanyStoreID == code[..4]))
                    return Reply.Ok(code[4..]);
                if (code.Length == 11)
                    return Reply.Fail($"This label comes from store {code[..4]}, which is not one of ours.");
                return Reply.Fail("This code holds no Rx number: type the 7-digit Rx number from the label.");
            });

            // Checks each Rx for pickup at the target store (PharmacyState.Check) and records the
            // batch. A batch with an Rx from another company store is an internal transfer: it is
            // submitted here, since the app then submits nothing.
            app.Post(s, "Refill/ValidateRefillNew", c =>
            {
                if (ContactProblem(s, c) is string problem)
                    return Reply.Fail(problem);
                var contact = s.Contacts[c.ContactId.Value];
                var pickup = s.Store(c.I("iTargetStoreID") > 0 ? c.I("iTargetStoreID") : c.I("iSourceStoreID"));
                if (pickup == null || !pickup.HasPharmacy)
                    return Reply.Fail("Choose a store with a pharmacy.");
                var rxNumbers = c.Body["RxNumbers"] as JsonArray;
                if (rxNumbers == null || rxNumbers.Count == 0)
                    return Reply.Fail("No Rx numbers were given.");

                var batch = new BatchRecord { Id = s.Batches.Count + 1, StoreId = pickup.iStoreID, ContactId = c.ContactId.Value, PatientToken = c.G("idPatientToken") };
                foreach (JsonObject set in rxNumbers)
                {
                    var item = new BatchItem
                    {
                        Number = (string)set["vcRefillNumber"],
                        AutoRefill = (int?)set["iAutoRefillRequested"] ?? 0,
                        EntryMethod = (int?)set["iRxEntryMethod"] ?? 0
                    };
                    var (patient, rx) = s.FindRx(item.Number);
                    var check = rx == null ? new RxCheck(false, "Rx number not found", $"We could not find Rx {item.Number} at our pharmacies. Check the number on the label.")
                        : batch.PatientToken != Guid.Empty && patient.Token != batch.PatientToken ? new RxCheck(false, "Not on this profile", $"Rx {item.Number} is not on this patient's profile.")
                        : batch.PatientToken == Guid.Empty && !string.Equals(patient.LastName, contact.LastName?.Trim(), StringComparison.OrdinalIgnoreCase) ? new RxCheck(false, "Name does not match", $"The last name given does not match the records for Rx {item.Number}.")
                        : s.Check(rx, pickup);
                    (item.Ok, item.Message, item.Detail, item.CompanyStoreID) = (check.Ok, check.Message, check.Detail, s.Store(rx?.Store ?? 0)?.vcCompanyStoreID);
                    batch.InternalTransfer |= check.Transfer;
                    batch.Items.Add(item);
                }
                s.Batches[batch.Id] = batch;
                if (batch.InternalTransfer)
                    Submit(s, batch, null);
                return Reply.Ok(new
                {
                    iValidationTokenID = batch.Id,
                    wSuccess = batch.Items.Any(i => i.Ok),
                    iBatchID = batch.Id,
                    bIsInternalTransfer = batch.InternalTransfer,
                    RxSet = batch.Items.Select((item, i) => RxSet(item, i))
                });
            });

            app.Post(s, "Refill/InsertPushTokens", c =>
            {
                if (BatchProblem(s, c, c.I("iBatchID")) is string problem)
                    return Reply.Fail(problem);
                var batch = s.Batches[c.I("iBatchID")];
                foreach (var token in c.Body["PushTokens"] as JsonArray ?? new JsonArray())
                    batch.PushTokens.Add($"{token?["vcPlatform"]}:{token?["vcToken"]}");
                return Reply.Ok(batch.PushTokens.Count);
            });

            // The pickup time is dtRefillDate when it lies ahead, else the store's first pickup time.
            app.Post(s, "Refill/SubmitRefill", c =>
            {
                if (BatchProblem(s, c, c.I("iBatchID")) is string problem)
                    return Reply.Fail(problem);
                var batch = s.Batches[c.I("iBatchID")];
                if (batch.Submitted)
                    return Reply.Fail("This refill was submitted already.");
                var pickupTime = c.T("dtRefillDate");
                Submit(s, batch, pickupTime > s.Now ? pickupTime : null);
                var medsync = s.BrandSetting("medsync");
                return Reply.Ok(new
                {
                    wSuccess = batch.Items.Any(i => i.Ok),
                    ResultMessage = $"{batch.Items.Count(i => i.Ok)} of {batch.Items.Count} prescriptions were sent to the pharmacy.",
                    RXResults = batch.Items.Select((item, i) => RxSet(item, i)),
                    Settings = medsync == null ? new JsonArray() : new JsonArray(new JsonObject
                    {
                        ["vcKeyName"] = "medsync",
                        ["vcStringValue"] = (string)medsync["vcStringValue"],
                        ["fNumericValue"] = (float?)medsync["fNumericValue"] ?? 0,
                        ["bIntValue"] = (int?)medsync["bIntValue"] ?? 0
                    })
                });
            });

            app.Post(s, "Refill/MedSyncPostLead", c =>
            {
                var id = c.I("iRequestBatchID");
                if (!s.Batches.TryGetValue(id, out var batch) || !batch.Submitted)
                    return Reply.Fail("Unknown refill request.");
                if (!s.BrandFlag("medsync"))
                    return Reply.Fail("Medication synchronization is not offered.");
                if (!s.MedSyncLeads.Contains(id))
                    s.MedSyncLeads.Add(id);
                // The app shows the errorMessage of a successful reply (RefillController.MedSyncPostLead).
                return Reply.Ok(id, errorMessage: "A pharmacist will call you about synchronizing your refills.");
            });

            // Needs the contact, a destination store with a pharmacy, the patient's name, date of
            // birth and phone, the old pharmacy's phone, and the Rx number unless all are to move.
            app.Post(s, "Refill/SubmitTransferWithImage", c =>
            {
                if (ContactProblem(s, c) is string problem)
                    return Reply.Fail(problem);
                var store = s.Store(c.I("iDstStoreID"));
                if (store == null || !store.HasPharmacy)
                    return Reply.Fail("The chosen store does not exist or has no pharmacy.");
                var dob = c.T("dtDateOfBirth");
                var missing = new[]
                {
                    string.IsNullOrWhiteSpace(c.S("nvcFirstname")) ? "first name" : null,
                    string.IsNullOrWhiteSpace(c.S("nvcLastname")) ? "last name" : null,
                    dob == null || dob.Value.Year < 1900 || dob > s.Now ? "date of birth" : null,
                    Reply.Digits(c.S("vcPatientPhone")).Length != 10 ? "patient phone" : null,
                    Reply.Digits(c.S("vcStorePhone")).Length != 10 ? "old pharmacy phone" : null,
                    string.IsNullOrWhiteSpace(c.S("vcOriginatingRxNumber")) && !c.B("bTransferAll") ? "Rx number" : null
                }.Where(m => m != null).ToList();
                if (missing.Count > 0)
                    return Reply.Fail("Missing or not valid: " + string.Join(", ", missing) + ".");
                if (Reply.Digits(c.S("vcStorePhone")) == store.vcPharmacyPhone || Reply.Digits(c.S("vcStorePhone")) == store.vcStorePhone)
                    return Reply.Fail("The old pharmacy is the store you chose; nothing to transfer.");
                byte[] image = null;
                if (!string.IsNullOrEmpty(c.S("vcTransferImageString")))
                {
                    try
                    {
                        image = Convert.FromBase64String(c.S("vcTransferImageString"));
                    }
                    catch (FormatException)
                    {
                        return Reply.Fail("The label photo could not be read.");
                    }
                }
                var transfer = new TransferRecord
                {
                    Id = s.Transfers.Count + 1,
                    ContactId = c.ContactId.Value,
                    DstStoreId = store.iStoreID,
                    FirstName = c.S("nvcFirstname").Trim(),
                    LastName = c.S("nvcLastname").Trim(),
                    Dob = dob.Value,
                    PatientPhone = Reply.Digits(c.S("vcPatientPhone")),
                    OldPharmacyPhone = Reply.Digits(c.S("vcStorePhone")),
                    RxNumber = c.S("vcOriginatingRxNumber"),
                    TransferAll = c.B("bTransferAll"),
                    ImageMimeType = image == null ? null : c.S("vcTransferImageMimeType"),
                    Image = image,
                    Received = s.Now
                };
                s.Transfers.Add(transfer);
                Console.WriteLine($"[transfer {transfer.Id}] to {store.nvcStoreName}: Rx {transfer.RxNumber}{(transfer.TransferAll ? " (all)" : "")}, photo {image?.Length ?? 0} bytes");
                return Reply.Ok($"T{transfer.Id:0000}", $"Transfer request T{transfer.Id:0000} was sent to {store.nvcStoreName}.");
            });
        }

        static ContactRecord Contact(Call c, ContactRecord contact)
        {
            contact.FirstName = c.S("nvcFirstName").Trim();
            contact.LastName = c.S("nvcLastName").Trim();
            contact.Phone = c.S("vcPhoneNumber");
            contact.Email = c.S("nvcEmail");
            contact.PatientToken = c.G("idPatientToken");
            return contact;
        }

        static string ContactProblem(PharmacyState s, Call c) =>
            c.ContactId == null ? "A contact is required (X-ContactId)."
            : !s.Contacts.ContainsKey(c.ContactId.Value) ? "Unknown contact: enter your contact details again."
            : null;

        static string BatchProblem(PharmacyState s, Call c, int batchId) =>
            ContactProblem(s, c)
            ?? (!s.Batches.TryGetValue(batchId, out var batch) ? "Unknown refill request."
            : batch.ContactId != c.ContactId ? "This refill request belongs to another contact."
            : null);

        /// <summary>
        /// Refills every Rx of the batch that still passes its check, for pickup at pickupTime or
        /// the store's first pickup time; the items keep the outcome.
        /// </summary>
        static void Submit(PharmacyState s, BatchRecord batch, DateTime? pickupTime)
        {
            var store = s.Store(batch.StoreId);
            var promise = pickupTime ?? s.PickupTimes(store).DefaultIfEmpty(s.Now.AddHours(1)).First();
            foreach (var item in batch.Items.Where(i => i.Ok))
            {
                var (_, rx) = s.FindRx(item.Number);
                var check = s.Check(rx, store);
                if (!check.Ok)
                {
                    (item.Ok, item.Message, item.Detail) = (false, check.Message, check.Detail);
                    continue;
                }
                s.ApplyRefill(rx, store, promise, item.AutoRefill == 1);
                item.Message = "Refill submitted";
                item.Detail = $"Rx {rx.Number} will be ready at {store.nvcStoreName} from {promise.ToString("ddd MMM d, h:mm tt", CultureInfo.InvariantCulture)}.";
            }
            batch.Submitted = true;
        }

        /// <summary>An RxSetInfo: refill message and detail when refillable, info message and detail when not.</summary>
        static object RxSet(BatchItem item, int index) => new
        {
            iKeyID = index + 1,
            vcRefillNumber = item.Number,
            iRxEntryMethod = item.EntryMethod,
            iAutoRefillRequested = item.AutoRefill,
            iIsRefillable = item.Ok ? 1 : 0,
            vcCompanyStoreID = item.CompanyStoreID,
            vcRXRefillMessage = item.Ok ? item.Message : null,
            vcRXRefillDetail = item.Ok ? item.Detail : null,
            vcRXInfoMessage = item.Ok ? null : item.Message,
            vcRXInfoDetail = item.Ok ? null : item.Detail
        };
    }
}
