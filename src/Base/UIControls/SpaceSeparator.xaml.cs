/*
 * Code-behind for a spacer whose height, default 10, and background colour are bindable
 * properties.
 */
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    public partial class SpaceSeparator
    {
        public SpaceSeparator()
        {
            InitializeComponent();
        }

        public static readonly BindableProperty SpaceHeightProperty = BindableProperty.Create(propertyName: nameof(SpaceHeight), returnType: typeof(double), declaringType: typeof(SpaceSeparator), defaultValue: (double) 10);

        public double SpaceHeight
        {
            get => (double) GetValue(SpaceHeightProperty);
            set => SetValue(SpaceHeightProperty, value);
        }

        /// <summary>
        /// The default colour is looked up once, during the type's static initialization, so
        /// FormBackgroundColor must exist in Application.Current.Resources before the first
        /// SpaceSeparator is created, and later changes to it do not alter the default.
        /// </summary>
        public static readonly BindableProperty SpaceBackgroundColorProperty = BindableProperty.Create(propertyName: nameof(SpaceBackgroundColor), returnType: typeof(Color), declaringType: typeof(SpaceSeparator), defaultValue: (Color) Application.Current.Resources["FormBackgroundColor"]);

        public Color SpaceBackgroundColor
        {
            get => (Color) GetValue(SpaceBackgroundColorProperty);
            set => SetValue(SpaceBackgroundColorProperty, value);
        }
    }
}
