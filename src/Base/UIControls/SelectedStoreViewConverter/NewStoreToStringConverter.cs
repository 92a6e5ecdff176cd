namespace TorvaNia.Base.UIControls.SelectedStoreViewConverter
{
    /// <summary>
    /// The new pickup store on NewRefillStoreView, written as the selected store card writes it.
    /// </summary>
    class NewStoreToStringConverter : StoreToStringConverter
    {
    }
}
