/*
 * Builds a page that loads tab buttons from the given model, pins them to the bottom of the
 * screen, and shrinks the main content so it ends where the buttons begin.
 */
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.UIControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasePageTabbed : BasePage
    {
        private TabbedButtonsView TabButtonsArea;

        public BasePageTabbed(TabbedButtonsModel tabbedButtonInfo)
        {
            this.InitializeComponent();

            TabButtonsArea = new TabbedButtonsView();
            TabButtonsArea.LoadButtonsView(tabbedButtonInfo);

            // Index 2 sets the buttons' draw order among Wrapper's children and needs at least two
            // children already added by InitializeComponent.
            Wrapper.Children.Insert(2, TabButtonsArea);
            AbsoluteLayout.SetLayoutFlags(TabButtonsArea, AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(TabButtonsArea, new Rectangle(0, Screen.Height - TabButtonsArea.ViewHeight, Screen.Width, TabButtonsArea.ViewHeight));

            // Content height is Screen.Height minus TopAreaHeight minus ViewHeight, so with 800,
            // 80 and 60 it fills 660.
            AbsoluteLayout.SetLayoutBounds(MainContentWrapper, new Rectangle(0, Screen.TopAreaHeight, Screen.Width, Screen.Height - Screen.TopAreaHeight - TabButtonsArea.ViewHeight));
        }

        /// <summary>
        /// The setter only swaps the field and does not re-add or re-lay out the view.
        /// </summary>
        public TabbedButtonsView TabButtons { get { return TabButtonsArea; } set { TabButtonsArea = value; } }


    }
}
