using System;
using System.Text;
using System.Text.RegularExpressions;

namespace TorvaNia.Base.Services
{
    /// <summary>
    /// Carries a suggested corrected or formatted value along with the error text, so the caller
    /// can show it.
    /// </summary>
    public class FormatException : Exception {
        public string NewValue = "";

        public FormatException(string Error, string newValue) : base(Error)
        {
            NewValue = newValue;
        }
    };
           
    //
    // Summary:
    //   This class is a basic validator that all validators inherit from.  It will do some basic string cleaning
    //   First, if Clean is true, it calls Clean to clean the string which each validator defines for itself,
    //   then it trims any whitespace, checks the string and limits it to the proper number of characters.
    public class BaseValidator
    {
        /// <summary>
        /// -1 means there is no minimum-length check.
        /// </summary>
        public virtual int DefaultMinLength => -1;

        public virtual int DefaultMaxLength => 255;

        public virtual bool DefaultClean => true;

        /// <summary>
        /// Check to see if the string is valid
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        public virtual bool IsValid(string inStr)
        {
            return true;
        }

        /// <summary>
        /// Default clean just returns the string back to caller
        /// Each validator has special cleaning capabilities.  For example, PhoneNumberValidator removes anything that is not a digit
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns>String stripped of any invalid characters</returns>
        public virtual string Clean(string inStr)
        {
            return inStr;
        }

        /// <summary>
        /// Called to convert the string to the expected format
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        public virtual string Format(string inStr)
        {
            return inStr;
        }

        /// <summary>
        /// Called to Validate the string.  This method will call the overridden ValidateText for validation and 
        /// then return the clean string.
        /// </summary>
        /// <param name="Clean"></param>
        /// <param name="inStr"></param>
        /// <param name="MinLength"></param>
        /// <param name="MaxLength"></param>
        /// <returns></returns>        
        public string Validate(bool Clean, string inStr, int MinLength, int MaxLength)
        {
            // The trimmed original is kept so that, when cleaning is off, the caller gets the
            // input back without the truncation done in ValidateText.
            var returnValue = inStr.Trim();
            inStr = ValidateText(Clean, inStr, MinLength, MaxLength);            
            // With cleaning on, the result is the cleaned, checked and truncated text. With it
            // off, only the trimmed input is returned, though the checks still run and can throw.
            returnValue = Clean ? inStr : returnValue;
            return returnValue;
        }

        /// <summary>
        /// This method is called from the method Validate.  If you want to change the Validation of a class
        /// just override this method and change the validation  
        /// </summary>
        /// <param name="Clean"></param>
        /// <param name="inStr"></param>
        /// <param name="MinLength"></param>
        /// <param name="MaxLength"></param>
        /// <returns></returns>
        public virtual string ValidateText(bool Clean, string inStr, int MinLength, int MaxLength)
        {
            if (Clean)
            {
                // Cleaning runs before IsValid, so stripped characters never cause an
                // invalid-characters error.
                inStr = this.Clean(inStr);
            }

            // Trimming comes after cleaning because cleaning can expose leading or trailing
            // spaces.
            inStr = inStr.Trim();

            //
            // Check for invalid data; empty text is left to the length checks, so an optional
            // field may stay empty.
            //
            if (inStr.Length > 0 && !IsValid(inStr))
            {
                // The suggested value is the cleaned string, meaning the input with the offending
                // characters removed.
                throw new FormatException("contained invalid characters.", this.Clean(inStr));
            }

            //
            // Check for minimum length
            //
            if (MinLength != -1 && inStr.Length < MinLength)
            {
                // A minimum of 1 means the field is simply required, so a different message is
                // used.
                if (MinLength == 1)
                {
                    throw new FormatException("is a required field.", Format(inStr));
                }
                else
                {
                    throw new FormatException("must be at least " + MinLength + " characters long.", Format(inStr));
                }
            }

            //
            // Truncate the string if we need to based on the defined MaxLength
            //
            if (MaxLength != -1 && inStr.Length > MaxLength)
            {
                // Longer input is cut silently rather than rejected. For example, a max of 4 turns
                // "123456" into "1234".
                inStr = inStr.Substring(0, MaxLength);
            }
            return inStr;
        }
    };

    //
    // Summary:
    //      This class Validates Pins.  Only digits are valid and by default a pin is 
    //      between 4 and 16 characters long.
    public class PinValidator : BaseValidator
    {

        /// <summary>
        /// Defaults allow 4 to 16 digits. Cleaning is off by default, so any non-digit is rejected
        /// rather than stripped.
        /// </summary>
        public override int DefaultMaxLength => 16;

        public override int DefaultMinLength => 4;
        public override bool DefaultClean => false;

        private static Regex PinReg = new Regex("[^0-9]", RegexOptions.Compiled);

        public override bool IsValid(string inStr)
        {
            // The regex matches any non-digit, so a match means the PIN is invalid. An empty
            // string counts as valid here, and the minimum length catches it.
            return (!PinReg.IsMatch(inStr));
        }

        /// <summary>
        /// Removes any character that is not a digits
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        public override string Clean(string inStr)
        {
            return PinReg.Replace(inStr, "");
        }
    };

    //
    // Summary:
    //      This class Validates Logins. It will strip off any characters that are not a word character, 
    //      dash, dot or @.
    //
    public class LoginValidator : BaseValidator
    {
        /// <summary>
        /// Matches any character that is not a word character, dot, @ or dash, so any match means
        /// the login is invalid.
        /// </summary>
        private static Regex LoginReg = new Regex("[^\\w\\.@-]", RegexOptions.Compiled);
        public override bool IsValid(string inStr)
        {
            return (!LoginReg.IsMatch(inStr));
        }
        /// <summary>
        /// Removes any character that is not a word character, dot, @ or dash
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        public override string Clean(string inStr)
        {
            return LoginReg.Replace(inStr, "");
        }
    };

    // 
    // Summary:
    //      This class Validates email addresses.  It cleans the email address with the same
    //      characters as the LoginValidator, which removes any invalid characters and returns a string minus
    //      invalid characters.  It then uses a regular expression to validate the email
    //      and throws a FormatException if it is incorrect.
    public class EmailValidator : BaseValidator
    {
        /// <summary>
        /// A local part made of word characters, dots and dashes, then either a bracketed
        /// three-octet IP prefix or dotted domain labels, then a 2 to 4 letter or 1 to 3 digit
        /// ending.
        /// </summary>
        private static Regex EmailReg = new Regex("^([\\w-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([\\w-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$", RegexOptions.Compiled);
        public override bool DefaultClean => false;

        private static Regex LoginReg = new Regex("[^\\w\\.@-]", RegexOptions.Compiled);
        public override bool IsValid(string inStr)
        {
            // IsValid applies the full e-mail pattern, so an empty string fails here. The base
            // ValidateText skips this check for empty text, which ValidateText then accepts when
            // the field is optional.
            return EmailReg.IsMatch(inStr);
        }
        /// <summary>
        /// Removes any character that is not a word character, dot, @ or dash
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        public override string Clean(string inStr)
        {
            return LoginReg.Replace(inStr, "");
        }

        //
        // Overriden validateText
        //
        public override string ValidateText(bool Clean, string inStr, int MinLength, int MaxLength)
        {
            inStr = base.ValidateText(Clean, inStr, MinLength, MaxLength);

            // An optional field that is left empty is accepted without matching the e-mail
            // pattern.
            if (MinLength <= 0 && inStr.Length == 0)
            {
                return inStr;
            }

            if (!EmailReg.IsMatch(inStr))
            {
                throw new FormatException("is not in a valid format.", Format(inStr));
            }

            return inStr;
        }
    };

    public class MultiEmailValidator : BaseValidator
    {
        private static Regex EmailReg = new Regex("^([\\w-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([\\w-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$", RegexOptions.Compiled);
        /// <summary>
        /// Same character set as for logins, plus comma and semicolon to separate addresses.
        /// </summary>
        private static Regex ValidCharReg = new Regex("[^\\w\\.@,;-]", RegexOptions.Compiled);

        public override bool DefaultClean => false;

        public override bool IsValid(string inStr)
        {
            // Only the characters are checked here. Each address is checked one by one in
            // ValidateText.
            return (!ValidCharReg.IsMatch(inStr));
        }

        /// <summary>
        /// Removes any character that is not a word character, dot, @, comma, semicolon or dash
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        public override string Clean(string inStr)
        {
            return ValidCharReg.Replace(inStr, "");
        }

        //
        // Overriden validateText
        //
        public override string ValidateText(bool Clean, string inStr, int MinLength, int MaxLength)
        {
            inStr = base.ValidateText(Clean, inStr, MinLength, MaxLength);

            if (MinLength <= 0 && inStr.Length == 0)
            {
                return inStr;
            }
            if ( inStr.Contains(";"))
            {
                string[] addressArray = inStr.Split(';');
                foreach (var address in addressArray)
                {
                    if (address.Length > 0 && !EmailReg.IsMatch(address))
                    {
                        throw new FormatException("is not in a valid format.", Format(inStr));
                    }
                }
            }
            if (inStr.Contains(","))
            {
                string[] addressArray = inStr.Split(',');
                foreach (var address in addressArray)
                {
                    if ( address.Length > 0 && !EmailReg.IsMatch(address))
                    {
                        throw new FormatException("is not in a valid format.", Format(inStr));
                    }
                }
            }
            // A single address, with no separator, is matched as a whole.
            if (!inStr.Contains(";") && !inStr.Contains(",") && !EmailReg.IsMatch(inStr))
            {
                throw new FormatException("is not in a valid format.", Format(inStr));
            }
            

            return inStr;
        }
    };

    // 
    // Summary:
    //      This class Validates a safe string.  It removes any string that has characters that are non ASCII control 
    //      characters, & or quotes.
    //
    public class SafeStringValidator : BaseValidator
    {
        private static string InvalidChars = "<>&\"'";
        public override bool IsValid(string inStr)
        {
            foreach (char c in inStr)
            {
                // Only printable ASCII from 32 to 126 is allowed, and the markup and quote
                // characters are also excluded.
                if (c < 32 || c > 126 || -1 != InvalidChars.IndexOf(c))
                    return false;
            }

            return true;
        }



        /// <summary>
        /// This method Removes any characters that are either non ASCII control (32-126) or
        /// is &lt; &gt; &amp; " '
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        public override string Clean(string inStr)
        {
            char[] aBuf = new char[inStr.Length];
            int aBufOffset = 0;

            foreach (char c in inStr)
            {
                if ((c >= 32) && (c <= 126) && (-1 == InvalidChars.IndexOf(c)))
                    aBuf[aBufOffset++] = c;
            }

            // Only the filled part of the buffer becomes the string. Trimming removes spaces left
            // at the ends once other characters are stripped.
            return (new string(aBuf, 0, aBufOffset)).Trim();
        }
    };
    
    // 
    // Summary:
    //      This class Validates a safe string.  It removes any string that has characters that are non ASCII control 
    //      characters, & or quotes but not apostrophe.
    //
    public class SafeStringWithApostropheValidator : BaseValidator
    {
        /// <summary>
        /// Same as SafeStringValidator, except the apostrophe is allowed, for example in names like
        /// O'Neil.
        /// </summary>
        private static string InvalidChars = "<>&\"";
        public override bool IsValid(string inStr)
        {
            foreach (char c in inStr)
            {
                if (c < 32 || c > 126 || -1 != InvalidChars.IndexOf(c))
                    return false;
            }

            return true;
        }



        /// <summary>
        /// This method Removes any characters that are either non ASCII control (32-126) or
        /// is &lt; &gt; &amp; "
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        public override string Clean(string inStr)
        {
            char[] aBuf = new char[inStr.Length];
            int aBufOffset = 0;

            foreach (char c in inStr)
            {
                if ((c >= 32) && (c <= 126) && (-1 == InvalidChars.IndexOf(c)))
                    aBuf[aBufOffset++] = c;
            }

            return (new string(aBuf, 0, aBufOffset)).Trim();
        }
    };

    //
    // Summary:
    //      This class Validates a PhoneNumber.  It removes anything that is not a digit and checks
    //      for a 10 digit US based phone number.
    public class PhoneNumberValidator : BaseValidator
    {
        /// <summary>
        /// Ten digits, where the area code must not start with 0 or 1.
        /// </summary>
        private static Regex PhoneNumberReg = new Regex("^[2-9]\\d{2}\\d{3}\\d{4}$", RegexOptions.Compiled);
        private static Regex PhoneNumberCleanReg = new Regex("\\D", RegexOptions.Compiled);

        public override int DefaultMinLength => -1;

        public override int DefaultMaxLength => 10;

        public override bool DefaultClean => true;

        public override bool IsValid(string inStr)
        {
            return PhoneNumberReg.IsMatch(inStr);
        }

        /// <summary>
        /// Removes any character that is not a digits
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        public override string Clean(string inStr)
        {
            return PhoneNumberCleanReg.Replace(inStr, "");
        }

        public override string Format(string inStr)
        {
            string aStr = Clean(inStr);
            // Short input is padded with '?' so the substrings cannot go out of range. For
            // example, "12345" shows as (123)45?-????.
            aStr = aStr.PadRight(10, '?');
            return string.Format("({0}){1}-{2}", aStr.Substring(0, 3), aStr.Substring(3, 3), aStr.Substring(6, 4));
        }

        /// <summary>
        /// Validates a phone number
        /// </summary>
        /// <param name="Clean"></param>
        /// <param name="inStr"></param>
        /// <param name="MinLength"></param>
        /// <param name="MaxLength"></param>
        /// <returns></returns>
        /// An exception can be thrown if the string is not a valid US based phone number
        public override string ValidateText(bool Clean, string inStr, int MinLength, int MaxLength)
        {
            // Cleaning is always on and length checks are turned off here, whatever the caller
            // passes. The 10-digit pattern in IsValid runs last, through the base, on the number
            // without its country code.
            inStr = this.Clean(inStr);

            if (MinLength <= 0 && inStr.Length == 0)
            {
                return inStr;
            }

            //Trim off 1 (US country code)
            if (MaxLength == 10 && inStr.Length == 11 && inStr[0] == '1')
            {
                inStr = inStr.Substring(1);
            }

            //Phone numbers depend on the country codes
            if (MaxLength > 0 && inStr.Length != MaxLength)
            {
                throw new FormatException("must be " + MaxLength + " digits long.", Format(inStr));
            }
            return base.ValidateText(false, inStr, -1, -1);
        }

        /// <summary>
        /// Cleans the parameter string into digits.  Validates digits and stores the digits in
        /// the string.  If a phone number cannot be entered then return FALSE
        /// NOTE: This function cleans the phone number on the fly.  NO need to call Clean 
        /// before.
        /// </summary>
        /// <param name="phoneNumber">Phone number to validate or convert</param>
        /// <param name="defaultNPA">A 3 digit area code for phone numbers that do not specify an area code</param>
        /// <returns>If TRUE the string in phoneNumber now contains all in digits.  If you intended to display
        /// then format the string.</returns>
        public bool ParseDN(System.Text.StringBuilder phoneNumber, string defaultNPA)
        {
            // Whatever is in the builder is replaced only on success. It is left unchanged when
            // false is returned.
            var binPhoneString = Clean(phoneNumber.ToString());

            if (binPhoneString.Length == 10)  // 1234567890
            {
                phoneNumber.Length = 0;
                phoneNumber.Append(binPhoneString);
                return true;
            }
            else if (binPhoneString.Length == 11 && binPhoneString[0] == '1')  // 11234567890
            {
                phoneNumber.Length = 0;
                phoneNumber.Append(binPhoneString, 1, binPhoneString.Length - 1);
                return true;
            }
            else if (binPhoneString.Length >= 7 && binPhoneString.Length <= 18 && binPhoneString.StartsWith("011", StringComparison.OrdinalIgnoreCase))
            {
                phoneNumber.Length = 0;
                phoneNumber.Append(binPhoneString);
                return true;
            }
            else if (binPhoneString.Length == 7 && defaultNPA != null && defaultNPA.Length == 3) // 1234567
            {
                phoneNumber.Length = 0;
                phoneNumber.Append(defaultNPA);
                phoneNumber.Append(binPhoneString);
                return true;
            }
            return false;
        }
    }

    //
    // Summary:
    //      This class Validates Dates.  It removes anything that is not a digit or a slash and checks to make
    //      sure it has the expected length.
    //
    public class DateValidator : BaseValidator
    {
        /// <summary>
        /// One or two digits for month and day, and two to four digits for the year, separated by
        /// slashes.
        /// </summary>
        private static Regex DateReg = new Regex("^\\d{1,2}\\/\\d{1,2}\\/\\d{2,4}$", RegexOptions.Compiled);
        private static Regex DateCleanReg = new Regex("\\D", RegexOptions.Compiled);

        //
        // Override commonly overriden members
        //
        public override bool IsValid(string inStr)
        {
            // Both the pattern and the length limit of 6 to 10 must pass, and the date must also
            // parse. A MinValue result from parsing is treated as a failure.
            if (inStr.Length <= 10 && inStr.Length >= 6 && DateReg.IsMatch(inStr))
            {
                var aDate = SafeConvert.ToDateTime(inStr);

                if (aDate != DateTime.MinValue)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsValidDateOfBirth(string inStr)
        {
            if (inStr.Length <= 10 && inStr.Length >= 6 && DateReg.IsMatch(inStr))
            {
                var aDate = SafeConvert.ToDateTime(inStr);

                // A date of birth must parse and also be strictly earlier than the current local
                // time.
                if (aDate != DateTime.MinValue && DateTime.Compare(aDate, DateTime.Now) < 0)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsValidDateOfBirth(DateTime dateTime)
        {
            if (dateTime != DateTime.MinValue && DateTime.Compare(dateTime, DateTime.Now) < 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes any character that is not 0-9 and /
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        public override string Clean(string inStr)
        {
            char aChar = '/';
            // Each slash-separated part is stripped of non-digits but the slashes are kept. Only
            // the first three parts are cleaned, so any further part stays as it is.
            string[] split = inStr.Split(aChar);

            if (split.Length != 0) split[0] = DateCleanReg.Replace(split[0], "");
            if (split.Length > 1) split[1] = DateCleanReg.Replace(split[1], "");
            if (split.Length > 2) split[2] = DateCleanReg.Replace(split[2], "");

            return String.Join(aChar.ToString(), split);
        }

        //
        // Convinience methods
        //
        public override string Format(string inStr)
        {
            var aDate = SafeConvert.ToDateTime(inStr);
            if (aDate != DateTime.MinValue)
            {
                // A date that parses is shown as MM/dd/yyyy, for example 03/05/2020.
                return Format(aDate);
            }
            var aStr = DateCleanReg.Replace(inStr, "");
            // If parsing fails, the digits alone are padded with '?' and split into 2, 2 and 4
            // characters.
            aStr = aStr.PadRight(10, '?');
            return string.Format("{0}/{1}/{2}", aStr.Substring(0, 2), aStr.Substring(2, 2), aStr.Substring(4, 4));
        }

        public string Format(DateTime dateTime)
        {
            return dateTime.ToString("MM/dd/yyyy");
        }

        //
        // Overriden validateText
        //
        public override string ValidateText(bool Clean, string inStr, int MinLength, int MaxLength)
        {
            // Unlike the base, this skips trimming, IsValid and truncation. Only cleaning and the
            // length rule are applied.
            if (Clean)
            {
                inStr = this.Clean(inStr);
            }

            if (MinLength <= 0 && inStr.Length == 0)
            {
                return inStr;
            }

            // The length is compared exactly against MaxLength, slashes included. For example, a
            // MaxLength of 10 requires "MM/dd/yyyy".
            if (MaxLength > 0 && inStr.Length != MaxLength)
            {
                throw new FormatException("must be " + MaxLength + " digits long.", Format(inStr));
            }
            return inStr;
        }
    };

    public class IntegerValidator : BaseValidator
    {
        private static Regex NumberReg = new Regex("\\D", RegexOptions.Compiled);
        public override bool IsValid(string inStr)
        {
            return (!NumberReg.IsMatch(inStr));
        }
        /// <summary>
        /// Removes any character that is not a digit
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        public override string Clean(string inStr)
        {
            return NumberReg.Replace(inStr, "");
        }
        //
        // Overriden validateText
        //
        public override string ValidateText(bool Clean, string inStr, int MinLength, int MaxLength)
        {
            try
            {
                inStr = base.ValidateText(Clean, inStr, MinLength, MaxLength);
                if (inStr.Length > 0)
                {
                    // The conversion is done only to test the value. Digits that overflow Int32,
                    // such as "99999999999", throw and are reported as an invalid integer.
                    int x = Convert.ToInt32(inStr);
                    x++;
                }
            }
            catch (Exception e) when (!(e is FormatException))
            {
                // A number that Int32 can't hold is reported as an invalid integer; the base's
                // own errors, such as a too-short value, reach the caller as they are.
                throw new FormatException("is not a valid integer.", Format(inStr));
            }
            return inStr;
        }
    };
}
