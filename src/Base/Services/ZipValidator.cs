/*
 * Validates five-digit numeric codes. IsValid requires exactly five characters, all digits, and
 * Clean removes every non-digit. ValidateText passes a default minimum and maximum length of five
 * to the base checks, then requires non-empty text to parse as an int. It reports any failure as a
 * FormatException with the "not a valid integer" message.
 */
using System;
using System.Text.RegularExpressions;


namespace TorvaNia.Base.Services
{
    public class ZipValidator : BaseValidator
    {
        static Regex NumberReg = new Regex(@"\D", RegexOptions.Compiled);

        public override bool IsValid(String inStr)
        {
            bool ret = (inStr.Length == 5) && (!NumberReg.IsMatch(inStr));

            return ret;
        }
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
