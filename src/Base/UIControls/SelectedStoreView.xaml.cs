/*
 * Shows a CompanyStore with a click Command, both as bindable properties so XAML bindings can set
 * them. The favorite icon is hidden once the app's persisted Properties hold a
 * "currentSelectedStore" entry.
 */
using System.Net.Http;
using TorvaNia.Base.Services;
using TorvaNia.RxWebApi;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
    public partial class SelectedStoreView : ContentView
    {
        public SelectedStoreView()
        {
            InitializeComponent();
            // This is read once in the constructor, so adding or removing the key later does not
            // update this view.
            FavoriteIcon.IsVisible = !Application.Current.Properties.ContainsKey("currentSelectedStore");
        }

        #region props


        public static readonly BindableProperty ClickCommandProperty =
            BindableProperty.Create(nameof(ClickCommand), typeof(Command), typeof(SelectedStoreView));

        public Command ClickCommand
        {
            get => (Command) GetValue(ClickCommandProperty);
            set => SetValue(ClickCommandProperty, value);
        }

        /// <summary>
        /// The default CompanyStore is created once with the property, so every view that never
        /// sets Store shares that object.
        /// </summary>
        public static readonly BindableProperty StoreProperty =
            BindableProperty.Create(nameof(Store), typeof(CompanyStore), typeof(SelectedStoreView),
                new CompanyStore());

        public CompanyStore Store
        {
            get => (CompanyStore)GetValue(StoreProperty);
            set => SetValue(StoreProperty, value);
        }
        #endregion
    }
}
