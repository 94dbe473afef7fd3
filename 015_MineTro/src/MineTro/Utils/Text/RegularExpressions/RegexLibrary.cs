/*
 * Checks text against one e-mail pattern: letters, digits, underscore, hyphen or dot around a
 * single @, ending in a dot and two to four letters; null or empty text is rejected first.
 */
using System.Text.RegularExpressions;

namespace MineTro.Utils.Text.RegularExpressions
{
    public static class RegexLibrary
    {
       
        /// <summary>
        /// Regular expression built for a valid Email account.
        /// </summary>
        public static string EMailPattern => @"^([A-Za-z0-9_\-\.])+\@([A-Za-z0-9_\-\.])+\.([A-Za-z]{2,4})$";

        /// <summary>
        /// Tests whether a given string is an email.
        /// </summary>
        public static bool IsEmail(string input)
        {
            if (string.IsNullOrEmpty(input))
                return false;            

            Regex rx = new Regex(EMailPattern);

            return rx.IsMatch(input);
        }
    }
}
