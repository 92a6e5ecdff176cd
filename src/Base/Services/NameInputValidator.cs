/*
 * Accepts names made of ASCII letters, digits, underscores, hyphens, apostrophes and whitespace;
 * IsValid passes when no other character appears, and Clean deletes the others.
 */
using System;
using System.Text.RegularExpressions;

namespace TorvaNia.Base.Services
{
    public class NameInputValidator : BaseValidator
    {
        static Regex NameInputReg = new Regex(@"[^A-Za-z0-9_\-\'\s]", RegexOptions.Compiled);

        public override bool IsValid(String inStr)
        {
            bool ret = NameInputReg.IsMatch(inStr);
            return !ret;
        }

        public override String Clean(String inStr)
        {
            return NameInputReg.Replace(inStr, "");
        }

    }
}
