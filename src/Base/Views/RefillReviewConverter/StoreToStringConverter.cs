namespace TorvaNia.Base.Views.RefillReviewConverter
{
    /// <summary>
    /// The refill's store on the review page, written as the selected store card writes it.
    /// </summary>
    class StoreToStringConverter : UIControls.SelectedStoreViewConverter.StoreToStringConverter
    {
    }
}
