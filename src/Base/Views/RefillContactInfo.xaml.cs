/*
 * Collects the customer's first and last name on one page of the refill flow and writes them into
 * the shared RefillModel that the refill controller passes from page to page. Continue first
 * checks that both names and a store are present, then checks the names against the name
 * validator, and shows an alert for the first problem found. Only when every check passes does it
 * mark the contact step finished, create or look up the contact, and move to the next page. The
 * store command saves the typed names before it opens the store search, so that they are kept in
 * the model.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorvaNia.Base.Services;
using TorvaNia.Base.Models;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;

using TorvaNia.Base.UIControls;

namespace TorvaNia.Base.Views
{
    public partial class RefillContactInfo : BasePage
    {
        public RefillModel Data { get; set; }

        /// <summary>
        /// Tells the refill controller which step the back action is leaving.
        /// </summary>
        RefillPages PageID = RefillPages.ContactInfo;

        public RefillContactInfo(RefillModel data)
        {
            Data = data;
            // The binding context is set before InitializeComponent, so the XAML bindings,
            // including StoreClicked, resolve against this page.
            BindingContext = this;
            InitializeComponent();
            TitleBar.TitleBarText = AppResources.Get("RefillContact_Title");
        }

        protected override async Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                await RefillController.BackBtnClicked(PageID, Data);
            });

            return true;
        }

        public Command StoreClicked
        {
            get
            {
                // A new Command is built on each read of the property.
                return new Command(() =>
                {
                    if (Data.Contact == null)
                    {
                        Data.Contact = new RxWebApi.ContactInfo();
                    }

                    // The names are copied now because the page is replaced, and Data, passed on
                    // as ProcessModel, is what carries them through the store search.
                    Data.Contact.nvcFirstName = FirstName.Text;
                    Data.Contact.nvcLastName = LastName.Text;
                    
                    StoreLocatorModel model = new StoreLocatorModel();
                    model.Process = MainProcesses.Refill;
                    model.ProcessModel = Data;
                    NavController.SwitchPage(StoreLocatorController.ShowStoreSearch(model), true, 1);
                });;
            }
        }

        async void Continue_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                string missingItems = GetMissingItems();
                // GetMissingItems always starts with this header, so equal lengths mean nothing
                // was added. For example, a blank last name adds a line of the form "\n - " plus
                // its label, which makes the message longer.
                if (missingItems.Length == AppResources.Get("Label_MissingRequiredInformation").Length)
                {
                    if (!Validator.Instance.NameInput.IsValid(FirstName.Text))
                    {
                        await ShowAlertAsync(AppResources.Get("RefillContact_AlertTitle"), AppResources.Get("Label_InvalidFirstName"), null, Xamarin.Forms.TextAlignment.Center);
                    }
                    else if (!Validator.Instance.NameInput.IsValid(LastName.Text))
                    {
                        await ShowAlertAsync(AppResources.Get("RefillContact_AlertTitle"), AppResources.Get("Label_InvalidLastName"), null, Xamarin.Forms.TextAlignment.Center);
                    }
                    else if (Data.SelectedStore == null)
                    {
                        await ShowAlertAsync(AppResources.Get("Title_MissingRequiredInformation"), AppResources.Get("Label_MissingStore"), null, Xamarin.Forms.TextAlignment.Center);
                    }
                    else
                    {
                        if (Data.Contact == null)
                        {
                            Data.Contact = new RxWebApi.ContactInfo();
                        }

                        Data.Contact.nvcFirstName = FirstName.Text;
                        Data.Contact.nvcLastName = LastName.Text;
                        // The step is flagged finished before GetNextPage runs, and the contact
                        // call finishes before navigation.
                        Data.IsFinishedContact = true;

                        await RefillController.InsertOrGetContactId(Data);
                        NavController.SwitchPage(await RefillController.GetNextPage(Data), true, 1);
                    }
                }
                else
                {
                    await ShowAlertAsync(AppResources.Get("RefillContact_AlertTitle"), missingItems, null, Xamarin.Forms.TextAlignment.Center);
                }
            }, AppResources.Get("RefillContact_AlertTitle"));
        }

        void Cancel_Clicked(object sender, EventArgs e)
        {
            NavController.GoHome();
        }

        string GetMissingItems()
        {
            // Each empty name field or missing store adds one line under the header, in the order
            // first name, last name, store.
            string msg = AppResources.Get("Label_MissingRequiredInformation");

            if (string.IsNullOrEmpty(FirstName.Text))
            {
                msg += string.Format("\n - {0}", FirstName.LabelText);
            }

            if (string.IsNullOrEmpty(LastName.Text))
            {
                msg += string.Format("\n - {0}", LastName.LabelText);
            }

            if (Data.SelectedStore == null)
            {
                msg += string.Format("\n - {0}", "Store *");
            }

            return msg;
        }
    }
}
