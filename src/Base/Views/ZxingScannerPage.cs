/*
 * Shows a full-screen barcode scanner page that lays a fixed overlay (title bar, instruction
 * strip, back arrow and cancel button) over a supplied ZXing scanner view. Scanning runs only
 * while the page is on screen: OnAppearing turns it on and starts a repeating autofocus timer, and
 * OnDisappearing turns it off, which lets that timer end itself. The static torch flag is shared
 * by every instance and is read once, when a page is built.
 */
using System;
using TorvaNia.Base;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;

using Xamarin.Forms;

using ZXing.Net.Mobile.Forms;

namespace TorvaNia.Base.Views
{
    public class ZxingScannerPage : BasePage
    {
        private ZXingScannerView zxing;
        /// <summary>
        /// Applied only in the constructor, so changing it affects the next page created, not one
        /// already showing.
        /// </summary>
        public static bool TorchEnabled = false;

        private string TitleTextKey = "BarcodeScanner_Title";
        private string BodyTextKey = "BarcodeScanner_Instruction";

        public ZxingScannerPage(ZXingScannerView zxingScannerView, string titleTextKey = "BarcodeScanner_Title", string bodyTextKey = "BarcodeScanner_Instruction")
        {
            // These assignments must come before CreateOverlay, which reads both keys to look up
            // the title and instruction text.
            TitleTextKey = titleTextKey;
            BodyTextKey = bodyTextKey;
            zxing = zxingScannerView;
            zxing.IsTorchOn = TorchEnabled;
            AbsoluteLayout overlay = CreateOverlay();

            // Both children share the Grid's single cell, and the overlay is added second so it
            // draws on top of the camera view.
            Content = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    zxing,
                    overlay
                }
            };
        }

        protected AbsoluteLayout CreateOverlay()
        {
            AbsoluteLayout overlayAbsoluteLayout = new AbsoluteLayout();
            // On iOS every overlay element shifts down 20 units to leave room for a coloured
            // status-bar strip. For example, the title bar then spans y 20 to 80 and the
            // instruction strip spans y 80 to 140; on other platforms they start at 0 and 60.
            int offset = 0;
            if(Device.RuntimePlatform == Device.iOS)
            {
                offset = 20;
                StackLayout statusBar = new StackLayout
                {
                    BackgroundColor = (Color)Application.Current.Resources["StatusBarColor"],
                };
                AbsoluteLayout.SetLayoutBounds(statusBar, new Rectangle(0, 0, Screen.Width, offset));
                overlayAbsoluteLayout.Children.Add(statusBar);
            }

            StackLayout titleStackLayout = new StackLayout
            {
                BackgroundColor = (Color)Application.Current.Resources["TitleBarColor"]
            };
            AbsoluteLayout.SetLayoutBounds(titleStackLayout, new Rectangle(0, offset, Screen.Width, 60));

            Label titleLabel = new Label
            {
                Text = AppResources.Get(TitleTextKey),
                TextColor = (Color)Application.Current.Resources["TitleBarLabelColor"],
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)Application.Current.Resources["ZxingScannerTitle"]
            };
            // The label uses the same bounds as the coloured title bar, so its centred text sits
            // over that bar.
            AbsoluteLayout.SetLayoutBounds(titleLabel,new Rectangle(0, offset, Screen.Width, 60));

            BoxView instructionOverlay = new BoxView
            {
                Style = (Style)Application.Current.Resources["BarcodeInstructionOverlayStyle"]
            };
            AbsoluteLayout.SetLayoutBounds(instructionOverlay, new Rectangle(0, offset + 60, Screen.Width, 60));

            Label instructionLabel = new Label
            {
                Text = AppResources.Get(BodyTextKey),
                TextColor = (Color)Application.Current.Resources["BarcodeInstructionColor"],
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)Application.Current.Resources["BaseLabel"]
            };
            AbsoluteLayout.SetLayoutBounds(instructionLabel, new Rectangle(0, offset + 60, Screen.Width, 60));

            Image leftArrow = new Image
            {
                Source = Images.ArrowWhiteLeft,
                Style = (Style)Application.Current.Resources["TitleBarBackBtnStyle"]
            };
            leftArrow.SetValue(AutomationProperties.HelpTextProperty, "back button");
            leftArrow.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            // Placed 20 units into the 60-unit title bar, at its left edge.
            AbsoluteLayout.SetLayoutBounds(leftArrow, new Rectangle(0, offset + 20, 40, 20));
            var tapLeft1 = new TapGestureRecognizer();
            tapLeft1.Tapped += (s, e) =>
            {
                // The arrow pops only this page, while the cancel button below navigates home
                // through NavController.
                CancelScanner();
            };
            leftArrow.GestureRecognizers.Add(tapLeft1);

            Button cancelBtn = new Button
            {
                Style = (Style)Application.Current.Resources["BarcodeBottomButton"],
                Text = AppResources.Get("Btn_Cancel"),
            };
            cancelBtn.Clicked += (object sender, EventArgs e) => { NavController.GoHome(); };
            // The button is 84% of the screen width with an 8% margin on each side. It starts 65
            // units above the bottom and is 45 tall, which leaves a 20-unit gap underneath. For a
            // width of 400, x is 32 and the width is 336.
            AbsoluteLayout.SetLayoutBounds(cancelBtn, new Rectangle((Screen.Width * 0.08), Screen.Height - 65, Screen.Width * 0.84, 45));

            // Children added later draw above earlier ones, so each label is added after the
            // background it sits on.
            overlayAbsoluteLayout.Children.Add(titleStackLayout);
            overlayAbsoluteLayout.Children.Add(titleLabel);

            overlayAbsoluteLayout.Children.Add(instructionOverlay);
            overlayAbsoluteLayout.Children.Add(instructionLabel);
            overlayAbsoluteLayout.Children.Add(leftArrow);
            overlayAbsoluteLayout.Children.Add(cancelBtn);
            return overlayAbsoluteLayout;
        }
        public void CancelScanner()
        {
            // Analysis stops before the pop so no frame is decoded while the page leaves. The work
            // is queued to the main thread because it changes the view and navigates.
            Device.BeginInvokeOnMainThread(async () =>
            {
                zxing.IsAnalyzing = false;
                await Navigation.PopAsync();
            });
        }

        protected override void OnAppearing()
        {
			base.OnAppearing();
            zxing.IsScanning = true;
            // The three-second timer starts on each appearing, as it ends once scanning stops.
            EnableAutoFocus();
        }

        protected override void OnDisappearing()
        {
			// Once this is false, the autofocus timer's next tick returns false and the timer
			// stops.
			zxing.IsScanning = false;
            base.OnDisappearing();
        }

        protected void EnableAutoFocus()
        {
            // Three seconds between autofocus calls.
            TimeSpan timeSpan = new TimeSpan(0, 0, 0, 3, 0);
            Device.StartTimer(timeSpan, () =>
            {
                // Returning false stops the timer; OnAppearing starts a new one when scanning
                // resumes.
                if (zxing.IsScanning)
                {
                    zxing.AutoFocus();
                    return true;
                }
                else
                    return false;
            });
        }
    }
}
