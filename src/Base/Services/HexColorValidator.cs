/*
 * Validates colour strings of the form # followed by eight hex digits. IsValid and Clean only look
 * at the character set, so "##12" passes IsValid; ValidateText adds the shape check after the base
 * validation.
 */
using System;
using System.Text.RegularExpressions;

namespace TorvaNia.Base.Services
{
    public class HexColorValidator : BaseValidator
    {
        static Regex HexFormatReg = new Regex(@"[#]{1}[A-Fa-f0-9]{8}", RegexOptions.Compiled);
        static Regex HexReg = new Regex(@"[^#A-Fa-f0-9]", RegexOptions.Compiled);

        public override bool IsValid(String inStr)
        {
            bool ret = HexReg.IsMatch(inStr);
            return !ret;
        }
        public override String Clean(String inStr)
        {
            return HexReg.Replace(inStr, "");
        }
        public override String ValidateText(bool Clean, String inStr, int MinLength, int MaxLength)
        {
            try
            {
                inStr = base.ValidateText(Clean, inStr, MinLength, MaxLength);

                if (inStr.Length == 0)
                    return inStr;

                // A length of 9 plus a match of the 9-character pattern means the whole string is
                // the pattern, e.g. "#FF00FF00" passes and "#FFF" fails. An empty result returns
                // before this, so empty input is allowed.
                if (inStr.Length != 9 || !HexFormatReg.IsMatch(inStr))
                {
                    // The catch below replaces this exception, so callers see the hex-color
                    // message instead.
                    throw new FormatException("must be in the format of #ffffffff.", Format(inStr));
                }

                return inStr;
            }
            catch (Exception)
            {
                throw new FormatException("is not a valid hex color.", Format(inStr));
            }
        }
    }
}
