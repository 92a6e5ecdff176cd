using System;
using TorvaNia.RxWebApi;

namespace TorvaNia.Base.Models
{
	public class AddPatientModel
	{
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Nickname { get; set; }
		public DateTime DOB { get; set; }
		public string RxNumber { get; set; }
		public string Password { get; set; }
		public CompanyStore SelectedStore { get; set; }

		/// <summary>
		/// True only if first name, last name, Rx number and password are non-empty; nickname,
		/// birth date and store go unchecked.
		/// </summary>
		public bool HasRequiredInfo()
		{
			return !string.IsNullOrEmpty(FirstName) &&
				   !string.IsNullOrEmpty(LastName) &&
				   !string.IsNullOrEmpty(RxNumber) &&
				   !string.IsNullOrEmpty(Password);
		}

		/// <summary>
		/// SelectedStore must be set before calling this.
		/// </summary>
		public AddPatientInfo ToPatientInfo()
		{
			return new AddPatientInfo()
			{
				firstname = FirstName,
				lastname = LastName,
				nickname = Nickname,
				dob = DOB,
				rx = RxNumber,
				iStoreID = SelectedStore.iStoreID,
				password = Password
			};
		}

	}
}
