/*
 * Hosts a reusable content view whose click command, label text, instruction text, icon and
 * "after" flag are bindable properties that a page can set or bind. Each property stores its value
 * through the BindableProperty system, so changes raise notifications. The second constructor
 * fills all five properties and only then loads the XAML.
 */
using TorvaNia.Base.UIControls.CameraBoxViewConverter;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorvaNia.Base.Services;

namespace TorvaNia.Base.UIControls
{
    public partial class CameraBoxView : ContentView
    {

        #region Bindable Properties
        /// <summary>
        /// One-way binding carries the command from the binding source into the view only; it
        /// defaults to null.
        /// </summary>
        public static readonly BindableProperty ClickCommandProperty =
            BindableProperty.Create(nameof(ClickCommand), typeof(Command), typeof(CameraBoxView), null, BindingMode.OneWay);

        /// <summary>
        /// Defaults to an empty string rather than null, as does InstructionText.
        /// </summary>
        public static readonly BindableProperty LabelTextProperty =
          BindableProperty.Create(nameof(LabelText), typeof(string), typeof(CameraBoxView), "");

        public static readonly BindableProperty InstructionTextProperty =
          BindableProperty.Create(nameof(InstructionText), typeof(string), typeof(CameraBoxView), "");

        public static readonly BindableProperty IsAfterProperty =
          BindableProperty.Create(nameof(IsAfter), typeof(bool), typeof(CameraBoxView), false);

        public static readonly BindableProperty IconSourceProperty =
          BindableProperty.Create(nameof(IconSource), typeof(ImageSource), typeof(CameraBoxView), null);

        #endregion Bindable Properties

        #region Bindable Properties Params

        public Command ClickCommand
        {
            // The cast holds because the property is registered with the Command type.
            get { return (Command)GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        public string InstructionText
        {
            get { return (string)GetValue(InstructionTextProperty); }
            set { SetValue(InstructionTextProperty, value); }
        }

        public bool IsAfter
        {
            get { return (bool)GetValue(IsAfterProperty); }
            set { SetValue(IsAfterProperty, value); }
        }

        public ImageSource IconSource
        {
            get { return (ImageSource)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }
        #endregion Bindable Properties Params

        #region Constructors
        public CameraBoxView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The defaults for iconSource and isAfter match the registered defaults, null and false,
        /// so leaving them out gives the same values as the parameterless constructor.
        /// </summary>
        public CameraBoxView(Command clickCommand, string cameraBoxLabelText, string instruction, ImageSource iconSource = null, bool isAfter = false)
        {
            ClickCommand = clickCommand;
            LabelText = cameraBoxLabelText;
            InstructionText = instruction;
            IsAfter = isAfter;
            IconSource = iconSource;

            // Runs after the assignments, so the values are already stored when the XAML is
            // loaded.
            InitializeComponent();
        }
        #endregion Constructors
    }
}
