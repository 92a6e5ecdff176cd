/*
 * Contract for a platform barcode scanner: configure it with a key, symbologies and a length
 * range, start it over a page, then await ScanCompleted.
 */
using System;
using Xamarin.Forms;

namespace TorvaNia.Base.BarcodeScanner
{
    public delegate void ScanCompletedDelegate(object source, EventArgs args);

    public interface IScanner
    {
        void Initialize(String appKey, int[] symbologies, short[] lengthRange);
        void StartScan(Page parentPage, String titleTextKey= "BarcodeScanner_Title", String bodyTextKey= "BarcodeScanner_Instruction");

        event ScanCompletedDelegate ScanCompleted;
    }


}
