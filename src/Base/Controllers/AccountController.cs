/*
 * Runs the app's account flows: password and biometric login, logout, account creation, password
 * and username recovery, and adding or removing family patients. Most methods return the next
 * Xamarin.Forms page, and the rest return a result string, a bool or a raw response. All of them
 * share the static UserInfo. The login paths fill it from the web API's login response, ClearUser
 * empties it, and IsLoggedIn and UserID are derived from it. Password login, biometric login and
 * Validate end in Validate, which fetches the user's patients and picks the landing page. Most
 * failures reach callers as UserException with a localized title, while RemovePatient and
 * SendAuthenticationPIN return message strings instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Essentials;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.Views;
using TorvaNia.RxWebApi;
using Xamarin.Forms;
using TorvaNia.Configs;
using Newtonsoft.Json;


namespace TorvaNia.Base.Controllers
{
    /// <summary>
    /// Holds no instance state, because every member it uses is static. Every instance therefore
    /// sees the same logged-in user, and the process entry point only defers to Validate.
    /// </summary>
    public class AccountController : IAppProcessController
    {
        #region properties

        /// <summary>
        /// Resolved once, when the class is first used. If no IWebApi is registered with
        /// DependencyService, the mockup implementation answers every web call made here.
        /// </summary>
        private static TorvaNia.RxWebApi.IWebApi WebApi = DependencyService.Get<TorvaNia.RxWebApi.IWebApi>() ?? new TorvaNia.RxWebApi.Mockup.WebApiMockup();
        /// <summary>
        /// Resolved from DependencyService with no fallback, unlike WebApi. ClearUser and each
        /// login path call it directly.
        /// </summary>
        private static IAnalytics Analytics = DependencyService.Get<IAnalytics>();
        /// <summary>
        /// Resolved from DependencyService with no fallback. Logout clears its user, and password,
        /// biometric and account-creation logins set it.
        /// </summary>
        private static IPushHandler PushHandler = DependencyService.Get<IPushHandler>();


        /// <summary>
        /// The current session. Login, LoginWithFingerPrint, CreateAccount and AddPatient set it
        /// from the login response, and ClearUser sets it to null. Its idSessionToken goes with the
        /// patient list and profile requests.
        /// </summary>
        public static UserAccount UserInfo = null;

        /// <summary>
        /// Tells us if the stored user is logged in
        /// </summary>
        public static bool IsLoggedIn
        {
            get
            {
                // Both conditions must hold: a user record must exist and its token must be
                // non-empty. A login response whose idUserToken is Guid.Empty still counts as
                // logged out.
                if (UserInfo == null || UserID == Guid.Empty)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Retreives the user's user id
        /// </summary>
        public static Guid UserID
        {
            get
            {
                // Guid.Empty means no user here, and IsLoggedIn depends on that.
                if (UserInfo != null)
                    return UserInfo.idUserToken;
                else
                    return Guid.Empty;
            }
        }

        #endregion

        #region IAppProcessController

        public async Task <Page> GetNextPage(AppProcess process)
        {
            // The process argument is ignored, so the next page is always the one Validate chooses
            // from the stored user.
            return await Validate();
        }

        #endregion


        #region methods 

        /// <summary>
        /// Checks if the current user is logged in or needs to login
        /// </summary>
        public async static Task<ContentPage> Validate(bool ToSettings = false)
        {
            // When logged out, ToSettings is not used for routing. It is only handed to the login
            // page so that a later login can return to settings.
            if (IsLoggedIn)
            {
                // The settings page is returned before any server call, so the patient list is not
                // checked on this path.
                if (ToSettings)
                    return new Settings();

                // Asks the server for this user's patients using the stored user and session
                // tokens. The response alone decides which page follows.
                var listResult = await WebApi.Patient.GetPatientsForUser(new TorvaNia.RxWebApi.UserAccount { idUserToken = UserID, idSessionToken = UserInfo.idSessionToken });
                var patients = listResult.data;
                if (listResult.error)
                {
                    // The stored user is cleared before throwing, so the next Validate call falls
                    // through to the login page.
                    ClearUser();
                    throw new UserException(AppResources.Get("AccountLogin_AlertTitle"), listResult.errorMessage);
                }
                else if (patients == null || patients.Count == 0)
                {
                    // An empty or missing list is treated like an error: the user is cleared and
                    // must log in again.
                    ClearUser();
                    throw new UserException(AppResources.Get("AccountLogin_AlertTitle"), "We were unable to retrieve any patients at this time. Please try again.");
                }
                else if (Features.IsOnePatientPerAccount && listResult.data.Count > 0)
                {
                    // With one patient per account, the first patient's prescriptions open
                    // directly. For example, a list of three patients still leads to patient 0.
                    return await ShowPrescriptions(listResult.data[0]);
                }
                else
                {
                    // With several patients allowed, the whole list is shown so the user can pick
                    // one.
                    return new PatientList(listResult.data);
                }

            } 
            else 
            {
                return new AccountLogin(ToSettings);
            }
        }


        /// <summary>
        /// Login One
        /// </summary>
        /// <param name="vcUsername">storename|username</param>
        /// <param name="vcPassword"></param>
        /// <param name="fromSettings">true if calling this from the settings page. This affects how data is cached</param>
        public static async Task<ContentPage> Login(string vcUsername, string vcPassword, bool fromSettings = false)
        {
            // Only the analytics message differs between the two branches. fromSettings is
            // otherwise used only in the final Validate call.
            if(fromSettings)
            {
                Services.Diagnostics.Analytics.LogInfo("PatientProfile_Login", "Login from settings");
            }
            else
            {
                Services.Diagnostics.Analytics.LogInfo("PatientProfile_Login", "Login from Account Login");
            }
            // Any previous user is dropped before the request, so a failed login leaves the app
            // logged out instead of on the old session.
            ClearUser();
            ApiResponse<UserAccount> loginResult = await WebApi.Account.SubmitLogin(new TorvaNia.RxWebApi.SubmitLoginInfo
            {
                vcUserName = vcUsername,
                vcPassword = vcPassword
            });
            // A rejected login throws with the server's message. UserInfo stays null from the
            // ClearUser above.
            if (loginResult.error)
            {
                throw new UserException(AppResources.Get("AccountLogin_AlertTitle"), loginResult.errorMessage);
            }
            else
            {
                // Biometric credential storage runs only after the server has accepted the
                // credentials, and only when both the app config and the user's setting allow it.
                // Stored values are therefore always ones that just logged in.
                if (AppConfigs.IsBiometricsEnabled && SessionSettings.UseFingerPrint)
                {
                    var isFingerprintAvailable = await Plugin.Fingerprint.CrossFingerprint.Current.IsAvailableAsync(); //true for checking if enrolled
                    if (isFingerprintAvailable)
                    {
                        // The keys carry the localized brand name as a prefix.
                        // LoginWithFingerPrint, SubmitPasswordReset and
                        // SubmitSynoLinChangePassword build the same strings, so any change to the
                        // format must be matched in all of them.
                        var storedUsernameKey = $"{AppText.Get("BrandName")}_rxtouch_username";
                        var storedPasswordKey = $"{AppText.Get("BrandName")}_rxtouch_pw";
                        var existingUserName = await SecureStorage.GetAsync(storedUsernameKey);

                        // True when no username is stored yet, or the stored username or password
                        // differs from this login's. Only then is the user asked to confirm with a
                        // fingerprint so the new credentials can be saved.
                        var credentialsDiffer = existingUserName != vcUsername || await SecureStorage.GetAsync(storedPasswordKey) != vcPassword;

                        if (credentialsDiffer)
                        {
                            // The prompt's outcome decides whether the new pair is saved or the
                            // stored pair is wiped.
                            var fingerprintresult = await Plugin.Fingerprint.CrossFingerprint.Current.AuthenticateAsync(AppResources.Get("AccountLogin_BiometricsAuthAccess"));

                            if (fingerprintresult.Authenticated)
                            {
                                // Both values are overwritten, so the next LoginWithFingerPrint
                                // submits exactly these credentials.
                                await SecureStorage.SetAsync(storedUsernameKey, vcUsername);
                                await SecureStorage.SetAsync(storedPasswordKey, vcPassword);
                            }
                            else
                            {
                                //Authentication Failed. Remove user and password
                                SecureStorage.Remove(storedUsernameKey);
                                // The password entry is read back and removed only when it holds a
                                // non-empty value.
                                var existingPassword = await SecureStorage.GetAsync(storedPasswordKey);

                                if (!string.IsNullOrEmpty(existingPassword))
                                    SecureStorage.Remove(storedPasswordKey);

                                // With the setting false, this whole storage block is skipped on
                                // later logins.
                                SessionSettings.UseFingerPrint = false;
                            }
                        }
                    }
                }
                // Set only after the biometric handling above has finished. The username as typed
                // is copied onto the record, and AddPatient later reads it from there.
                UserInfo = loginResult.data;
                UserInfo.UserName = vcUsername;

                //Set analytics UserInfo
                Analytics.SetUserInfo(UserID.ToString());

                //Register this user with UrbanAirship
                PushHandler.SetUser(vcUsername);

                // Metadata is parsed as a JSON object of string to string. If its
                // temporaryPassword entry parses to true, the change-password page opens with its
                // cancel button hidden, instead of any patient page. For example,
                // {"temporaryPassword":"True"} opens that page, while "false" or a missing key
                // falls through to Validate.
                if (!string.IsNullOrEmpty(UserInfo.Metadata))
                {
                    string metadataFlag = "temporaryPassword";
                    var parsedMetaData = JsonConvert.DeserializeObject<Dictionary<string, string>>(UserInfo.Metadata);
                    if (parsedMetaData.ContainsKey(metadataFlag) && Boolean.Parse(parsedMetaData[metadataFlag]))
                    {
                        return ShowSynoLinChangePassword(false);
                    }
                }

                // fromSettings becomes Validate's ToSettings, so a login started from settings
                // lands back on the settings page.
                return await Validate(fromSettings);
            }      
        }

        /// <summary>
        /// Login via biometrics using stored username and password
        /// </summary>
        public static async Task<ContentPage> LoginWithFingerPrint()
        {
            // Uses the username and password that Login stored after a successful biometric
            // confirmation.
            Services.Diagnostics.Analytics.LogInfo("PatientProfile_Login", "Login with biometrics");
            var isFingerprintAvailable = await Plugin.Fingerprint.CrossFingerprint.Current.IsAvailableAsync(); //true for checking if enrolled
            if (isFingerprintAvailable)
            {
                // The prompt guards access to the stored credentials. If it is not authenticated,
                // the cancel title and prompt are thrown instead.
                var result = await Plugin.Fingerprint.CrossFingerprint.Current.AuthenticateAsync(AppResources.Get("AccountLogin_BiometricprintLoginPrompt"));

                if (result.Authenticated)
                {
                    // The user is cleared only after authentication succeeds, so a cancelled
                    // prompt leaves the current user untouched.
                    ClearUser();
                    // Reads the pair that Login stored, under the same brand-prefixed keys.
                    var vcUsername = await SecureStorage.GetAsync($"{AppText.Get("BrandName")}_rxtouch_username");
                    var vcPassword = await SecureStorage.GetAsync($"{AppText.Get("BrandName")}_rxtouch_pw");

                    // Unlike Login, no temporary-password check follows this login, and Validate
                    // is called with its default arguments.
                    ApiResponse<UserAccount> loginResult = await WebApi.Account.SubmitLogin(new TorvaNia.RxWebApi.SubmitLoginInfo
                    {
                        vcUserName = vcUsername,
                        vcPassword = vcPassword
                    });
                    if (loginResult.error)
                    {
                        throw new UserException(AppResources.Get("AccountLogin_AlertTitle"), loginResult.errorMessage);
                    }
                    else
                    {
                        // The username from storage is copied onto the new record, as in Login.
                        UserInfo = loginResult.data;
                        UserInfo.UserName = vcUsername;

                        //Set analytics UserInfo
                        Analytics.SetUserInfo(UserID.ToString());

                        //Register this user with UrbanAirship
                        PushHandler.SetUser(vcUsername);

                        return await Validate();
                    }
                }
                else
                {
                    throw new UserException(AppResources.Get("AccountLogin_BiometricsCanceledTitle"), AppResources.Get("AccountLogin_BiometricsCanceledPrompt"));
                }
            }
            else
            {
                // Reached when IsAvailableAsync reports false. The English text shown here is not
                // localized.
                throw new UserException(AppResources.Get("AccountLogin_AlertTitle"), "Biometric Authentication failed");
            }
        }

        /// <summary>
        /// Removes the user credentials
        /// </summary>
        public static void ClearUser(bool clearUAUser = false)
        {
            // The analytics user is always reset. The push registration is reset only when
            // clearUAUser is true, which Logout passes. Login, LoginWithFingerPrint and Validate
            // call this without it, so the push registration stays in place until the next login
            // sets a new user.
            Analytics.SetUserInfo(null);
            UserInfo = null;
            if (clearUAUser)
                PushHandler.SetUser(null);
        }

        /// <summary>
        /// Clears out the login
        /// </summary>
        public static ContentPage Logout(bool fromSettings = false, bool fromProfile = false)
        {
            // A full clear that includes the push registration. Both flags are passed on to the
            // login page.
            ClearUser(true);

            return new AccountLogin(fromSettings, fromProfile);
        }



        /// <summary>
        /// Opens the prescription list by a given patient
        /// </summary>
        public async static Task<ContentPage> ShowPrescriptions(AccountPatient patient)
        {
            // The patient's own user and patient tokens are sent with the session token from
            // UserInfo, so UserInfo must be set before this is called.
            var result = await WebApi.Patient.GetPatientProfile(new TorvaNia.RxWebApi.AccountPatientInfo() { idUserToken = patient.idUserToken, idPatientToken = patient.idPatientToken, idSessionToken = UserInfo.idSessionToken });
            // A response without data is handled like an error, even when error is false.
            if (result.error || result.data == null)
            {
                //session is invalid
                if (result.errorCode == -122)
                {
                    // For error code -122, the user is logged out and the login page is returned
                    // with the server's message as an alert, instead of throwing. The cast holds
                    // because Logout always builds an AccountLogin.
                    var view = (AccountLogin)Logout();
                    view.ShowAlert(AppResources.Get("AccountLogin_Title"), result.errorMessage);
                    return view;
                }
                else
                {
                    // Every other failure, including the missing-data case, throws with the
                    // server's message under the prescriptions title.
                    throw new UserException(AppResources.Get("Prescriptions_AlertTitle"), result.errorMessage);
                }
            }
            else
            {
                // Wraps the profile data in a model, and the page receives both that model and the
                // patient.
                PatientPrescriptionsModel data = new PatientPrescriptionsModel(result.data);
                return new PatientPrescriptions(data, patient);
            }
        }

        /// <summary>
        /// Opens the prescription detail view for the given prescription
        /// </summary>
        public static ContentPage ShowPrescriptionDetail(PatientProfile prescription, AccountPatient patient, PatientSessionTimer timer)
        {

            // No server call is made. The timer is passed straight through to the detail page.
            return new PatientPrescriptionDetail(prescription, patient, timer);
        }

        /// <summary>
        /// Figures out what step in the process to go to
        /// </summary>
        public async static Task<ContentPage> CreateAccountControl(CreateAccountModel data = null)
        {
            //load data based on current settings
            if (data == null)
                data = CreateAccountModel.GetAccountModel();

            // The steps are checked in order: terms of service, then info entry, then submission.
            // A model with both flags set goes straight to CreateAccount and its validation.
            if (!data.IsAcceptedTOS)
            {
                //show a new TOS window
                data.TOS = String.Empty;
                // TOS is reset to empty just before the terms page is built from the model.
                return new CreateAccountTOS(data);
            }
            else if (!data.IsEnteredInfo)
            {
                return new CreateAccount(data);
            }
            else
            {
                return await CreateAccount(data);
            }

        }

        /// <summary>
        /// Sends login data to the api and logs in the user or gives an error
        /// </summary>
        public async static Task<ContentPage> CreateAccount(CreateAccountModel data = null)
        {
            // validate data
            if (data == null)
            {
                // A null model throws the same missing-info message as empty fields.
                throw new UserException(AppResources.Get("CreateAccount_AlertTitle"), AppResources.Get("CreateAccount_NoInfo"));
            }

            // Every required text field must be non-empty and a store must be selected.
            // Whitespace-only values pass this check. The birth date is not tested here but below.
            if (string.IsNullOrEmpty(data.FirstName)
                || string.IsNullOrEmpty(data.LastName)
                || string.IsNullOrEmpty(data.RxNumber)
                || (data.SelectedStore == null)
                || string.IsNullOrEmpty(data.Email)
                || string.IsNullOrEmpty(data.Username)
                || string.IsNullOrEmpty(data.Password)
                || string.IsNullOrEmpty(data.PasswordConfirm)
                )
            {
                throw new UserException(AppResources.Get("CreateAccount_AlertTitle"), AppResources.Get("CreateAccount_NoInfo"));
            }

            // The checks run in order: Rx number, email, birth date, then password match. Only the
            // first failure is reported.
            if (!Services.Validator.Instance.RxNumber.IsValid(data.RxNumber))
            {
                throw new UserException(AppResources.Get("CreateAccount_AlertTitle"), AppResources.Get("Label_InvalidRxNumber"));
            }

            if (!Services.Validator.Instance.Email.IsValid(data.Email))
            {
                throw new UserException(AppResources.Get("CreateAccount_AlertTitle"), AppResources.Get("Label_InvalidEmail"));
            }

            if (!Services.Validator.Instance.Date.IsValidDateOfBirth(data.Dob))
            {
                throw new UserException(AppResources.Get("CreateAccount_AlertTitle"), AppResources.Get("Label_InvalidBirthdate"));
            }

            // The passwords are compared exactly, so a difference in case or trailing spaces
            // fails.
            if (data.Password != data.PasswordConfirm)
            {
                throw new UserException(AppResources.Get("CreateAccount_AlertTitle"), AppResources.Get("CreateAccount_PasswordNoMatch"));
            }

            // The selected store's ID is copied onto the model before GetModel builds the request
            // from it.
            data.iStoreID = data.SelectedStore.iStoreID;
            var info = data.GetModel();

            //Submit the info to the server for the create login process
            var createResult = await WebApi.Account.CreateLogin(info);

            // An empty server message falls back to a fixed English text.
            if (createResult.error)
            {
                if (String.IsNullOrEmpty(createResult.errorMessage))
                {
                    throw new UserException(AppResources.Get("CreateAccount_AlertTitle"), "Failed to create account!");
                }
                else
                {
                    throw new UserException(AppResources.Get("CreateAccount_AlertTitle"), createResult.errorMessage);
                }
            }

            //now that this is done, log the user in
            var loginResult = await WebApi.Account.SubmitLogin(new TorvaNia.RxWebApi.SubmitLoginInfo
            {
                vcUserName = data.Username,
                vcPassword = data.Password
            });

            // If creation succeeded but this login fails, the account already exists on the server
            // and the error is still thrown.
            if (loginResult.error)
            {
                throw new UserException(AppResources.Get("CreateAccount_AlertTitle"), loginResult.errorMessage);
            }

            // Unlike Login, analytics is not given the user here, and the result page is returned
            // without going through Validate.
            UserInfo = loginResult.data;
            UserInfo.UserName = data.Username;

            //Register this user with UrbanAirship
            PushHandler.SetUser(data.Username);

            return new CreateAccountResult();
        }
        /// <summary>
        /// Checks the PIN information with the API
        /// </summary>
        public static async Task<ApiResponse<string>> ValidatePatientPIN(TorvaNia.RxWebApi.ValidateInfo info)
        {
            // Returns the raw API response without checking its error flag. The caller has to
            // inspect it.
            return await WebApi.Patient.ValidatePatientPIN(info);
        }

        /// <summary>
        /// Checks if a given string is a valid PIN
        /// </summary>
        public static bool IsValidPIN(string pin)
        {
            // Null, empty and whitespace-only strings are rejected first.
            if (String.IsNullOrEmpty(pin) || String.IsNullOrWhiteSpace(pin))
            {
                return false;
            }
            else
            {
                foreach (char c in pin)
                {
                    // Only the ASCII digits 0 to 9 pass, and any length of one or more is allowed.
                    // For example, "0123" passes, while "12a4", "1 2" or full-width digits fail.
                    if (c < '0' || c > '9')
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Sets up the ui for the passwordreset pages
        /// </summary>
        public static ContentPage ShowPasswordReset()
        {
            return new PasswordRecovery();
        }

        /// <summary>
        /// Send a request for a password reset to the api
        /// </summary>
        public static async Task<string> SubmitPasswordReset(string acctName, string emailAddr, string lastName, string phone, string zipCode, string newPassword)
        {
            // submit the data
            var resetResult = await WebApi.Account.PRILALIOResetPassword(new TorvaNia.RxWebApi.PRILALIOResetPasswordInfo()
            {
                accountName = acctName,
                emailAddress = emailAddr,
                lastName = lastName,
                phone = phone,
                zipCode = zipCode,
                password = newPassword
            });

            // An empty server message falls back to a fixed English text under the
            // recover-password title.
            if (resetResult.error)
            {
                if (String.IsNullOrEmpty(resetResult.errorMessage))
                {
                    throw new UserException(AppResources.Get("RecoverPassword_AlertTitle"), "Failed to reset password!");
                }
                else
                {
                    throw new UserException(AppResources.Get("RecoverPassword_AlertTitle"), resetResult.errorMessage);
                }
            }
            else
            {
                // After a successful reset, the stored biometric password is replaced only if a
                // fresh fingerprint prompt succeeds. The stored username is left as it is. A
                // failed or cancelled prompt changes nothing and does not throw.
                if (AppConfigs.IsBiometricsEnabled && SessionSettings.UseFingerPrint)
                {
                    var isFingerprintAvailable = await Plugin.Fingerprint.CrossFingerprint.Current.IsAvailableAsync(); //true for checking if enrolled
                    if (isFingerprintAvailable)
                    {
                        var result = await Plugin.Fingerprint.CrossFingerprint.Current.AuthenticateAsync(AppResources.Get("RecoverPassword_BiometricsUpdate"));

                        if (result.Authenticated)
                        {
                            var storedPasswordKey = $"{AppText.Get("BrandName")}_rxtouch_pw";
                            await SecureStorage.SetAsync(storedPasswordKey, newPassword);
                        }
                    }
                }
            }

            // Returns the server's data string. Failures never reach this line because they throw
            // above.
            return resetResult.data;
        }
        /// <summary>
        /// Sets up the UI for the synolin change password pages
        /// </summary>
        public static ContentPage ShowSynoLinChangePassword(bool showCancelBtn = true)
        {
            return new SynoLinChangePassword(showCancelBtn);
        }

        /// <summary>
        /// Sets up the UI for the synolin recover username pages
        /// </summary>
        public static ContentPage ShowSynoLinRecoverUsername()
        {
            return new SynoLinRecoverUsername();
        }

        /// <summary>
        /// Set up the UI for the synolin recover password pages
        /// </summary>
        public static ContentPage ShowSynoLinRecoverPassword()
        {
            return new SynoLinRecoverPassword();
        }

        /// <summary>
        /// Send new password request for a logged in user to the api
        /// </summary>
        public static async Task<string> SubmitSynoLinChangePassword(string oldPassword, string newPassword)
        {
            // submit the data
            var resetResult = await WebApi.Account.UpdatePassword(new TorvaNia.RxWebApi.PasswordInfo()
            {
                idUserToken = UserID,
                vcNewPassword = newPassword,
                vcOldPassword = oldPassword
            });
            // The request carries UserID, so a logged-out user sends Guid.Empty as the token.
            if (resetResult.error)
            {
                if (String.IsNullOrEmpty(resetResult.errorMessage))
                {
                    throw new UserException(AppResources.Get("SynoLin_ChangePassword_AlertTitle"), "Failed to reset password!");
                }
                else
                {
                    throw new UserException(AppResources.Get("SynoLin_ChangePassword_AlertTitle"), resetResult.errorMessage);
                }
            }
            else 
            {
                // Updates the stored password the same way as after a password reset, so a later
                // biometric login submits the new password.
                if (AppConfigs.IsBiometricsEnabled && SessionSettings.UseFingerPrint)
                {
                    var isFingerprintAvailable = await Plugin.Fingerprint.CrossFingerprint.Current.IsAvailableAsync(); //true for checking if enrolled
                    if (isFingerprintAvailable)
                    {
                        var result = await Plugin.Fingerprint.CrossFingerprint.Current.AuthenticateAsync(AppResources.Get("RecoverPassword_BiometricsUpdate"));

                        if (result.Authenticated)
                        {
                            var storedPasswordKey = $"{AppText.Get("BrandName")}_rxtouch_pw";
                            await SecureStorage.SetAsync(storedPasswordKey, newPassword);
                        }
                    }
                }
            }

            // Returns the server's data string once both the request and the optional storage step
            // have finished.
            return resetResult.data;
        }


        /// <summary>
        /// send password recovery request for a user to the api
        /// </summary>
        public static async Task<string> SubmitSynoLinRecoverPassword(string usernameOrEmail)
        {
            // submit the data
            var resetResult = await WebApi.Account.RecoverPassword(new TorvaNia.RxWebApi.RecoverInfo()
            {
                vcUserName = usernameOrEmail
            });
            // The single input is sent as vcUserName whether it holds a username or an email.
            if (resetResult.error)
            {
                if (String.IsNullOrEmpty(resetResult.errorMessage))
                {
                    throw new UserException(AppResources.Get("SynoLin_RecoverPassword_AlertTitle"), "Failed to reset password!");
                }
                else
                {
                    throw new UserException(AppResources.Get("SynoLin_RecoverPassword_AlertTitle"), resetResult.errorMessage);
                }
            }

            return resetResult.data;
        }
        /// <summary>
        /// send username recovery request to the api
        /// </summary>
        public static async Task<string> SubmitSynoLinRecoverUsername(string emailAddr)
        {
            // submit the data
            var resetResult = await WebApi.Account.RecoverUserName(new TorvaNia.RxWebApi.EmailInfo()
            {
                vcEmail = emailAddr
            });

            // An empty server message falls back to a fixed English text under the
            // recover-username title.
            if (resetResult.error)
            {
                if (String.IsNullOrEmpty(resetResult.errorMessage))
                {
                    throw new UserException(AppResources.Get("SynoLin_RecoverUsername_AlertTitle"), "Failed to recover username!");
                }
                else
                {
                    throw new UserException(AppResources.Get("SynoLin_RecoverUsername_AlertTitle"), resetResult.errorMessage);
                }
            }

            return resetResult.data;
        }
        /// <summary>
        /// Sets up the UI for adding a new patient
        /// </summary>
        public static ContentPage ShowAddPatient(AddPatientModel model = null)
        {
            // Without a model, a new one is created with the store from
            // StoreLocatorController.TryGetCurrentStore preselected. A model that is passed in is
            // used as given.
            if (model == null)
            {
                model = new AddPatientModel();
                model.SelectedStore = StoreLocatorController.TryGetCurrentStore();
            }
            AddPatient addPatientPage = new AddPatient(model);
            return addPatientPage;
        }
        /// <summary>
        /// Send request to add a new family patient to the api
        /// </summary>
        public static async Task<bool> AddPatient(AddPatientModel data)
        {
            // Requires a logged-in user. The account username, email and user token come from
            // UserInfo, not from the form.
            var info = data.ToPatientInfo();
            info.username = UserInfo.UserName;
            info.email = UserInfo.EmailAddress;
            info.idUserToken = UserInfo.idUserToken;
            // submit the data
            var resetResult = await WebApi.Account.AddPatient(info);
            // An empty server message falls back to a fixed English text.
            if (resetResult.error)
            {
                if (String.IsNullOrEmpty(resetResult.errorMessage))
                {
                    throw new UserException(AppResources.Get("RecoverPassword_AlertTitle"), "Failed to add patient");
                }
                else
                {
                    throw new UserException(AppResources.Get("RecoverPassword_AlertTitle"), resetResult.errorMessage);
                }
            }

            //update user info after adding the patient.
            var username = UserInfo.UserName;
            //now that this is done, log the user in
            var loginResult = await WebApi.Account.SubmitLogin(new TorvaNia.RxWebApi.SubmitLoginInfo
            {
                vcUserName = UserInfo.UserName,
                vcPassword = data.Password
            });

            // The re-login uses the password typed into the form to refresh UserInfo. If it fails,
            // the patient has already been added on the server, the error is thrown, and the
            // earlier UserInfo stays in place.
            if (loginResult.error)
            {
                throw new UserException(AppResources.Get("CreateAccount_AlertTitle"), loginResult.errorMessage);
            }

            // The username saved before the re-login is put back on the new record, as the other
            // login paths do.
            UserInfo = loginResult.data;
            UserInfo.UserName = username;
            return true;
        }
        /// <summary>
        /// Send request to remove a family patient to the api
        /// </summary>
        public static async Task<String> RemovePatient(AccountPatient patient)
        {
            // Only the patient's user and patient tokens are sent, without a session token.
            var info = new TorvaNia.RxWebApi.RemovePatientInfo()
            {
                idUserToken = patient.idUserToken,
                idPatientToken = patient.idPatientToken
            };

            // Errors come back as a string instead of an exception, and success returns an empty
            // string.
            var response = await WebApi.Account.RemovePatient(info);
            if (response.error)
            {
                // An error with a null or empty message returns that value as it is, so an empty
                // error message looks the same as success.
                return response.errorMessage;
            }

            return String.Empty;
        }

        /// <summary>
        /// Sends a request to have a new authentication pin emailed to the patient's email
        /// </summary>
        public static async Task<string> SendAuthenticationPIN(TorvaNia.RxWebApi.ValidateInfo info)
        {
            // Every outcome returns a string: on error, the server's message or a fixed fallback;
            // on success, any errorMessage, then any message, and otherwise empty.
            var response = await WebApi.Patient.SendAuthenticationPIN(info);
            if (response.error)
            {
                if (!String.IsNullOrEmpty(response.errorMessage))
                {
                    return response.errorMessage;
                }
                else
                {
                    return "There was an error sending the PIN";
                }
            }
            else
            {
                // On success, errorMessage takes precedence over message when both are set.
                if (!String.IsNullOrEmpty(response.errorMessage))
                {
                    return response.errorMessage;
                }
                if (!String.IsNullOrEmpty(response.message))
                {
                    return response.message;
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// start a batch refill process
        /// </summary>
        public static async Task<ContentPage> StartBatchRefill(List<PatientProfile> refills, AccountPatient patient, bool treatAsTransfer)
        {
            // Starts from the default refill model and marks it as a batch refill. The store,
            // contact and Rx number steps are then filled in and flagged finished before the model
            // goes to RefillController.
            var refillModel = await RefillModel.GetDefault();
            refillModel.bFromBatchRefill = true;
            // With internal transfers enabled, a store saved as JSON under the selectStore app
            // property is used. A missing key skips this, and a parse failure is only logged, so
            // the store lookup below still runs.
            if (AppConfigs.EnableInternalTransfers)
            {
                refillModel.bTreatAsTransfer = treatAsTransfer;
                if (Application.Current.Properties.ContainsKey("selectStore"))
                {
                    try
                    {
                        string storeJSON = Application.Current.Properties["selectStore"].ToString();
                        refillModel.SelectedStore = JsonConvert.DeserializeObject<TorvaNia.RxWebApi.CompanyStore>(storeJSON);
                        refillModel.IsFinishedSelectStore = true;
                    }
                    catch (Exception ex)
                    {
                        Services.Diagnostics.Analytics.LogException(ex);
                    }
                }
            }

            // Otherwise the store is looked up from the first refill's store ID and pharmacy
            // phone, with the locale fixed to en-US. On this path refills must hold at least one
            // entry.
            if (!refillModel.IsFinishedSelectStore)
            {
                var result = await WebApi.Store.GetStoreByID(new StoreInfo() { iStoreID = refills[0].iStoreID, vcLocale = "en-US", vcStorePhone = refills[0].vcPharmacyPhone });
                if (result.success && result.data != null)
                {
                    refillModel.SelectedStore = result.data;
                    refillModel.IsFinishedSelectStore = true;
                    // The found store is saved to the currentSelectedStore app property. If the
                    // lookup fails, the store step stays unfinished.
                    MiscUtils.UpdateAppProperty("currentSelectedStore", JsonConvert.SerializeObject(result.data));
                }

            }

            // The contact is filled from the patient's names and token, not from the user account.
            refillModel.Contact = new ContactInfo()
            {
                nvcFirstName = patient.vcFirstName,
                nvcLastName = patient.vcLastName,
                idPatientToken = patient.idPatientToken
            };
            refillModel.IsFinishedContact = true;

            // Each refill becomes an Rx number selected from the profile, tied to its own facility.
            refillModel.RxNumbers = new List<RxNumberInfo>();
            foreach (var refill in refills)
            {
                refillModel.RxNumbers.Add(new RxNumberInfo()
                {
                    RxNumber = refill.rxNum,
                    RxEntryMethod = (int)RxEntryMethod.SelectedFromProfile,
                    vcCompanyStoreID = refill.facilityID
                });
            }
            // Every earlier step is flagged finished and review is cleared.
            // RefillController.GetNextPage takes over from this state.
            refillModel.IsFinishedRxNumber = true;
            refillModel.IsFinishedReview = false;

            return await RefillController.GetNextPage(refillModel);

        }
        #endregion
    }
}
