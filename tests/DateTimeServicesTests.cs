using System;
using Xunit;

namespace ObraRo.Tests
{
    public class DateTimeServicesTests
    {
        [Fact]
        public void DatesAndDateTimePrefixes()
        {
            DateTime date;
            Assert.True(DateTimeServices.ParseDateTime("2023-05-07", out date));
            Assert.Equal(new DateTime(2023, 5, 7), date);
            // Unpadded month and day are accepted. Only the leading date and time are taken and
            // the trailing text is ignored.
            Assert.True(DateTimeServices.ParseDateTime("2023-5-7 14:30 rest", out date));
            Assert.Equal(new DateTime(2023, 5, 7, 14, 30, 0), date);
            Assert.False(DateTimeServices.ParseDateTime("no date here", out date));
        }

        [Fact]
        public void WeekdayGivesTheMostRecentSuchDayInEitherCase()
        {
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                // Today Wednesday (3), asked for Monday (1): (3 - 1 + 7) % 7 = 2 days back. For
                // Thursday (4): (3 - 4 + 7) % 7 = 6. The same day gives 0, which is today.
                int daysBack = ((int)DateTime.Today.DayOfWeek - (int)day + 7) % 7;
                DateTime expected = DateTime.Today.AddDays(-daysBack).AddHours(14).AddMinutes(30);
                string name = day.ToString().Substring(0, 3);
                DateTime date;

                Assert.True(DateTimeServices.ParseDateTime(name + " 14:30", out date));
                Assert.Equal(expected, date);
                // The lower-case name must give the same date.
                Assert.True(DateTimeServices.ParseDateTime(name.ToLowerInvariant() + " 14:30", out date));
                Assert.Equal(expected, date);
            }
        }
    }
}
