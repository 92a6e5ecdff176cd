/*
 * Same scanner contract as IScanner under the Rx namespace, reusing its ScanCompletedDelegate to
 * signal completion.
 */
using Xamarin.Forms;

namespace TorvaNia.Base.BarcodeScannerRx
{
    public interface IScannerRx
    {
        void Initialize(string appKey, int[] symbologies, short[] lengthRange);
        void StartScan(Page parentPage, string titleTextKey = "BarcodeScanner_Title", string bodyTextKey = "BarcodeScanner_Instruction");

        event Base.BarcodeScanner.ScanCompletedDelegate ScanCompleted;
    }
}
