/*
 * Code-behind for a title view that exposes bindable background colour, height and text,
 * defaulting to a resource colour, 30 and an empty string.
 */
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    public partial class PrescriptionTitle
    {
        public PrescriptionTitle()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default is read from Application.Current.Resources once, during the type's static
        /// initialization, so the resource must already be loaded by then and later changes to it
        /// do not alter the default.
        /// </summary>
        public static readonly BindableProperty ViewBackgroundColorProperty = BindableProperty.Create(
            propertyName: nameof(ViewBackgroundColor),
            returnType: typeof(Color),
            declaringType: typeof(PrescriptionTitle),
            defaultValue: (Color) Application.Current.Resources["FormBackgroundColor"]);

        public Color ViewBackgroundColor
        {
            get => (Color) GetValue(ViewBackgroundColorProperty);
            set => SetValue(ViewBackgroundColorProperty, value);
        }

        public static readonly BindableProperty ViewHeightProperty = BindableProperty.Create(
            propertyName: nameof(ViewHeight),
            returnType: typeof(double),
            declaringType: typeof(PrescriptionTitle),
            defaultValue: (double)30);

        public double ViewHeight
        {
            get => (double)GetValue(ViewHeightProperty);
            set => SetValue(ViewHeightProperty, value);
        }

        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            propertyName: nameof(Text),
            returnType: typeof(string),
            declaringType: typeof(PrescriptionTitle),
            defaultValue: "");

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
