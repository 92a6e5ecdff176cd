/*
 * Converts loosely typed values into strings, numbers, booleans and dates without throwing: null,
 * DBNull and unreadable input give a default of "", 0, false or DateTime.MinValue. Each To* method
 * first handles a few exact types itself and leaves other types to System.Convert, with a
 * catch-all that turns any failure into the default. Convert(Type, Object) picks the matching To*
 * method for a target type, and Features uses ToInt on API data. The remaining helpers strip
 * diacritics and format phone numbers and address lines.
 */
using System;
using System.Linq;
using System.Text;

namespace TorvaNia.Base.Services
{
    public class SafeConvert
    {

        //
        //  Normalizes diacritical characters to their non-diacritical equivalent.
        //
        //  Å to A, ü to u, é có to e o, etc., since the Datalink can't handle them.
        //  
        //  OK to pass null references - method will just silently return.
        //
        public static void NormalizeDiacriticalCharacters(StringBuilder value)
        {
            if (value == null || value.Length == 0)
                return;

            var s = NormalizeDiacriticalCharacters(value.ToString());

            // Clearing the caller's builder in place, instead of returning a new one, lets every
            // holder of this reference see the stripped text; if stripping leaves nothing, the
            // builder stays empty.
            value.Length = 0;

            if (String.IsNullOrEmpty(s))
                return;

            value.Append(s);
        }

        //
        //  Normalizes diacritical characters to their non-diacritical equivalent.
        //
        public static string NormalizeDiacriticalCharacters(string value)
        {
            if (value == null)
                return null;

            // FormD splits a precomposed letter into its base letter and combining marks, e.g. "é"
            // into "e" plus an accent mark, so the ASCII filter below keeps the "e".
            var chars = value.Normalize(NormalizationForm.FormD).ToCharArray();

            // Every character above 127 is dropped, including non-ASCII letters with no
            // decomposition: "Straße" becomes "Strae", not "Strasse".
            return new string(chars.Where(c => c <= 127).ToArray());
        }
        public static String ToString(Object obj)
        {
            // Null, DBNull and any exception during formatting all give an empty string.
            if (obj == null)
                return "";

            try
            {
                Type type = obj.GetType();

                // Strings are trimmed; int, float, DateTime and bool use their own ToString, which
                // follows the current culture, so 1.5f may come out as "1,5".
                if (obj == DBNull.Value)
                    return "";
                else if (typeof(String).IsAssignableFrom(type))
                    return ((String)obj).Trim();
                else if (typeof(int).IsAssignableFrom(type))
                    return ((int)obj).ToString();
                else if (typeof(float).IsAssignableFrom(type))
                    return ((float)obj).ToString();
                else if (typeof(DateTime).IsAssignableFrom(type))
                    return ((DateTime)obj).ToString();
                else if (typeof(Boolean).IsAssignableFrom(type))
                    return ((Boolean)obj).ToString();

                // Everything else, such as long, double or decimal, goes through Convert.ToString.
                return System.Convert.ToString(obj);
            }
            catch
            {
            }
            return "";
        }
        public static int ToInt(Object obj)
        {
            if (obj == null)
                return 0;

            try
            {
                Type type = obj.GetType();

                if (obj == DBNull.Value)
                    return 0;
                else if (typeof(int).IsAssignableFrom(type))
                {
                    int val = ((int)obj);

                    return val;
                }
                else if (typeof(String).IsAssignableFrom(type))
                {
                    string str = (String)obj;

                    if (String.IsNullOrEmpty(str))
                        return 0;

                    // Parses whole numbers only: "12.5" and out-of-range text like "3000000000"
                    // throw and end up as 0 in the catch below.
                    return System.Convert.ToInt32(str);
                }
                else if (typeof(float).IsAssignableFrom(type))
                {
                    float val = ((float)obj);
                    // The cast truncates toward zero: 2.9f gives 2 and -2.9f gives -2.
                    return (int)val;
                }
                else if (typeof(Boolean).IsAssignableFrom(type))
                {
                    bool val = ((bool)obj);
                    return (val ? 1 : 0);
                }

                // Other numeric types round instead of truncating: Convert.ToInt32 on a double
                // rounds halves to even, so 2.5 gives 2 and 3.5 gives 4, while a long beyond int
                // range overflows and yields 0.
                return System.Convert.ToInt32(obj);
            }
            catch
            {
            }
            return 0;
        }
        public static Int64 ToInt64(Object obj)
        {
            if (obj == null)
                return 0;

            try
            {
                Type type = obj.GetType();

                if (obj == DBNull.Value)
                    return 0;
                else if (typeof(Int64).IsAssignableFrom(type))
                {
                    Int64 val = ((Int64)obj);

                    return val;
                }
                else if (typeof(String).IsAssignableFrom(type))
                {
                    string str = (String)obj;

                    if (String.IsNullOrEmpty(str))
                        return 0;

                    // As in ToInt, a fractional or out-of-range string throws and yields 0.
                    return System.Convert.ToInt64(str);
                }
                else if (typeof(float).IsAssignableFrom(type))
                {
                    float val = ((float)obj);
                    return (Int64)val;
                }
                else if (typeof(Boolean).IsAssignableFrom(type))
                {
                    bool val = ((bool)obj);
                    return (val ? 1 : 0);
                }
                // An int arrives here and widens without loss; a double rounds halves to even as
                // in ToInt.
                return System.Convert.ToInt64(obj);
            }
            catch
            {
            }
            return 0;
        }
        public static UInt64 ToUInt64(Object obj)
        {
            if (obj == null)
                return 0;

            try
            {
                Type type = obj.GetType();

                if (obj == DBNull.Value)
                    return 0;
                else if (typeof(UInt64).IsAssignableFrom(type))
                {
                    UInt64 val = ((UInt64)obj);

                    return val;
                }
                else if (typeof(String).IsAssignableFrom(type))
                {
                    string str = (String)obj;

                    if (String.IsNullOrEmpty(str))
                        return 0;

                    // A negative string such as "-1" overflows UInt64 and yields 0.
                    return System.Convert.ToUInt64(str);
                }
                else if (typeof(float).IsAssignableFrom(type))
                {
                    float val = ((float)obj);
                    return (UInt64)val;
                }
                else if (typeof(Boolean).IsAssignableFrom(type))
                {
                    bool val = ((bool)obj);
                    return (UInt64)(val ? 1 : 0);
                }
                // Negative values of other types, e.g. an int of -5, overflow here and yield 0.
                return System.Convert.ToUInt64(obj);
            }
            catch
            {
            }
            return 0;
        }
        public static float ToFloat(Object obj)
        {
            if (obj == null)
                return 0;

            try
            {
                Type type = obj.GetType();

                if (obj == DBNull.Value)
                    return 0;
                else if (typeof(float).IsAssignableFrom(type))
                {
                    float val = ((float)obj);

                    return val;
                }
                else if (typeof(String).IsAssignableFrom(type))
                {
                    string str = (String)obj;

                    if (String.IsNullOrEmpty(str))
                        return 0;

                    //
                    //  Make sure the string isn't far out of range.  This has already happened in production with JavaScript
                    //  as a float doesn't have an "infinite" value where a double would.  
                    //
                    var tmp = System.Convert.ToSingle(str);

                    //
                    //  Check the cases.
                    if (Single.IsInfinity(tmp))
                        return 0;
                    // The text "NaN" parses to NaN, so it too becomes 0.
                    if (Single.IsNaN(tmp))
                        return 0;
                    if (Single.IsNegativeInfinity(tmp))
                        return 0;
                    if (Single.IsPositiveInfinity(tmp))
                        return 0;

                    return tmp;
                }
                else if (typeof(int).IsAssignableFrom(type))
                {
                    int val = ((int)obj);
                    return val;
                }
                else if (typeof(Boolean).IsAssignableFrom(type))
                {
                    bool val = ((bool)obj);
                    return (val ? 1 : 0);
                }
                else if (typeof(System.Data.SqlTypes.SqlMoney).IsAssignableFrom(type))
                {
                    // SqlMoney goes through its decimal value.
                    var val = ((System.Data.SqlTypes.SqlMoney)obj);
                    return System.Convert.ToSingle(val.ToDecimal());
                }
                else if (typeof(decimal).IsAssignableFrom(type))
                {
                    var val = ((decimal)obj);
                    // A float keeps about seven significant digits, so 1234567.89m becomes
                    // 1234568.
                    return System.Convert.ToSingle(val);
                }

                return System.Convert.ToSingle(obj);
            }
            catch
            {
            }
            return 0;
        }
        public static bool ToBool(Object obj)
        {
            if (obj == null)
                return false;

            try
            {
                Type type = obj.GetType();

                if (obj == DBNull.Value)
                    return false;
                else if (typeof(String).IsAssignableFrom(type))
                {
                    // Trimming and upper-casing make " yes " and "True" match the lists below.
                    string str = ((String)obj).Trim().ToUpper();

                    if (String.IsNullOrEmpty(str))
                        return false;

                    if (str == "1" || str == "TRUE" || str == "YES")
                        return true;
                    else if (str == "0" || str == "FALSE" || str == "NO")
                        return false;

                    // Only strings outside both lists get here; Boolean.Parse accepts just true
                    // and false, which are already handled, so any other text such as "Y" throws
                    // and yields false.
                    return System.Convert.ToBoolean(str);
                }
                else if (typeof(int).IsAssignableFrom(type))
                {
                    int val = ((int)obj);
                    // Any nonzero value is true, so -1 and 2 both give true.
                    return System.Convert.ToBoolean(val);
                }
                else if (typeof(float).IsAssignableFrom(type))
                {
                    float val = ((float)obj);
                    return System.Convert.ToBoolean(val);
                }
                else if (typeof(Boolean).IsAssignableFrom(type))
                {
                    bool val = ((bool)obj);
                    return val;
                }

                return System.Convert.ToBoolean(obj);
            }
            catch
            {
            }
            return false;
        }
        public static DateTime ToDateTime(Object obj)
        {
            // DateTime.MinValue is the result for null, DBNull, empty text and every failure.
            if (obj == null)
                return DateTime.MinValue;

            try
            {
                Type type = obj.GetType();

                if (obj == DBNull.Value)
                    return DateTime.MinValue;
                else if (typeof(DateTime).IsAssignableFrom(type))
                {
                    DateTime val = ((DateTime)obj);
                    return val;
                }
                else if (typeof(String).IsAssignableFrom(type))
                {
                    string str = ((String)obj);

                    if (String.IsNullOrEmpty(str))
                        return DateTime.MinValue;

                    // Parsing follows the current culture, so the same day-and-month text can read
                    // differently under other regional settings; unreadable text yields
                    // DateTime.MinValue.
                    return System.Convert.ToDateTime(str);
                }

                return System.Convert.ToDateTime(obj);
            }
            catch
            {
            }
            return DateTime.MinValue;
        }
        public static Object Convert(Type type, Object obj)
        {
            // obj must not be null, because GetType throws here before any fallback. A value
            // already of the target type, or of a type assignable to it, comes back unchanged.
            if (type.IsAssignableFrom(obj.GetType()))
                return obj;

            if (type.IsEnum)
            {
                try
                {
                    var str = SafeConvert.ToString(obj);
                    // Empty text gives the enum's zero value. Parsing ignores case and also takes
                    // numeric text, so "2" gives the member with value 2, or an unnamed value 2 if
                    // none exists.
                    if (String.IsNullOrEmpty(str))
                        return Activator.CreateInstance(type);
                    else return Enum.Parse(type, SafeConvert.ToString(obj), true);
                }
                catch
                {
                    return Activator.CreateInstance(type);
                }
            }
            else if (type == typeof(string))
            {
                return SafeConvert.ToString(obj);
            }
            else if (type == typeof(int) || type == typeof(int?))
            {
                // Nullable targets get the same defaults as plain ones, so DBNull becomes 0 for
                // int?, not null.
                return SafeConvert.ToInt(obj);
            }
            else if (type == typeof(decimal) || type == typeof(decimal?))
            {
                // Converts straight to decimal, so a money amount keeps all its digits; what Convert
                // can't read falls back to the loose float rules above (0 when unreadable).
                try
                {
                    return System.Convert.ToDecimal(obj);
                }
                catch
                {
                    return (decimal)SafeConvert.ToFloat(obj);
                }
            }
            else if (type == typeof(float) || type == typeof(float?))
            {
                return SafeConvert.ToFloat(obj);
            }
            else if (type == typeof(bool) || type == typeof(bool?))
            {
                return SafeConvert.ToBool(obj);
            }
            else if (type == typeof(DateTime) || type == typeof(DateTime?))
            {
                return SafeConvert.ToDateTime(obj);
            }
            else if (type == typeof(char) || type == typeof(char?))
            {
                // Takes the first character of the trimmed text; empty or whitespace-only input
                // gives null even for a plain char target.
                var str = SafeConvert.ToString(obj);
                if (str.Length > 0)
                    return str[0];
                else return null;
            }
            else
            {
                // Types not listed, such as long, double or Guid, throw instead of defaulting,
                // unlike the rest of this class.
                throw new Exception("Unsupported SafeConvert Type: " + type.ToString() + ".");
            }
        }
        public static string FormatPhoneNumber(String phoneNumber)
        {
            String formattedNumber = "";
            try
            {
                // Only the length is checked, not the characters: "1234567890" becomes
                // "(123)456-7890", with no space after the parenthesis.
                if (phoneNumber.Length == 10)
                {
                    String area = phoneNumber.Substring(0, 3);
                    String prefix = phoneNumber.Substring(3, 3);
                    String lineNumber = phoneNumber.Substring(6, 4);

                    formattedNumber = "(" + area + ")" + prefix + "-" + lineNumber;
                }
                else if (phoneNumber.Length == 11)
                {
                    // With 11 characters the first is skipped, so "11234567890" also becomes
                    // "(123)456-7890".
                    String area = phoneNumber.Substring(1, 3);
                    String prefix = phoneNumber.Substring(4, 3);
                    String lineNumber = phoneNumber.Substring(7, 4);

                    formattedNumber = "(" + area + ")" + prefix + "-" + lineNumber;
                }
                else
                {
                    // Other lengths come back unchanged; a null number throws on Length and the
                    // catch returns an empty string.
                    formattedNumber = phoneNumber;
                }
            }
            catch
            {
            }

            return formattedNumber;
        }
        public static string FormatCityStateZip(string city, string state, string zip)
        {
            var formattedString = string.Empty;

            // Each part is trimmed and skipped when null or whitespace. City and state are joined
            // by ", " and the zip follows after a space, so ("Anytown ", "IL", " 12345") gives
            // "Anytown, IL 12345" and ("", "IL", "12345") gives "IL 12345".
            if (!String.IsNullOrWhiteSpace(city))
                formattedString = city.Trim();


            if (!String.IsNullOrWhiteSpace(state))
            {
                if (!String.IsNullOrEmpty(formattedString))
                    formattedString = String.Format("{0}, {1}", formattedString, state.Trim());
                else
                    formattedString = state.Trim();
            }

            if (!String.IsNullOrWhiteSpace(zip))
            {
                if (!String.IsNullOrEmpty(formattedString))
                    formattedString = String.Format("{0} {1}", formattedString, zip.Trim());
                else
                    formattedString = zip.Trim();
            }

            return formattedString;
        }
    }
}
