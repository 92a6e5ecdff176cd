// Stand-in for the pharmacy web API: the Account and Patient routes (log in, create an account,
// recover and change passwords, SMS link, the account's patients, PINs and prescription profiles).
using System.Text.Json.Nodes;

namespace TorvaNia.Server
{
    /// <summary>
    /// Account/* and Patient/*. Calls that carry only a user token need a live session of that
    /// user, else they answer -122 as an expired session.
    /// </summary>
    public static class AccountApi
    {
        public static void Map(WebApplication app, PharmacyState s)
        {
            app.Post(s, "Account/SubmitLogin", c =>
            {
                var acct = s.AccountByName(c.S("vcUserName"));
                if (acct == null || acct.Password != c.S("vcPassword"))
                    return Reply.Fail("The user name or password is incorrect.");
                var owner = s.Patient(acct.UserToken);
                acct.LastLogin = s.Now;
                return Reply.Ok(new
                {
                    acct.UserName,
                    idUserToken = acct.UserToken,
                    idSessionToken = s.OpenSession(acct.UserToken),
                    owner?.FirstName,
                    owner?.LastName,
                    acct.Phone,
                    EmailAddress = acct.Email,
                    Metadata = acct.Metadata.ToJsonString()
                });
            });

            app.Post(s, "Account/CreateLogin", c =>
            {
                var name = c.S("username")?.Trim();
                if (string.IsNullOrEmpty(name))
                    return Reply.Fail("A user name is required.");
                if (s.AccountByName(name) != null)
                    return Reply.Fail("That user name is already taken.");
                if (PasswordProblem(s, c.S("password")) is string problem)
                    return Reply.Fail(problem);
                if (!(c.S("email") ?? "").Contains('@'))
                    return Reply.Fail("A valid email address is required.");
                var p = MatchRecord(s, c);
                if (p == null)
                    return Reply.Fail("We could not find a pharmacy record with that name, date of birth and Rx number at the chosen store.");
                if (s.AccountByToken(p.Token) != null)
                    return Reply.Fail("An account already exists for this patient.");
                s.Accounts.Add(new AccountRecord
                {
                    UserName = name,
                    Password = c.S("password"),
                    Email = c.S("email").Trim(),
                    Phone = p.Phone,
                    Zip = p.Zip,
                    UserToken = p.Token,
                    Metadata = new JsonObject { ["temporaryPassword"] = "False", ["smsenabled"] = "0", ["smsconfirmed"] = "0" },
                    Patients = { new PatientLink { Token = p.Token, Activated = true } }
                });
                return Reply.Ok(p.Token.ToString(), "Your account was created.");
            });

            app.Post(s, "Account/AddPatientAccount", c =>
            {
                var acct = s.AccountByToken(c.G("idUserToken"));
                if (acct == null)
                    return Reply.Fail("Unknown account.");
                if (acct.Password != c.S("password"))
                    return Reply.Fail("The account password is incorrect.");
                var p = MatchRecord(s, c);
                if (p == null)
                    return Reply.Fail("We could not find a pharmacy record with that name, date of birth and Rx number at the chosen store.");
                if (acct.Patients.Any(l => l.Token == p.Token))
                    return Reply.Fail("This patient is already on your account.");
                acct.Patients.Add(new PatientLink { Token = p.Token });
                return Reply.Ok(p.Token.ToString(), $"{p.FirstName} was added; enter the patient's PIN to see the prescriptions.");
            });

            app.Post(s, "Account/RemovePatientAccount", c =>
            {
                var acct = s.AccountByToken(c.G("idUserToken"));
                if (acct == null)
                    return Reply.Fail("Unknown account.");
                if (!s.UserOnline(acct.UserToken))
                    return Reply.Expired();
                var link = acct.Patients.FirstOrDefault(l => l.Token == c.G("idPatientToken"));
                if (link == null)
                    return Reply.Fail("This patient is not on your account.");
                if (link.Token == acct.UserToken)
                    return Reply.Fail("The account owner cannot be removed.");
                acct.Patients.Remove(link);
                return Reply.Ok("removed", "The patient was removed from your account.");
            });

            app.Post(s, "Account/RecoverUserName", c =>
            {
                var email = c.S("vcEmail")?.Trim();
                var found = s.Accounts.Where(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase)).ToList();
                if (found.Count == 0)
                    return Reply.Fail("No account uses that email address.");
                s.Notify("mail", email, "Your user name: " + string.Join(", ", found.Select(a => a.UserName)));
                return Reply.Ok($"Your user name was sent to {email}.");
            });

            // The account is found by user name or by email; it gets a temporary password, which
            // the next login must change.
            app.Post(s, "Account/RecoverPassword", c =>
            {
                var key = c.S("vcUserName")?.Trim();
                var acct = s.AccountByName(key) ?? s.Accounts.FirstOrDefault(a => string.Equals(a.Email, key, StringComparison.OrdinalIgnoreCase));
                if (acct == null)
                    return Reply.Fail("No account matches that user name or email address.");
                acct.Password = "Tmp" + Random.Shared.Next(10000, 100000);
                acct.Metadata["temporaryPassword"] = "True";
                s.Notify("mail", acct.Email, $"Your temporary password for {acct.UserName}: {acct.Password}");
                return Reply.Ok($"A temporary password was sent to {acct.Email}.");
            });

            app.Post(s, "Account/PRILALIOResetPassword", c =>
            {
                var acct = s.AccountByName(c.S("accountName"));
                if (acct == null
                    || !Same(acct.Email, c.S("emailAddress"))
                    || !Same(s.Patient(acct.UserToken)?.LastName, c.S("lastName"))
                    || Reply.Digits(acct.Phone) != Reply.Digits(c.S("phone"))
                    || !Same(acct.Zip, c.S("zipCode")))
                    return Reply.Fail("The account details do not match our records.");
                if (PasswordProblem(s, c.S("password")) is string problem)
                    return Reply.Fail(problem);
                acct.Password = c.S("password");
                acct.Metadata["temporaryPassword"] = "False";
                return Reply.Ok("changed", "Your password was changed.");
            });

            app.Post(s, "Account/UpdatePassword", c =>
            {
                var acct = s.AccountByToken(c.G("idUserToken"));
                if (acct == null)
                    return Reply.Fail("Unknown account.");
                if (acct.Password != c.S("vcOldPassword"))
                    return Reply.Fail("The current password is incorrect.");
                if (c.S("vcNewPassword") == acct.Password)
                    return Reply.Fail("The new password must differ from the current one.");
                if (PasswordProblem(s, c.S("vcNewPassword")) is string problem)
                    return Reply.Fail(problem);
                acct.Password = c.S("vcNewPassword");
                acct.Metadata["temporaryPassword"] = "False";
                return Reply.Ok("changed", "Your password was changed.");
            });

            // Turns text messages on (with a mobile number, to be confirmed by the user) or off.
            app.Post(s, "Account/PDXSMSLinkSetupRequest", c =>
            {
                var acct = s.AccountByToken(c.G("idUserToken"));
                if (acct == null)
                    return Reply.Fail("Unknown account.");
                if (!s.UserOnline(acct.UserToken))
                    return Reply.Expired();
                var meta = acct.Metadata["metadata"] as JsonObject ?? acct.Metadata;
                meta["smsconfirmed"] = "0";
                if (!c.B("IsEnabled"))
                {
                    acct.SmsNumber = null;
                    meta["smsenabled"] = "0";
                    return Reply.Ok(0, "Text messages are off.");
                }
                var number = Reply.Digits(c.S("vcMobileNumber"));
                if (number.Length != 10)
                    return Reply.Fail("A 10-digit mobile number is required.");
                acct.SmsNumber = number;
                meta["smsenabled"] = "1";
                s.Notify("sms", number, "Reply YES to get pharmacy text messages.");
                var text = $"We sent a text to the number ending in {Reply.Last4(number)}. Reply YES to confirm.";
                return Reply.Ok(1, text, text);
            });

            app.Post(s, "Patient/GetPatientsForUser", c =>
            {
                var acct = s.AccountByToken(c.G("idUserToken"));
                if (acct == null)
                    return Reply.Fail("Unknown account.");
                if (!s.SessionOk(c.G("idSessionToken"), acct.UserToken))
                    return Reply.Expired();
                return Reply.Ok(acct.Patients.OrderBy(l => l.Token != acct.UserToken).Select(l =>
                {
                    var p = s.Patient(l.Token);
                    return new
                    {
                        idUserToken = acct.UserToken,
                        idPatientToken = p.Token,
                        vcFirstName = p.FirstName,
                        vcLastName = p.LastName,
                        iActivated = l.Activated,
                        dtLastLogin = acct.LastLogin,
                        primaryPhone = Reply.Last4(p.Phone)
                    };
                }));
            });

            app.Post(s, "Patient/ValidatePatientPIN", c =>
            {
                var (acct, link) = Linked(s, c);
                if (acct == null)
                    return Reply.Fail("Unknown account.");
                if (!s.UserOnline(acct.UserToken))
                    return Reply.Expired();
                if (link == null)
                    return Reply.Fail("This patient is not on your account.");
                if (s.Patient(link.Token).Pin != c.S("vcPIN")?.Trim())
                    return Reply.Fail("The PIN is not correct. Check it, or send a new PIN.");
                link.Activated = true;
                return Reply.Ok("validated", "The patient is validated.");
            });

            app.Post(s, "Patient/SendAuthenticationPIN", c =>
            {
                var (acct, link) = Linked(s, c);
                if (acct == null)
                    return Reply.Fail("Unknown account.");
                if (!s.UserOnline(acct.UserToken))
                    return Reply.Expired();
                if (link == null)
                    return Reply.Fail("This patient is not on your account.");
                var p = s.Patient(link.Token);
                p.Pin = Random.Shared.Next(1000, 10000).ToString();
                s.Notify("sms", p.Phone, $"Your pharmacy PIN for {p.FirstName} is {p.Pin}.");
                return Reply.Ok("sent", $"A new PIN was sent to the phone number ending in {Reply.Last4(p.Phone)}.");
            });

            app.Post(s, "Patient/GetPatientProfile", c =>
            {
                var acct = s.AccountByToken(c.G("idUserToken"));
                if (acct == null)
                    return Reply.Fail("Unknown account.");
                if (!s.SessionOk(c.G("idSessionToken"), acct.UserToken))
                    return Reply.Expired();
                var p = acct.Patients.Any(l => l.Token == c.G("idPatientToken")) ? s.Patient(c.G("idPatientToken")) : null;
                if (p == null)
                    return Reply.Fail("This patient is not on your account.");
                return Reply.Ok(new
                {
                    PatientProfile = p.Rx.Select(rx => Profile(s, p, rx)),
                    PatientHistory = p.Rx.SelectMany(rx => rx.History.Select(f => (rx, f))).OrderByDescending(x => x.f.Date).Select(x => History(s, x.rx, x.f)),
                    PharmacySystem = 1
                });
            });
        }

        /// <summary>The account named by idUserToken and its link to idPatientToken (either may be null).</summary>
        static (AccountRecord, PatientLink) Linked(PharmacyState s, Call c)
        {
            var acct = s.AccountByToken(c.G("idUserToken"));
            return (acct, acct?.Patients.FirstOrDefault(l => l.Token == c.G("idPatientToken")));
        }

        /// <summary>
        /// The pharmacy record with this first and last name (any case) and date of birth that has
        /// the Rx number at the chosen store (CreateLoginInfo / AddPatientInfo fields).
        /// </summary>
        static PatientRecord MatchRecord(PharmacyState s, Call c) => s.Patients.FirstOrDefault(p =>
            Same(p.FirstName, c.S("firstname")) && Same(p.LastName, c.S("lastname"))
            && p.Dob.Date == c.T("dob")?.Date
            && p.Rx.Any(rx => rx.Number == c.S("rx")?.Trim() && rx.Store == c.I("iStoreID")));

        /// <summary>The password rule: at least 8 characters with a letter and a digit; the reply quotes the brand's text.</summary>
        static string PasswordProblem(PharmacyState s, string password)
        {
            if (password != null && password.Length >= 8 && password.Any(char.IsLetter) && password.Any(char.IsDigit))
                return null;
            return "The password does not meet the requirements. " + ((string)s.BrandSetting("passwordRequirements")?["vcStringValue"] ?? "");
        }

        static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        static string TxStatus(RxRecord rx) =>
            rx.Status == "ready" ? "Ready for pickup" : rx.Status == "inProgress" ? "In progress" : "Picked up";

        static string RxStatus(PharmacyState s, RxRecord rx) =>
            rx.Expires < s.Now.Date ? "Expired" : rx.RefillsRemaining <= 0 ? "No refills left" : "Active";

        /// <summary>A PatientProfile entry.</summary>
        static object Profile(PharmacyState s, PatientRecord p, RxRecord rx)
        {
            var store = s.Store(rx.Store);
            var pr = rx.Prescriber;
            return new
            {
                patientGuid = p.Token,
                rxNum = rx.Number,
                facilityID = store?.vcCompanyStoreID,
                facilityIDType = "store",
                rxStatusCode = RxStatus(s, rx) == "Active" ? "A" : "I",
                rxStatus = RxStatus(s, rx),
                expires = rx.Expires,
                refillsAuthorized = rx.RefillsAuthorized.ToString(),
                refillsRemaining = rx.RefillsRemaining.ToString(),
                isRefillable = s.Check(rx).Ok ? 1 : 0,
                isReadyAndWaiting = rx.Status == "ready" ? 1 : 0,
                isInProgress = rx.Status == "inProgress" ? 1 : 0,
                isAutofill = rx.Autofill ? 1 : 0,
                writtenQuantity = rx.Qty,
                writtenDaysSupply = rx.Days,
                txStatus = TxStatus(rx),
                lastFilled = rx.LastFilled,
                lastFillQuantity = rx.Qty,
                lastFillDaysSupply = rx.Days,
                lastFillPromiseTime = rx.Promise ?? rx.LastFilled,
                lastSold = rx.History.Where(f => f.Status == "Sold").Select(f => (DateTime?)f.Date).Max(),
                nextFillDate = PharmacyState.NextFill(rx),
                sigText = rx.Sig,
                drugName = rx.Drug,
                patientPay = rx.Pay,
                prescriberFullName = $"{pr.First} {pr.Last}",
                prescriberLastName = pr.Last,
                prescriberFirstName = pr.First,
                prescriberPhone = pr.Phone,
                prescriberAddress = pr.Address,
                prescriberCity = pr.City,
                prescriberState = pr.State,
                prescriberZip = pr.Zip,
                iStoreID = rx.Store,
                vcPharmacyPhone = store?.vcPharmacyPhone ?? store?.vcStorePhone,
                store?.nvcAddress1,
                store?.nvcAddress2,
                store?.nvcCity,
                store?.nvcState,
                store?.vcZip
            };
        }

        /// <summary>A PatientHistory entry: one fill of a prescription.</summary>
        static object History(PharmacyState s, RxRecord rx, FillRecord f) => new
        {
            rxNum = rx.Number,
            facilityID = s.Store(rx.Store)?.vcCompanyStoreID,
            rxStatus = RxStatus(s, rx),
            refillsAuthorized = rx.RefillsAuthorized.ToString(),
            refillsRemaining = rx.RefillsRemaining.ToString(),
            isReadyAndWaiting = f.Status == "Ready for pickup" ? 1 : 0,
            isInProgress = f.Status == "Refill requested" ? 1 : 0,
            lastFilled = f.Date,
            lastSold = f.Status == "Sold" ? f.Date : (DateTime?)null,
            expires = rx.Expires,
            sigText = rx.Sig,
            isAutofill = rx.Autofill ? 1 : 0,
            quantity = f.Qty,
            prescriberLastName = rx.Prescriber.Last,
            prescriberFirstName = rx.Prescriber.First,
            prescriberPhone = rx.Prescriber.Phone,
            drugName = rx.Drug,
            txStatus = f.Status,
            patientPay = rx.Pay,
            isRefillable = 0
        };
    }
}
