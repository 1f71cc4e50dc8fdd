/*
 * Two input checks: whether text has the shape of an email address, and whether it holds anything
 * besides whitespace.
 */
using System.Text.RegularExpressions;

namespace ObraRo
{
    public static class MiscServices
    {
        public static bool IsEmail(string email)
        {
            if (email == null || email == string.Empty)
            {
                return false;
            }

            // The domain is dotted labels or a bracketed IPv4 prefix, ending in letters or up to
            // three digits.
            return Regex.IsMatch(email, "^([\\w-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([\\w-]+\\.)+))([a-zA-Z]{2,}|[0-9]{1,3})(\\]?)$");
        }

        public static bool NotEmptyString(string value)
        {
            if (value != null && value.Trim() != string.Empty)
            {
                return true;
            }
            return false;
        }
    }
}
