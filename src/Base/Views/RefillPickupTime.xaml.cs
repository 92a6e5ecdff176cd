/*
 * Runs the refill pickup-time step. The constructor wraps the given refill in a view model and
 * wires its continue and cancel commands. OnAppearing loads pickup info for the selected store.
 * Continue and back pass the refill to RefillController, which returns or handles the next or
 * previous page.
 */
using System;
using TorvaNia.Base.ViewModels;
using TorvaNia.Base.Models;
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.RxWebApi;
using TorvaNia.Base.i18n;

namespace TorvaNia.Base.Views
{
    public partial class RefillPickupTime : BasePage
    {
        /// <summary>
        /// Identifies this step when the back action is reported to RefillController.
        /// </summary>
        RefillPages PageID = RefillPages.PickupTime;

        private PickupTimeViewModel ViewModel;


        public RefillPickupTime(RefillModel refill)
        {
            InitializeComponent();
            
            TitleBar.TitleBarText = AppResources.Get("RefillPickupTime_Title");

            ViewModel = new PickupTimeViewModel(refill);
            ViewModel.ContinueClicked = new Xamarin.Forms.Command(OnContinue);
            ViewModel.CancelClicked = new Xamarin.Forms.Command(OnCancel);

            BindingContext = ViewModel;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
          
            var store = ViewModel.Refill.SelectedStore;

            // Without a selected store, the pickup-info request is skipped.
            if(store != null)
            {
                await ShowActivityIndicator(async () =>
                {
                    CompanyStorePickupInfo resp = await RefillController.GetStorePickupInfo(store);
                    ViewModel.SetPickupInfo(resp);
                }, null, true);
            }
        }

        private async void OnContinue()
        {
            await ShowActivityIndicator(async () =>
            {
                // Set before GetNextPage runs, so the controller sees this step as complete when
                // it chooses the next page.
                ViewModel.Refill.IsFinishedPickupTime = true;
            
                NavController.SwitchPage(await RefillController.GetNextPage(ViewModel.Refill), true);
            }, null, false);

        }

        protected async override Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                await RefillController.BackBtnClicked(PageID, ViewModel.Refill);
            }, null, false);


            return true;

        }


        private void OnCancel()
        {
            // Cancel bypasses RefillController, so the step is never marked finished.
            TorvaNia.Base.Controllers.NavController.GoHome();
        }
    }
}
