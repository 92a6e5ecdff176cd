/*
 * A transfer-flow page that collects a patient's first and last name, phone and date of birth into
 * a shared TransferModel. The constructor fills the phone and birth-date boxes from
 * Data.ImageTransfer, creating that object when it is absent. Continue first checks for empty
 * fields, then validates phone and birth date, and only then writes the values into Data and asks
 * TransferController for the next page. Back hands PageID and Data to TransferController; Cancel
 * returns home.
 */
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorvaNia.Base.Views
{
	public partial class TransferPatientInfo : BasePage
	{
		TransferPages PageID;

		public TransferModel Data { get; set; }

		public TransferPatientInfo(TransferModel data)
		{
			Data = data;

			// ImageTransfer is created before any of its fields are read, so the phone and
			// birth-date checks below never dereference null.
			if (Data.ImageTransfer == null)
				Data.ImageTransfer = new RxWebApi.TransferInfoWithImage();

			TitleBar.TitleBarText = "Transfer Rx";
			BindingContext = this;

			InitializeComponent();

			if (Data.ImageTransfer.vcPatientPhone != null
				&& Validator.Instance.PhoneNumber.IsValid(Data.ImageTransfer.vcPatientPhone))
			{
				phone.Text = Validator.Instance.PhoneNumber.Format(Data.ImageTransfer.vcPatientPhone);
			}

			// DateTime.MinValue marks an unset birth date, so the box is left empty rather than
			// showing that date.
			if (Data.ImageTransfer.dtDateOfBirth != DateTime.MinValue)
			{
				dateOfBirth.Text = Validator.Instance.Date.Format(Data.ImageTransfer.dtDateOfBirth);
			}
			else
			{
				dateOfBirth.Text = String.Empty;
			}
		}

		async void Continue_Clicked(object sender, EventArgs e)
		{
			await ShowActivityIndicator(async () =>
			{
				string missingItems = GetMissingItems();
				// With nothing missing, GetMissingItems returns only the heading, so equal lengths
				// mean every field is filled; one empty phone box appends "\n - " plus its label
				// and makes the string longer.
				if (missingItems.Length == AppResources.Get("Label_MissingRequiredInformation").Length)
				{
					// The phone is cleaned before validation and is stored in Data even when a
					// later check fails.
					Data.ImageTransfer.vcPatientPhone = Validator.Instance.PhoneNumber.Clean(phone.Text);

					if (String.IsNullOrEmpty(firstName.Text) || String.IsNullOrEmpty(lastName.Text) || String.IsNullOrEmpty(phone.Text))
					{
						await ShowAlertAsync(AppResources.Get("Transfer_PatientInfo_AlertTitle"), AppResources.Get("Transfer_PatientInfo_NoContactInfo"));
					}
					else if (!Validator.Instance.PhoneNumber.IsValid(Data.ImageTransfer.vcPatientPhone))
					{
						await ShowAlertAsync(AppResources.Get("Transfer_PatientInfo_AlertTitle"), AppResources.Get("Label_InvalidPhone"));
					}
					else if (!Validator.Instance.Date.IsValidDateOfBirth(dateOfBirth.Text))
					{
						await ShowAlertAsync(AppResources.Get("Transfer_PatientInfo_AlertTitle"), AppResources.Get("Label_InvalidBirthdate"));
					}
					else
					{
						Data.ImageTransfer.dtDateOfBirth = SafeConvert.ToDateTime(dateOfBirth.Text);
						// A new ContactInfo replaces any earlier one on each successful Continue.
						Data.Contact = new RxWebApi.ContactInfo();
						Data.Contact.nvcFirstName = firstName.Text;
						Data.Contact.nvcLastName = lastName.Text;
						Data.IsFinishedPatientInfo = true;

						NavController.SwitchPage(TransferController.GetNextPage(Data));
					}
				}
				else
				{
					await ShowAlertAsync(AppResources.Get("Title_MissingRequiredInformation"), missingItems);
				}
			});
		}

		/// <summary>
		/// Builds the heading plus one " - label" line per empty box, in the order phone, first
		/// name, last name, birth date.
		/// </summary>
		string GetMissingItems()
		{
			string missing = AppResources.Get("Label_MissingRequiredInformation");

			if (String.IsNullOrEmpty(phone.Text))
				missing = String.Format("{0}\n - {1}", missing, phone.LabelText);

			if (String.IsNullOrEmpty(firstName.Text))
				missing = String.Format("{0}\n - {1}", missing, firstName.LabelText);

			if (String.IsNullOrEmpty(lastName.Text))
				missing = String.Format("{0}\n - {1}", missing, lastName.LabelText);

			// Like the fields above, the birth date counts as missing when its box is empty.
			if (String.IsNullOrEmpty(dateOfBirth.Text))
				missing = String.Format("{0}\n - {1}", missing, dateOfBirth.LabelText);

			return missing;
		}

		protected async override Task<bool> OnBackActionAsync()
		{
			await ShowActivityIndicator(async () =>
			{
				await TransferController.BackBtnClicked(PageID, Data);
			});

			// Returns true whatever the controller does, reporting the back action as handled.
			return true;
		}

		void Cancel_Clicked(object sender, EventArgs e)
		{
			NavController.GoHome();
		}
	}
}
