using Xunit;

namespace ObraRo.Tests
{
    public class IComparerPlusTests
    {
        [Fact]
        public void SameTypesCompareAsValuesOthersAsText()
        {
            IComparerPlus<object> comparer = new IComparerPlus<object>();
            Assert.True(comparer.Compare(2, 10) < 0);
            // An int against a string compares as text, so "10" comes before "9".
            Assert.True(comparer.Compare(10, "9") < 0);
        }
    }
}
