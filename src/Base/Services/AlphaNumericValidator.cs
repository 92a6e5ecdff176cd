/*
 * Checks and cleans text against an ASCII letters-and-digits rule, and turns a mixed letter/digit
 * string into a string of digits. IsValid and Clean share one pattern that matches any character
 * outside A-Z, a-z and 0-9. IsValid passes only when nothing matches, so an empty string is valid.
 * Clean deletes every match.
 */
using System;
using System.Text.RegularExpressions;


namespace TorvaNia.Base.Services
{
    public class AlphaNumericValidator : BaseValidator
    {
        static Regex AlphaNumericReg = new Regex(@"[^A-Za-z0-9]", RegexOptions.Compiled);

        public override bool IsValid(String inStr)
        {
            bool ret =  AlphaNumericReg.IsMatch(inStr);
            return !ret;
        }
        public override String Clean(String inStr)
        {
            return AlphaNumericReg.Replace(inStr, "");
        }
        public String GetNumericTag(String inStr)
        {
            String sTag = "";
            var LetterTagMask = "WTPMJGDA"; // Ordered Chars for Numeric Tag.
            for (int i = 0; i < inStr.Length; i++)
            {
                var c = Char.ToUpper(inStr[i]);
                if (c >= '0' && c <= '9')
                {
                    // Normal Numbers.
                    int tag = c - '0';
                    sTag += tag;
                }
                else if (c >= 'A' && c <= 'Z')
                {
                    // Letters.
                    var tag = 9;
                    // Scans the mask from the highest letter down and takes the first entry the
                    // letter reaches, stepping the digit down from 9: W-Z give 9, T-V 8, P-S 7 and
                    // A-C 2, so "a1Z" yields "219"; characters that are neither digits nor A-Z are
                    // skipped.
                    for (int j = 0; j < LetterTagMask.Length; j++)
                    {
                        if (c >= LetterTagMask[j])
                        {
                            sTag += tag;
                            break;
                        }
                        tag--;
                    }
                }

            }

            return sTag;
        }
    }
}
