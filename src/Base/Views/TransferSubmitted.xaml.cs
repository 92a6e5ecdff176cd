/*
 * Page titled for a transfer that blocks navigating away, can swap its reason text for a supplied
 * message, and goes home when Continue is clicked.
 */
using System;
using TorvaNia.Base.Services;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views
{
    public partial class TransferSubmitted : BasePage
    {
        private TransferModel Data;

        public TransferSubmitted(TransferModel data , string specialMessage="")
        {
            Data = data;
            TitleBar.TitleBarText = "Transfer Rx";

            CanNavigateAway(false);

            InitializeComponent();

            // ReasonText is set only after InitializeComponent has run; a null or empty message
            // leaves the text from the XAML as it is.
            if (!string.IsNullOrEmpty(specialMessage))
                ReasonText.Text = specialMessage;
        }

        void Continue_Clicked(object sender, EventArgs e)
        {
            NavController.GoHome();
        }
    }
}
