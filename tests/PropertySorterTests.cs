using System.ComponentModel;
using System.Linq;
using Xunit;

namespace ObraRo.Tests
{
    public class PropertySorterTests
    {
        class Sorted
        {
            [PropertyOrder(2)] public int A { get; set; }
            public int B { get; set; }
            [PropertyOrder(1)] public int D { get; set; }
            [PropertyOrder(1)] public int C { get; set; }
        }

        [Fact]
        public void PropertiesComeOutByOrderThenName()
        {
            PropertyDescriptorCollection properties = new PropertySorter().GetProperties(null, new Sorted(), null);
            // B has no PropertyOrder and comes first. C and D share order 1 and sort by name, and
            // A with order 2 is last.
            Assert.Equal(new[] { "B", "C", "D", "A" }, properties.Cast<PropertyDescriptor>().Select(p => p.Name));
        }
    }
}
