/*
 * Does all its work in one static method using regular expressions built once in static fields.
 * Each fallback runs only when the earlier one fails, and a failure is logged through KSLLogging
 * before false is returned.
 */
using System;
using System.Text.RegularExpressions;
using System.Runtime.Serialization.Formatters.Binary;

namespace ObraRo
{
    /// <summary>
    /// Reads loose date and time text: general parsing first, then the first year-month-day-time
    /// in the text, then a weekday name with a time.
    /// </summary>
    public class DateTimeServices
    {
        /// <summary>
        /// Digits used to find where the time begins after a weekday name.
        /// </summary>
        static char[] numbers = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
        /// <summary>
        /// Only all-lowercase or capitalised three-letter abbreviations match; "SUN" does not.
        /// </summary>
        private static string daysRegEx = @"(sun|Sun|sat|Sat|fri|Fri|thu|Thu|wed|Wed|tue|Tue|mon|Mon)";

        /// <summary>
        /// Hours may be written from 00 to 29; DateTime.TryParse later decides whether the value is
        /// real.
        /// </summary>
        private static string timeRegEx = @"(([0-2][0-9]:[0-5][0-9])|([0-2][0-9]:[0-5][0-9]:[0-5][0-9]))";

        private static string yearRegEx = "[0-9]{2,4}";

        private static string numericDayOfMonthRegEx = @"([1-9]|0[1-9]|[12][0-9]|3[01])";
        private static string numericMonthRegEx = @"([1-9]|0[1-9]|1[012])";

        private static string separatorRegEx = @"[- /.]";

        /// <summary>
        /// The pattern is unanchored, so it takes the first year, month, day and time found
        /// anywhere in the text. Dashes, spaces, slashes or dots may separate the parts.
        /// </summary>
        private static Regex dateAndTimeRegex = new Regex(yearRegEx + separatorRegEx +
                                                  numericMonthRegEx + separatorRegEx +
                                                  numericDayOfMonthRegEx + @"\s*" + timeRegEx);


        /// <summary>
        /// Anchored at the start: the text must begin with a weekday abbreviation, one whitespace
        /// character and a time.
        /// </summary>
        private static Regex weekdayAndTimeRegex = new Regex(@"(\A" + daysRegEx + @"\s" + timeRegEx + ")");

        public static bool ParseDateTime(string s, out DateTime date)
        {
            date = DateTime.Now;
            try
            {

                if (DateTime.TryParse(s, out date))
                {
                    return true;
                }

                Match m = dateAndTimeRegex.Match(s);

                if (m.Success)
                {
                    if (DateTime.TryParse(s.Substring(m.Index, m.Length), out date))
                    {
                        return true;
                    }
                }


                if (weekdayAndTimeRegex.IsMatch(s))
                {
                    // "Wed 14:30" splits into "Wed" and "14:30". Any text after the time stays in
                    // the time part and can make the parse below fail.
                    int numStart = s.IndexOfAny(numbers);
                    string days = s.Substring(0, numStart);
                    days = days.Trim();
                    string time = s.Substring(numStart);
                    time = time.Trim();

                    // Returning false here skips the failure log at the end.
                    if (!DateTime.TryParse(time, out date))
                    {
                        return false;
                    }

                    // count first becomes the number of days since Monday, from Monday 0 to Sunday
                    // 6.
                    int count = 0;

                    switch (DateTime.Today.DayOfWeek)
                    {
                        case System.DayOfWeek.Sunday:
                            count = 6;
                            break;
                        case System.DayOfWeek.Saturday:
                            count = 5;
                            break;
                        case System.DayOfWeek.Friday:
                            count = 4;
                            break;
                        case System.DayOfWeek.Thursday:
                            count = 3;
                            break;
                        case System.DayOfWeek.Wednesday:
                            count = 2;
                            break;
                        case System.DayOfWeek.Tuesday:
                            count = 1;
                            break;
                        case System.DayOfWeek.Monday:
                            count = 0;
                            break;
                        default:
                            break;
                    }


                    // Subtracts the named day's offset and wraps a negative result by 7, giving
                    // the days back to the latest such weekday, today included. For example, if
                    // today is Friday (4), "Tue 09:00" (1) gives 3, so the result is three days
                    // ago at 09:00. If today is Tuesday (1), "Fri" (4) gives -3, which wraps to 4.
                    switch (char.ToUpperInvariant(days[0]) + days.Substring(1))
                    {
                        case "Sun":
                            count -= 6;
                            break;
                        case "Sat":
                            count -= 5;
                            break;
                        case "Fri":
                            count -= 4;
                            break;
                        case "Thu":
                            count -= 3;
                            break;
                        case "Wed":
                            count -= 2;
                            break;
                        case "Tue":
                            count--;
                            break;
                        case "Mon":
                            count -= 0;
                            break;
                        default:
                            break;
                    }

                    if (count < 0)
                    {
                        count += 7;
                    }

                    // The date from parsing the time alone carries today's date, so subtracting
                    // moves it back to that weekday and keeps the time.
                    date = date - TimeSpan.FromDays(count);

                    return true;
                }

            }
            catch (Exception ex)
            {
                KSLLogging.Log(ex);
            }
            KSLLogging.Log("Failed to parse the following date string: " + s);
            return false;
        }
    }
}
