using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xunit;

namespace ObraRo.Tests
{
    public class EnumWrapperTests
    {
        enum Shade
        {
            [Description("Light grey")] Light,
            Dark
        }

        [Fact]
        public void ListsEveryValueWithItsDescriptionOrName()
        {
            // Values come in declaration order. ToString gives the Description when present,
            // otherwise the name, while obj holds the value itself.
            var enums = EnumWrapper<Shade>.GetEnums();
            Assert.Equal(new[] { "Light", "Dark" }, enums.Select(e => e.obj.ToString()));
            Assert.Equal(new[] { "Light grey", "Dark" }, enums.Select(e => e.ToString()));
        }

        [Fact]
        public void WrappersOfOneValueAreOneKey()
        {
            // Wrappers of one value are equal with equal hashes, so adding a new wrapper of a
            // listed value returns false.
            HashSet<EnumWrapper<Shade>> set = new HashSet<EnumWrapper<Shade>>(EnumWrapper<Shade>.GetEnums());
            Assert.False(set.Add(new EnumWrapper<Shade>(Shade.Dark)));
            Assert.Contains(new EnumWrapper<Shade>(Shade.Light), set);
        }
    }
}
