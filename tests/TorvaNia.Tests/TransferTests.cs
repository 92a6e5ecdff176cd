/*
 * End-to-end tests of the prescription-transfer flow, driven through a phone fixture that dumps
 * numbered screen lines and takes text commands such as tap, type, file and answer. The Line
 * helper turns a screen dump into the line number those commands need. BarcodeFile writes one
 * image that serves both as the scanner input and as the label photo. Open and Filled let a test
 * start partway through the flow from a prepared model. The fixture's server records transfers and
 * contacts, so each test checks what was sent.
 */
using System;
using System.IO;
using System.Linq;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.RxWebApi;
using Xamarin.Forms;
using Xunit;

namespace TorvaNia.Tests
{
    /// <summary>
    /// J14: transfer a prescription from another pharmacy, with a scanned Rx number and a label photo.
    /// </summary>
    [Collection("Phone")]
    public class TransferTests
    {
        readonly PhoneFixture app;

        public TransferTests(PhoneFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// The number of the screen line holding the text, passing over the first skip such lines.
        /// </summary>
        static int Line(string screen, string text, int skip = 0) =>
            int.Parse(screen.Split('\n').Where(l => l.Contains(text)).Skip(skip).First().Trim().Split('.')[0]);

        /// <summary>
        /// A CODE_128 barcode of the text as a BMP file: the scanner decodes it, the camera takes it as the label photo.
        /// </summary>
        static string BarcodeFile(string text)
        {
            // BarcodeWriterPixelData yields 32-bit pixels, which matches the bit depth declared in
            // the header below.
            var pixels = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.CODE_128, Options = { Width = 300, Height = 100, Margin = 10 } }.Write(text);
            string path = Path.Combine(Path.GetTempPath(), $"torvania-rx-{text}.bmp");
            using (var bmp = new BinaryWriter(File.Create(path)))
            {
                // The fields written as ints form the 14-byte file header and the 40-byte info
                // header, hence the pixel offset of 54. The size is 54 plus the pixel bytes, and
                // the negative height stores rows top-down. 32 << 16 | 1 packs one plane and 32
                // bits per pixel into one int. Compression and palette counts are zero.
                bmp.Write(new[] { (byte)'B', (byte)'M' });
                foreach (int field in new[] { 54 + pixels.Pixels.Length, 0, 54, 40, pixels.Width, -pixels.Height, 32 << 16 | 1, 0, pixels.Pixels.Length, 2835, 2835, 0, 0 })
                    bmp.Write(field);
                bmp.Write(pixels.Pixels);
            }
            return path;
        }

        /// <summary>
        /// Opens the flow's next page for the model over the home page, as a started process does.
        /// </summary>
        string Open(TransferModel model)
        {
            // The screen is read after going home and before pushing, so the pushed page sits on
            // the home page.
            app.Run(() => NavController.GoHome());
            app.Do("screen");
            app.Run(() => NavController.Navigation.PushAsync(TransferController.GetNextPage(model)));
            return app.Do("screen");
        }

        /// <summary>
        /// With all three finished flags set, GetNextPage leads to the review page, as the submit
        /// tests assert. Passing the chosen store's own phone, 3125550102, as the old pharmacy
        /// makes the server refuse the transfer.
        /// </summary>
        static TransferModel Filled(string oldPharmacyPhone, byte[] photo) => new TransferModel
        {
            IsFinishedPatientInfo = true,
            IsFinishedOldPharmacyInfo = true,
            IsFinishedSelectStore = true,
            SelectedStore = new CompanyStore { iStoreID = 101, nvcStoreName = "TorvaNia Pharmacy Loop", vcPharmacyPhone = "3125550102" },
            Contact = new ContactInfo { nvcFirstName = "Jane", nvcLastName = "Doe" },
            ImageTransfer = new TransferInfoWithImage
            {
                nvcFirstname = "Jane", nvcLastname = "Doe", dtDateOfBirth = new DateTime(1985, 4, 12),
                vcPatientPhone = "3125550100", vcStorePhone = oldPharmacyPhone, vcOriginatingRxNumber = "1000051",
                bTransferImage = photo
            }
        };

        [Fact]
        public void TransferWithScannedRxAndLabelPhotoReachesTheChosenStore()
        {
            string barcode = BarcodeFile("1000051");
            app.Run(() =>
            {
                // Removing the saved store choice before starting lets the flow reach StoreSearch
                // later in this test.
                Application.Current.Properties.Remove("selectStore");
                NavController.GoHome();
            });
            string s = app.Do("screen");
            s = app.Do($"tap {Line(s, "(tap) Transfer Rx")}");
            Assert.StartsWith("== TransferPatientInfo", s);
            // A date of birth pasted as digits only gets both slashes.
            Assert.Contains("entry mm/dd/yyyy: 04/12/1985\n", app.Do($"type {Line(s, "entry", 2)} 04121985"));
            // Entries 0 to 3 are first name, last name, date and phone. The date entry is retyped
            // here in its slashed form.
            string[] patient = { "Jane", "Doe", "04/12/1985", "3125550100" };
            for (int i = 0; i < patient.Length; i++)
                s = app.Do($"type {Line(s, "entry", i)} {patient[i]}");
            s = app.Do($"tap {Line(s, "[Continue]")}");
            Assert.StartsWith("== TransferOldPharmacyInfo", s);
            s = app.Do($"type {Line(s, "entry")} 8475550123");
            // Tapping the barcode image opens the scanner; feeding it the BMP puts the decoded Rx
            // number into the entry.
            Assert.Contains("?? scanner", app.Do($"tap {Line(s, "Barcode.png")}"));
            s = app.Do($"file {barcode}");
            Assert.Contains("entry : 1000051", s);
            // The camera prompt names a file with a 14-digit suffix. The same BMP is then supplied
            // as the photo.
            Assert.Matches(@"\?\? camera: Photo Receipts/RxLabel\d{14}\.jpg:", app.Do($"tap {Line(s, "Prescription Label Photo")}"));
            s = app.Do($"file {barcode}");
            Assert.Contains("Photo added", s);
            s = app.Do($"tap {Line(s, "[Continue]")}");
            Assert.StartsWith("== StoreSearch", s);
            s = app.Do($"type {Line(s, "entry")} 60601");
            s = app.Do($"tap {Line(s, "[Continue]")}");
            s = app.Do($"tap {Line(s, "(tap) 120 N State St")}");
            s = app.Do($"tap {Line(s, "[Choose This Store]")}");
            s = app.Do("answer No");
            Assert.StartsWith("== TransferInfoReview", s);
            Assert.Contains("TorvaNia Pharmacy Loop", s);
            // Checking the box makes Submit ask the Transfer All question; answering Yes gives
            // TransferAll true.
            s = app.Do($"tap {Line(s, "check off")}");
            s = app.Do($"tap {Line(s, "[Submit]")}");
            s = app.Do("answer Yes");
            Assert.StartsWith("== TransferSubmitted", s);

            var sent = app.Server.Transfers.Last();
            Assert.Equal((101, "Doe", new DateTime(1985, 4, 12), "3125550100"), (sent.DstStoreId, sent.LastName, sent.Dob, sent.PatientPhone));
            Assert.Equal(("8475550123", "1000051", true), (sent.OldPharmacyPhone, sent.RxNumber, sent.TransferAll));
            // The sent image is byte-for-byte the file that was supplied.
            Assert.Equal(File.ReadAllBytes(barcode), sent.Image);
            Assert.StartsWith("== HomePageA", app.Do($"tap {Line(s, "[Return Home]")}"));
        }

        [Theory]
        [InlineData("1000051", true)]
        [InlineData("55-1234", true)]
        [InlineData("RX-1000051", false)]
        [InlineData("10A0051", false)]
        [InlineData("12345678901234567890123456789", false)]
        public void TransferRxNumbersMayHoldDashesAfterDigitsOnlyAndUpTo28Characters(string rx, bool valid)
        {
            // Only digits, optionally followed by a dash and more digits, pass. A letter anywhere
            // fails, and the 29-character case fails on length.
            Assert.Equal(valid, Validator.Instance.RxNumber.IsValidForTransfers(rx));
        }

        /// <summary>
        /// Continue names exactly the required fields left empty, typed or bound.
        /// </summary>
        [Theory]
        [InlineData(false, "||", "Phone,First Name,Last Name")]
        [InlineData(false, "Jane|Doe|", "Phone")]
        [InlineData(true, "|", "Phone,Rx Number")]
        [InlineData(true, "|1000051", "Phone")]
        [InlineData(true, "8475550123|", "Rx Number")]
        public void ContinueNamesTheMissingFields(bool oldPharmacyPage, string typed, string missing)
        {
            // IsFinishedPatientInfo alone picks which page opens: the patient page when false, the
            // old pharmacy page when true.
            string s = Open(new TransferModel { IsFinishedPatientInfo = oldPharmacyPage, ImageTransfer = new TransferInfoWithImage() });
            string[] values = typed.Split('|');
            // Typed values map to entries in order. On the patient page the date entry (2) is
            // skipped, so "Jane|Doe|" fills first and last name and leaves the phone empty.
            int[] entries = oldPharmacyPage ? new[] { 0, 1 } : new[] { 0, 1, 3 };
            for (int i = 0; i < values.Length; i++)
                if (values[i] != "")
                    s = app.Do($"type {Line(s, "entry", entries[i])} {values[i]}");
            s = app.Do($"tap {Line(s, "[Continue]")}");

            string alert = s.Substring(s.IndexOf("-- AlertView"));
            Assert.Contains("Missing Information", alert);
            // Each field must appear as "- name" in the alert exactly when it is listed as
            // missing. This catches both omitted and extra names.
            foreach (string field in new[] { "Phone", "First Name", "Last Name", "Rx Number" })
                Assert.Equal(missing.Split(',').Contains(field), alert.Contains("- " + field));
            // Dismissing the alert leaves the shared fixture ready for the next test.
            app.Do("answer OK");
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SubmitCreatesAContactAndSendsThePhotoOnlyWhenTaken(bool withPhoto)
        {
            byte[] photo = withPhoto ? File.ReadAllBytes(BarcodeFile("1000051")) : null;
            // An empty ContactId makes submit create a contact, whose id is then read back and
            // compared.
            app.Run(() => SessionSettings.ContactId = "");
            string s = Open(Filled("8475550123", photo));
            Assert.StartsWith("== TransferInfoReview", s);
            Assert.Equal(withPhoto, s.Contains("Photo added"));
            s = app.Do($"tap {Line(s, "[Submit]")}");
            Assert.StartsWith("== TransferSubmitted", s);

            var sent = app.Server.Transfers.Last();
            Assert.Equal(Guid.Parse(app.Run(() => SessionSettings.ContactId)), sent.ContactId);
            Assert.Equal(("Jane", "Doe"), (app.Server.Contacts[sent.ContactId].FirstName, app.Server.Contacts[sent.ContactId].LastName));
            Assert.Equal(photo, sent.Image);
            // The MIME type is sent only alongside a photo; without one both image and type are
            // null.
            Assert.Equal(withPhoto ? "image/jpg" : null, sent.ImageMimeType);
            // The box is never checked here, so TransferAll stays false.
            Assert.Equal(("1000051", false), (sent.RxNumber, sent.TransferAll));
        }

        [Fact]
        public void DecliningTransferAllSendsNothingAndARetryAfterARefusalStillSendsThePhoto()
        {
            int before = app.Server.Transfers.Count;
            byte[] photo = File.ReadAllBytes(BarcodeFile("1000051"));
            app.Run(() => SessionSettings.ContactId = "");
            string s = Open(Filled("3125550102", photo));
            // Answering No to Transfer All returns to the review page with the box unchecked, and
            // nothing is sent.
            s = app.Do($"tap {Line(s, "check off")}");
            s = app.Do($"tap {Line(s, "[Submit]")}");
            Assert.Contains("Transfer All Prescriptions", s);
            s = app.Do("answer No");
            Assert.Contains("check off", s);

            // The second submit reaches the server, which refuses it because the old pharmacy
            // phone equals the chosen store's. The transfer count proves no transfer was recorded.
            s = app.Do($"tap {Line(s, "[Submit]")}");
            Assert.StartsWith("== TransferInfoReview", s);
            Assert.Contains("Failed to submit transfer, The old pharmacy is the store you chose", s);
            Assert.Equal(before, app.Server.Transfers.Count);

            // The user corrects the old pharmacy's phone and submits again.
            s = app.Do($"tap {Line(app.Do("answer OK"), "(tap) Transfer from")}");
            s = app.Do($"tap {Line(s, "[Continue]")}");
            s = app.Do($"type {Line(s, "entry")} 8475550123");
            s = app.Do($"tap {Line(s, "[Continue]")}");
            // The photo taken earlier survives the round trip through the old pharmacy page and is
            // sent on retry.
            Assert.Contains("Photo added", s);
            Assert.StartsWith("== TransferSubmitted", app.Do($"tap {Line(s, "[Submit]")}"));
            Assert.Equal(photo, app.Server.Transfers.Last().Image);
        }
    }
}
