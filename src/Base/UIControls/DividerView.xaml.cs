/*
 * Shows a shadow divider image as the view's whole content, 20 units high and stretched to fill,
 * with its outer margin exposed as a bindable property. The constructor and the DividerMargin
 * setter both rebuild the image so that it picks up the current margin.
 */
using System;

using Xamarin.Forms;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;

namespace TorvaNia.Base.UIControls {
    public partial class DividerView : ContentView {
        public static readonly BindableProperty DividerMarginProperty =
                                             BindableProperty.Create(
                                              propertyName: "Margin",
                                              returnType: typeof(Thickness),
                                              declaringType: typeof(string),
                                              defaultValue: new Xamarin.Forms.Thickness(0, 0, 0, 0),
                                              defaultBindingMode: BindingMode.TwoWay);

        public Xamarin.Forms.Thickness DividerMargin {
            get {
                return (Xamarin.Forms.Thickness)GetValue(DividerMarginProperty);
            }
            set {
                SetValue(DividerMarginProperty, value);
                // Builds a new image so the new margin takes effect; the previous image is
                // replaced as content.
                RebuildLayout();
            }
        }

        public DividerView() {
            InitializeComponent();

            // Exceptions from building the image are logged rather than thrown, so construction
            // still completes.
            try {
                RebuildLayout();
            }
            catch (Exception ex) {
                Analytics.LogException(ex, null);
            }
        }

        private void RebuildLayout() {
            var image = new Image {
                Source = Images.ShadowDivider,
                HeightRequest = 20
            };

            image.Aspect = Aspect.Fill;
            image.Margin = this.DividerMargin;

            this.Content = image;
        }
    }
}
