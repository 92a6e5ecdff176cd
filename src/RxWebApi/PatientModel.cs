/*
 * Data shapes for patient, prescription, payment-card and account requests and results. Request
 * types such as PatientStatementInfo, AuthorizeInfo, ValidateInfo and CCInfo carry identifiers and
 * input values. Result types describe prescriptions and fills, statement lines, stored cards and
 * linked account patients. PatientProfileResult bundles current profiles with history. Most
 * classes use auto-properties, but several, including the profile and account classes, are made of
 * public fields.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
namespace TorvaNia.RxWebApi
{
    public class PatientStatementInfo
    {
        /// <summary>
        /// Start and end dates are kept as strings; nothing here fixes their format.
        /// </summary>
        public Guid sessionId { get; set; }
        public int patientID { get; set; }
        public string startDate { get; set; }
        public string endDate { get; set; }
    }
    public class AuthorizeInfo
    {
        public String nvcFirstName { get; set; }
        public String nvcLastName { get; set; }
        public string vcRefillNumber { get; set; }
        public DateTime dtDOB { get; set; }
        public string vcStorePhone { get; set; }
    }
    /// <summary>
    /// Combines a user token and a patient token with a PIN; idUserToken is a public field while
    /// the others are properties.
    /// </summary>
    public class ValidateInfo
    {
        public Guid idUserToken;
        public Guid idPatientToken { get; set; }
        public string vcPIN { get; set; }
    }

    public class PatientInfo
    {
        public int iPatientID { get; set; }
    }

    /// <summary>
    /// Holds card holder name, billing address and card details; isDefault is a string, not a bool,
    /// and expiry and newExpiry are separate text values.
    /// </summary>
    public class CCInfo
    {
        public int iCompanyID { get; set; }
        public int iPatientID { get; set; }
        public string vcFirstName { get; set;}
        public string vcMiddleName { get; set;}
        public string vcLastName { get; set; }
        public string vcStreet1 { get; set; }
        public string vcStreet2 { get; set; }
        public string vcCity { get; set; }
        public string vcState { get; set; }
        public string vcZipCode { get; set; }
        public string cardLast4 { get; set; }
        public string isDefault { get; set; }
        public string expiry { get; set; }
        public string newExpiry { get; set; }
        public string cardType { get; set; }
    }
    /// <summary>
    /// Links a numeric patient id and name with a text patient id; iConfirmedAuth is an int flag
    /// whose values are not defined here.
    /// </summary>
    public class CompanyRefillContactName
    {
        public int iPatientID { get; set; }
        public string nvcFirstName { get; set; }
        public string nvcLastName { get; set; }
        public string vcPatientID { get; set; }
        public int iConfirmedAuth { get; set; }
    }
    /// <summary>
    /// One fill of a prescription; quantities and patient pay are float, and fillNumber counts the
    /// fill.
    /// </summary>
    public class TxProfile
    {
        public DateTime dateOfService { get; set; }
        public string productName { get; set; }
        public string rxNumber { get; set; }
        public float dispensedQuantity { get; set; }
        public string txStatus { get; set; }
        public string deliveryMethod { get; set; }
        public int fillNumber { get; set; }
        public float origIntendedQuantity { get; set; }
        public string workFlowStatus { get; set; }
        public float patientPay { get; set; }

    }

    /// <summary>
    /// Summary of one prescription: refill counts and quantities are floats, while autoRefill is a
    /// string.
    /// </summary>
    public class RxProfile
    {
        public string rxNumber { get; set; }
        public DateTime lastFillDate { get; set; }
        public string lastFillStatus { get; set; }
        public string productName { get; set; }
        public string writtenProductionName { get; set; }
        public string prescriberName { get; set; }
        public string rxStatus { get; set; }
        public string pharmacyPhone { get; set; }
        public string autoRefill { get; set; }
        public string deliveryMethod { get; set; }
        public float quantity { get; set; }
        public float lastFillQuantity { get; set; }
        public float refillsAuthorized { get; set; }
        public float refillsRemaining { get; set; }
        public string rxSig { get; set; }
    }

    /// <summary>
    /// Every member, including dates, quantities, prices and flags such as is_lof, is a string, so
    /// callers must convert values themselves.
    /// </summary>
    public class PatientStatement
    {
        public string fill_date { get; set; }
        public string sold_date { get; set; }
        public string rx_number { get; set; }
        public string store_number { get; set; }
        public string phone_number { get; set; }
        public string fax_number { get; set; }
        public string prior_auth { get; set; }
        public string refill_num { get; set; }
        public string product_name { get; set; }
        public string product_ndc { get; set; }
        public string product_package_units { get; set; }
        public string dispensed_quantity { get; set; }
        public string days_supply { get; set; }
        public string pres_last_name { get; set; }
        public string pres_first_name { get; set; }
        public string patient_id { get; set; }
        public string partner_code { get; set; }
        public string most_recent_price { get; set; }
        public string facility_nabp_num { get; set; }
        public string product_dispensing_units { get; set; }
        public string is_lof { get; set; }
        public string POSPrice { get; set; }
        public string TotalPatientAmountDue { get; set; }
        public string TotalBilledAmount { get; set; }
        public string CashOrTP { get; set; }
        public string IsPOSAvailable { get; set; }
        public string LatestPatientPay { get; set; }
    }
    /// <summary>
    /// A stored payment card; expiry, default and auto-refill markers are all kept as text.
    /// </summary>
    public class PatientCCDetail
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string middleName { get; set; }
        public string cardType { get; set; }
        public string expirationDate { get; set; }
        public string newExpiry { get; set; }
        public string last4Digits { get; set; }
        public string line1 { get; set; }
        public string line2 { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string zip { get; set; }
        public string isAutoRefillcard { get; set; }
        public string isDefaultCard { get; set; }
        public string status { get; set; }
    }
    /// <summary>
    /// A patient under a user account, identified by user and patient tokens; iActivated and
    /// dtLastLogin record activation and last login.
    /// </summary>
    public class AccountPatient 
    {
        public Guid idUserToken;
        public Guid idPatientToken;
        public String vcFirstName;
        public String vcLastName;
        public bool iActivated;
        public DateTime dtLastLogin;
        public String primaryPhone;
    }
    /// <summary>
    /// Three tokens that identify a user, a patient and a session together.
    /// </summary>
    public class AccountPatientInfo
    {
        public Guid idUserToken;
        public Guid idPatientToken;
        public Guid idSessionToken;
    }

    /// <summary>
    /// Pairs current profile rows with history rows; PharmacySystem is an int whose values are not
    /// defined here.
    /// </summary>
    public class PatientProfileResult
    {
        public List<PatientProfile> PatientProfile;
        public List<PatientProfileHistory> PatientHistory;
        public int PharmacySystem;
    }

    /// <summary>
    /// One prescription row with its latest transaction, drug codes, prescriber, payer and store
    /// address in a single flat record.
    /// </summary>
    public class PatientProfile
    {
        public Guid patientGuid;
        public String rxNum;
        public String facilityID;
        public String facilityIDType;
        public String rxStatusCode;
        public String rxStatus;
        public DateTime expires;
        public String refillsAuthorized;
        public String refillsRemaining;
        /// <summary>
        /// These status markers are ints rather than bools, so any value is possible.
        /// </summary>
        public int isRefillable;
        public int isReadyAndWaiting;
        public int isInProgress;
        public int isAutofill;
        public decimal writtenQuantity;
        public int writtenDaysSupply;

        public String txNum;
        public String txStatusCode;
        public String txStatus;
        public DateTime lastFilled;
        public decimal lastFillQuantity;
        public int lastFillDaysSupply;
        public DateTime lastFillPromiseTime;
        /// <summary>
        /// Only lastSold is nullable; the other DateTime fields default to DateTime.MinValue when
        /// unset.
        /// </summary>
        public DateTime? lastSold;
        public DateTime nextFillDate;

        public String sigText;
        public String drugName;
        public String linkedToRX;
        public String drugClass;
        public String drugDiseaseCode;
        public String writtenNDC;
        public String writtenGPI;
        public String dispensedNDC;
        public String dispensedGPI;
        /// <summary>
        /// Patient pay is a string here, unlike the float in TxProfile.
        /// </summary>
        public string patientPay;

        public int syncEnrolled;
        public int syncEligible;

        public String prescriberFullName;
        public String prescriberLastName;
        public String prescriberFirstName;
        public String prescriberPhone;
        public String prescriberFax;
        public String prescriberAddress;
        public String prescriberCity;
        public String prescriberState;
        public String prescriberZip;
        public String thirdPartyPayor;

        public String metaData;
        public int iStoreID;
        public string vcPharmacyPhone;
        public string nvcAddress1;
        public string nvcAddress2;
        public string nvcCity;
        public string nvcState;
        public string vcZip;
    }

    /// <summary>
    /// A smaller history row that reuses a subset of PatientProfile's field names, with
    /// writtenQuantity replaced by quantity.
    /// </summary>
    public class PatientProfileHistory
    {
        public String rxNum;
        public String facilityID;
        public String rxStatus;
        public String refillsAuthorized;
        public String refillsRemaining;
        public int isReadyAndWaiting;
        public int isInProgress;
        public DateTime lastFilled;
        public DateTime? lastSold;
        public DateTime expires;
        public String sigText;
        public int isAutofill;
        public decimal quantity;
        public String prescriberLastName;
        public String prescriberFirstName;
        public String prescriberPhone;
        public String drugName;
        public String txStatus;
        public string patientPay;
        public int isRefillable;
    }
}
