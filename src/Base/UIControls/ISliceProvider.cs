namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// Implemented to provide information about a slice element in the menu
    /// </summary>
    public interface ISliceProvider
    {
        /// <summary>
        /// Image source for slice content element
        /// </summary>
        string ImageSource { get; set; }
    }
}
