/*
 * Converts between numbers and short binary-scaled text, such as 1536 to "1.5K" and "2k" back to
 * 2048. It also offers a minimal email check.
 */
namespace SharedRazorComponents
{
    public static class FormatterTools
    {
        public static string ToHString(double number, string unit = "")
        {
            double r = number >= 0 ? number : -number;
            string t = "";

            // Divides by 1024 at most five times and steps the suffix through K, M, G, T and P.
            // For example, 3145728 becomes 3 with M. Values at or above 1024P keep P with a
            // mantissa of 1024 or more.
            if (r >= 1024)
            {
                t = "K";
                r = r / 1024;
                if (r >= 1024)
                {
                    t = "M";
                    r = r / 1024;
                    if (r >= 1024)
                    {
                        t = "G";
                        r = r / 1024;
                        if (r >= 1024)
                        {
                            t = "T";
                            r = r / 1024;
                            if (r >= 1024)
                            {
                                t = "P";
                                r = r / 1024;
                            }
                        }
                    }
                }
            }

            // Scaling works on the absolute value and the sign is restored here, so -2048 gives
            // "-2K".
            if (number < 0)
            {
                r = -r;
            }

            // "0.##" keeps at most two decimals and drops trailing zeros, so 1.5 prints "1.5" and
            // 2 prints "2". No provider is given, so the decimal separator follows the current
            // culture.
            return string.Format("{0:0.##}", r) + t + unit;
        }

        public static string ToHString(long number, string unit = "")
        {
            return ToHString(number * 1.0, unit);
        }

        /// <summary>
        /// Reads the leading run of digits and dots, then treats the single character after it as a
        /// multiplier suffix. Anything after that character is ignored.
        /// </summary>
        public static double FromHString(string hstring)
        {
            string sv = "";
            int li = 0;
            foreach (var c in hstring)
            {
                if (c >= '0' && c <= '9' || c == '.')
                {
                    sv += c.ToString();
                    li += 1;
                }
                else
                {
                    break;
                }
            }

            double dv = 0;
            // An empty prefix, such as the one from "K5", or a prefix that fails to parse, such as
            // "1.2.3", yields 0. Parsing is invariant, so "." is the decimal point.
            if (!double.TryParse(sv, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dv))
            {
                return 0;
            }

            int pp = 0;
            if (li < hstring.Length)
            {
                // The suffix is matched case-insensitively. Any other character leaves pp at 0, a
                // multiplier of 1.
                switch (char.ToLower(hstring[li]))
                {
                    case 'k':
                        pp = 10;
                        break;
                    case 'm':
                        pp = 20;
                        break;
                    case 'g':
                        pp = 30;
                        break;
                    case 't':
                        pp = 40;
                        break;
                }
            }

            // Each step is a power of 2^10. For example, "1.5m" gives 1.5 × 1048576 = 1572864.
            dv *= 1L << pp;
            return dv;
        }

        public static long LongFromHString(string hstring)
        {
            // The cast truncates toward zero, so "1.9" gives 1.
            return (long)FromHString(hstring);
        }

        //validate email
        public static bool IsValidEmailAddress(string email)
        {
            // Only checks that the string is non-empty and contains "@".
            return !string.IsNullOrEmpty(email) && email.Contains("@");
        }
    }
}
