/*
 * EventArgs subclass pairing a Barcode string with an IsCancel flag; both stay writable after
 * construction.
 */
namespace TorvaNia.Base.BarcodeScanner
{
	using System;

	public class ScannerResult : EventArgs
	{
		public ScannerResult(string barcode, bool isCancel)
		{
			this.Barcode = barcode;
			this.IsCancel = isCancel;
		}

		public string Barcode
		{ get; set; }

		public bool IsCancel
		{ get; set; }
	}
}
