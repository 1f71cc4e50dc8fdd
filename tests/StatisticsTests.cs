using System;
using System.Linq;
using Xunit;

namespace ObraRo.Tests
{
    public class StatisticsTests
    {
        [Fact]
        public void ColumnHeadersListEveryFieldInOrder()
        {
            string[] names = Enum.GetNames(typeof(Statistics.STATISTICS_FIELDS));
            // One entry per enum name in declaration order, each followed by a comma, so the
            // header always ends with a trailing comma.
            Assert.Equal(string.Concat(names.Select(n => n + ",")), Statistics.ColumnHeaders);
            Assert.StartsWith("GUID,FREE_START,", Statistics.ColumnHeaders);
        }
    }
}
