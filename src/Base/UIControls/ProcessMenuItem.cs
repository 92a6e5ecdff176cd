using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.ViewModels;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// One side menu row: the process icon and label, styled and shown through its
    /// ProcessMenuItemViewModel (the BindingContext). Hidden rows are invisible and zero high.
    /// </summary>
    public class ProcessMenuItem : ContentView
    {
        public ProcessMenuItem(AppProcess process)
        {
            BindingContext = new ProcessMenuItemViewModel(process);

            var icon = new Image { VerticalOptions = LayoutOptions.Center };
            icon.SetBinding(Image.SourceProperty, "ImageSource");
            icon.SetBinding(Image.StyleProperty, "MenuItemIconStyle");

            var label = new Label { VerticalOptions = LayoutOptions.Center };
            label.SetBinding(Label.TextProperty, "LabelText");
            label.SetBinding(Label.StyleProperty, "MenuItemLabelStyle");

            // The row colour follows the side menu style, as the item styles do: for style B
            // this reads "MenuBItemBackgroundColor".
            string styleCode = HomeController.CurrentSideMenuStyle.ToString().Substring("Style".Length);
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                Padding = new Thickness(20, 0),
                BackgroundColor = (Color)Application.Current.Resources["Menu" + styleCode + "ItemBackgroundColor"],
                Children = { icon, label }
            };

            this.SetBinding(IsVisibleProperty, "IsActive");
            this.SetBinding(HeightRequestProperty, "Height");
        }
    }
}
