/*
 * Code-behind for a refill step where the user picks a store before continuing. The page and its
 * bindings share one RefillModel, which is also handed to the store locator and to
 * RefillController for back and forward navigation. Continuing is refused until a store has been
 * selected; cancelling goes straight home.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.UIControls;

namespace TorvaNia.Base.Views
{
	public partial class RefillStore : BasePage
	{
		RefillPages PageID;
		public RefillModel Data { get; set; }

        public RefillStore (RefillModel data)
		{
            Data = data;
            Content.BindingContext = this;
			InitializeComponent ();

            TitleBar.TitleBarText = TorvaNia.Base.i18n.AppResources.Get("RefillStore_Title");
		}

        /// <summary>
        /// Back navigation runs under the activity indicator and reports true whatever the
        /// controller does.
        /// </summary>
        protected override async Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                await RefillController.BackBtnClicked(PageID, Data);
            });

            return true;
        }

        #region Command Binding
        public Command StoreClicked
        {
            get
            {
                // Each read of the property builds a fresh Command.
                return new Command(() =>
                {
                    StoreLocatorModel ldata = new StoreLocatorModel();
                    ldata.Process = MainProcesses.Refill;
                    ldata.ProcessModel = Data;
                    NavController.SwitchPage(StoreLocatorController.ShowStoreSearch(ldata),true,1);
                });
            }
        }

        #endregion

        #region Event Handler
        private async void Continue_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                if(Data.SelectedStore == null)
                {
                    await ShowAlertAsync(i18n.AppResources.Get("RefillStore_AlertTitle"), i18n.AppResources.Get("RefillStore_NoStore"));
                    // This leaves only the lambda, so no page switch happens.
                    return;
                }
                else
                {
                    // The flag is set before GetNextPage so the controller receives the model with
                    // this step already finished.
                    Data.IsFinishedSelectStore = true;
                    NavController.SwitchPage(await RefillController.GetNextPage(Data),true,1);
                }
            },i18n.AppResources.Get("RefillStore_AlertTitle"));
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            NavController.GoHome();
        }
        #endregion

    }
}
