/*
 * Pins down the input rules the forms rely on. Each theory feeds typed text to one of
 * Validator.Instance's field validators, or a stored value to a SafeConvert helper, and compares
 * the result with an expected flag, cleaned string or number. The only thing the cases share is
 * the singleton held in Check, and they keep no state between runs, so they can run in any order.
 */
using TorvaNia.Base.Services;
using Xunit;

namespace TorvaNia.Tests
{
    /// <summary>
    /// The input rules the forms check with: Validator.Instance and SafeConvert.
    /// </summary>
    public class ServicesTests
    {
        static readonly Validator Check = Validator.Instance;

        [Theory]
        [InlineData("jane.doe@example.com", true)]
        [InlineData("jane-doe@mail.example.co", true)]
        [InlineData("jane.doe@", false)]
        [InlineData("jane doe@example.com", false)]
        [InlineData("", false)]
        public void EmailMustHaveAUserAndADomain(string email, bool valid)
        {
            Assert.Equal(valid, Check.Email.IsValid(email));
        }

        [Theory]
        [InlineData("(312) 555-0111", "3125550111", true)]
        [InlineData("112-555-0111", "1125550111", false)]
        [InlineData("555-0111", "5550111", false)]
        public void PhoneNumbersAreTenDigitsWithAnAreaCodeFrom2To9(string typed, string cleaned, bool valid)
        {
            // Clean keeps only the digits, so "(312) 555-0111" becomes "3125550111". IsValid then
            // judges only that cleaned string: the 112 case fails on its leading 1, and the
            // seven-digit case fails on its length.
            Assert.Equal(cleaned, Check.PhoneNumber.Clean(typed));
            Assert.Equal(valid, Check.PhoneNumber.IsValid(cleaned));
        }

        [Fact]
        public void PhoneNumbersAreShownWithTheAreaCodeInBrackets()
        {
            Assert.Equal("(312)555-0111", Check.PhoneNumber.Format("312.555.0111"));
            // The eleven-digit input loses its leading 1, so both calls give the same bracketed
            // layout, with no space after the area code.
            Assert.Equal("(312)555-0111", SafeConvert.FormatPhoneNumber("13125550111"));
        }

        [Theory]
        [InlineData("60614", true)]
        [InlineData("6061", false)]
        [InlineData("60614-1234", false)]
        [InlineData("6o614", false)]
        public void ZipCodesAreFiveDigits(string zip, bool valid)
        {
            Assert.Equal(valid, Check.ZipCode.IsValid(zip));
        }

        [Theory]
        [InlineData("07/21/1990", true)]
        [InlineData("7/1/90", true)]
        [InlineData("13/45/1990", false)]
        [InlineData("07-21-1990", false)]
        [InlineData("01/01/2999", false)]
        public void ADateOfBirthIsAValidDateInThePast(string date, bool valid)
        {
            // Only slash-separated dates pass. One-digit months and days and a two-digit year are
            // accepted, while an impossible month or day, dashes, or a date still to come are
            // rejected.
            Assert.Equal(valid, Check.Date.IsValidDateOfBirth(date));
        }

        [Theory]
        [InlineData("1000001", true)]
        [InlineData("10000a1", false)]
        [InlineData("12345678901234567890123456789", false)]
        public void RxNumbersAreDigitsOnly(string rx, bool valid)
        {
            Assert.Equal(valid, Check.RxNumber.IsValid(rx));
        }

        [Theory]
        [InlineData("Email", "", 0, 255, "")]
        [InlineData("MultiEmail", "jane.doe@", 0, 255, "is not in a valid format.")]
        [InlineData("PhoneNumber", "1 (312) 555-0111", 1, 10, "3125550111")]
        [InlineData("PhoneNumber", "", 0, 10, "")]
        [InlineData("PhoneNumber", "(112) 555-0111", 1, 10, "contained invalid characters.")]
        [InlineData("RxNumber", "10000410102", 1, 28, "10000410102")]
        public void FormFieldsGiveTheirCleanValueOrWhatIsWrong(string field, string typed, int minLength, int maxLength, string expected)
        {
            // The validator is found by field name through reflection, so each field string in the
            // data must match a public field of Validator exactly. A misspelt name makes GetField
            // return null, and the case fails with an exception rather than an assertion.
            var validator = (BaseValidator)typeof(Validator).GetField(field).GetValue(Check);
            try
            {
                // Validate either returns the cleaned value or throws a FormatException whose
                // message the catch compares instead. So expected holds one or the other: "1 (312)
                // 555-0111" gives "3125550111", while "(112) 555-0111" throws with the message
                // shown.
                Assert.Equal(expected, validator.Validate(validator.DefaultClean, typed, minLength, maxLength));
            }
            catch (FormatException e)
            {
                Assert.Equal(expected, e.Message);
            }
        }

        [Theory]
        [InlineData("Mary-Jane O'Brien", true)]
        [InlineData("J@ne!", false)]
        public void NamesAllowLettersHyphensApostrophesAndSpaces(string name, bool valid)
        {
            Assert.Equal(valid, Check.NameInput.IsValid(name));
            // The cleaned form drops the characters names may not hold, so "J@ne!" becomes "Jne".
            // This check runs for every case, whatever name was passed in.
            Assert.Equal("Jne", Check.NameInput.Clean("J@ne!"));
        }

        [Theory]
        [InlineData("yes", true)]
        [InlineData(" True ", true)]
        [InlineData("1", true)]
        [InlineData(2, true)]
        [InlineData("no", false)]
        [InlineData("maybe", false)]
        [InlineData(null, false)]
        public void SafeConvertReadsStoredFlagsLoosely(object value, bool expected)
        {
            // Yes, true with spaces around it, "1" and the integer 2 all read as true. Null and
            // unknown words give false instead of throwing.
            Assert.Equal(expected, SafeConvert.ToBool(value));
        }

        [Theory]
        [InlineData("31", 31)]
        [InlineData(31L, 31)]
        [InlineData("x", 0)]
        [InlineData(null, 0)]
        public void SafeConvertReadsNumbersAndGivesZeroForTheRest(object value, int expected)
        {
            // A numeric string and a long both give 31, while text that is not a number and null
            // fall back to 0.
            Assert.Equal(expected, SafeConvert.ToInt(value));
        }

        [Theory]
        [InlineData("12345678.91")]
        [InlineData(12345678.91)]
        public void SafeConvertKeepsEveryDigitOfAnAmount(object value)
        {
            // Both the string and the double must come back as exactly 12345678.91m, so the
            // conversion may not lose digits.
            Assert.Equal(12345678.91m, SafeConvert.Convert(typeof(decimal), value));
        }
    }
}
