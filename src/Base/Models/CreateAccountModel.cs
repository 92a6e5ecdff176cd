/*
 * Holds the fields collected during account sign-up, with flags marking which steps are done, and
 * turns them into a CreateLoginInfo request object. GetAccountModel seeds a new instance with a
 * store cached in the application properties, preferring the currentSelectedStore key over
 * selectStore. A cached store that fails to deserialize is logged and left unset.
 */
using System;
using Newtonsoft.Json;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;
using TorvaNia.RxWebApi;

namespace TorvaNia.Base.Models
{
    
    public class CreateAccountModel
    {
        public CreateAccountModel()
        {

        }

        public bool IsAcceptedTOS { get; set; }
        public string TOS { get; set; }

        public bool IsEnteredInfo { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Nickname { get; set; }
        public DateTime Dob { get; set; }
        public int iStoreID { get; set; }

        public CompanyStore SelectedStore { get; set; }
        public bool IsGotSearchAddress { get; set; }
        public bool IsNewStoreSelected { get; set; }
        public bool IsStoreSetToFavorite { get; set; }
        public bool IsFinishedSelectStore { get; set; }

        public string Email { get; set; }
        public string RxNumber { get; set; }

        public string Username { get; set; }
        public string Password { get; set; }
        public string PasswordConfirm { get; set; }
        public bool IsSuccess { get; set; }


        public CreateLoginInfo GetModel()
        {
            // Only the personal, login, Rx, email and store-ID fields are copied. TOS,
            // SelectedStore, PasswordConfirm and the step flags are not part of the request.
            var model = new CreateLoginInfo
            {
                firstname = this.FirstName,
                lastname = this.LastName,
                nickname = this.Nickname,
                dob = this.Dob,
                rx = this.RxNumber,
                iStoreID = this.iStoreID,
                username = this.Username,
                password = this.Password,
                email = this.Email
            };

            return model;
        }


        public static CreateAccountModel GetAccountModel()
        {
            var model = new CreateAccountModel();

            // Only one key is read: when currentSelectedStore exists, selectStore is ignored even
            // if the first fails to parse.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("currentSelectedStore"))
            {
                try
                {
                    var store = MiscUtils.GetAppStringProperty("currentSelectedStore");
                    model.SelectedStore = JsonConvert.DeserializeObject<CompanyStore>(store);
                    model.IsFinishedSelectStore = true;
                }
                catch (Exception e)
                {
                    // Deserialization errors are swallowed after logging, so the caller gets a
                    // model with SelectedStore null and IsFinishedSelectStore false.
                    Analytics.LogException(e);
                }
            }
            else if (Xamarin.Forms.Application.Current.Properties.ContainsKey("selectStore"))
            {
                try
                {
                    var store = MiscUtils.GetAppStringProperty("selectStore");
                    model.SelectedStore = JsonConvert.DeserializeObject<CompanyStore>(store);
                    model.IsFinishedSelectStore = true;
                }
                catch (Exception e)
                {
                    Analytics.LogException(e);
                }
            }

            return model;
        }
    }
}
