/*
 * Gathers the seven web API service interfaces behind one object as get-only properties.
 */
namespace TorvaNia.RxWebApi
{
    public interface IWebApi
    {

        IAccount Account { get; }
        ICompany Company { get; }
        IContact Contact { get; }
        IDownload Download { get; }
        IPatient Patient { get; }
        IRefill Refill { get; }
        IStore Store { get; }
    }
}
