/*
 * Lets the user change autofill settings on a copy of a refill's prescription entries; continuing
 * writes the copy back, then clears the autofill flag and switches to the page that
 * RefillController picks.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaNia.Base.Models;
using TorvaNia.Base.Controllers;

namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefillAutofill : BasePage
    {
        public RefillModel Data { get; set; }
        public RxNumberInfo[] TempRxNumbers { get; set; }

        public RefillAutofill(RefillModel data)
        {
            Data = data;
            BindingContext = this;

            // Each entry is copied field by field, so edits bound to TempRxNumbers leave
            // Data.RxNumbers unchanged until OnContinue replaces the list.
            TempRxNumbers = new RxNumberInfo[Data.RxNumbers.Count];

            for (int i = 0; i < TempRxNumbers.Length; i++)
            {
                var rx = Data.RxNumbers[i];
                TempRxNumbers[i] = new RxNumberInfo()
                {
                    RxNumber = rx.RxNumber,
                    IsAutofill = rx.IsAutofill,
                    Result = rx.Result,
                    RxEntryMethod = rx.RxEntryMethod,
                    vcCompanyStoreID = rx.vcCompanyStoreID
                };
            }

            InitializeComponent();

            TitleBar.TitleBarText = i18n.AppResources.Get("PrescriptionItem_AutofillLabel");
        }

        void OnContinue(object s, EventArgs e)
        {
            Data.RxNumbers = new List<RxNumberInfo>(TempRxNumbers);
            Exit(s,e);
        }

        async void Exit(object s, EventArgs e)
        {
			await ShowActivityIndicator(async () =>
			{
				// The flag is cleared before Data is passed to GetNextPage, all inside the
				// activity indicator.
				Data.ShowAutofill = false;
				NavController.SwitchPage(await RefillController.GetNextPage(Data));
			});
		}
    }
}
