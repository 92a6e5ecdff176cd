using System;
using System.Text.RegularExpressions;


namespace TorvaNia.Base.Services
{
    /// <summary>
    /// Validates and cleans prescription numbers of up to 28 digits.
    /// </summary>
    public class RxNumberValidator : BaseValidator
    {
        static Regex NumberReg = new Regex(@"\D", RegexOptions.Compiled);
        static Regex TransferNumberReg = new Regex(@"\D-", RegexOptions.Compiled);

        public override bool IsValid(String inStr)
        {
            // Unlike ZIP codes, there is no minimum length here, so an empty string passes
            // IsValid.
            bool ret = (inStr.Length <= 28) && (!NumberReg.IsMatch(inStr));

            return ret;
        }
        public bool IsValidForTransfers(String inStr)
        {
            bool ret = (inStr.Length <= 28) && (!TransferNumberReg.IsMatch(inStr));

            return ret;
        }
        public override String Clean(String inStr)
        {
            // Strips every non-digit, so "12-345" becomes "12345".
            return NumberReg.Replace(inStr, "");
        }
        /// <summary>
        /// The default lengths are five, the same as for ZIP codes; callers pass their own limits
        /// for longer numbers.
        /// </summary>
        public override String ValidateText(bool Clean, String inStr, int MinLength = 5, int MaxLength = 5)
        {
            try
            {
                inStr = base.ValidateText(Clean, inStr, MinLength, MaxLength);

                if (inStr.Length > 0)
                {
                    // Convert.ToInt32 throws above 2147483647, so a cleaned number with more than
                    // ten digits fails here even though IsValid allows 28.
                    var _tryInt = Convert.ToInt32(inStr) + 1;

                }

                return inStr;
            }
            catch (Exception)
            {
                throw new FormatException("is not a valid integer.", Format(inStr));
            }
        }
    }
}
