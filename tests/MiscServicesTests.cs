using Xunit;

namespace ObraRo.Tests
{
    public class MiscServicesTests
    {
        [Fact]
        public void IsEmail()
        {
            Assert.True(MiscServices.IsEmail("ola.nordmann@example.no"));
            // A long top-level domain is accepted.
            Assert.True(MiscServices.IsEmail("ola.nordmann@example.museum"));
            Assert.False(MiscServices.IsEmail("ola.nordmann@"));
            Assert.False(MiscServices.IsEmail("no at sign.no"));
            Assert.False(MiscServices.IsEmail(null));
        }

        [Fact]
        public void NotEmptyString()
        {
            Assert.True(MiscServices.NotEmptyString(" x "));
            // Whitespace alone counts as empty, and null gives false.
            Assert.False(MiscServices.NotEmptyString("   "));
            Assert.False(MiscServices.NotEmptyString(null));
        }
    }
}
