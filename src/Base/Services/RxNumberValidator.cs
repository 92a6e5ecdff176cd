/*
 * Checks number strings of at most 28 characters. IsValid allows digits only, and
 * IsValidForTransfers also allows hyphens. ValidateText runs the base checks with a default
 * minimum and maximum length of five, then makes sure non-empty text parses as a decimal.
 */
using System;
using System.Text.RegularExpressions;


namespace TorvaNia.Base.Services
{
    public class RxNumberValidator : BaseValidator
    {
        static Regex NumberReg = new Regex(@"\D", RegexOptions.Compiled);
        /// <summary>
        /// Matches any character other than a digit or hyphen, or a hyphen after a non-digit, so
        /// "123-45" passes while "12--3" fails; a leading hyphen matches neither branch.
        /// </summary>
        static Regex TransferNumberReg = new Regex(@"[^\d-]|\D-", RegexOptions.Compiled);

        public override bool IsValid(String inStr)
        {
            bool ret = (inStr.Length <= 28) && (!NumberReg.IsMatch(inStr));

            return ret;
        }
        public bool IsValidForTransfers(String inStr)
        {
            bool ret = (inStr.Length <= 28) && (!TransferNumberReg.IsMatch(inStr));

            return ret;
        }
        /// <summary>
        /// Removes hyphens too, so cleaned text fits IsValid rather than IsValidForTransfers.
        /// </summary>
        public override String Clean(String inStr)
        {
            return NumberReg.Replace(inStr, "");
        }
        public override String ValidateText(bool Clean, String inStr, int MinLength = 5, int MaxLength = 5)
        {
            try
            {
                inStr = base.ValidateText(Clean, inStr, MinLength, MaxLength);

                if (inStr.Length > 0)
                {
                    // Decimal holds all 28 digits that IsValid allows, so only a number that
                    // does not parse fails here.
                    var _tryInt = Convert.ToDecimal(inStr) + 1;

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
