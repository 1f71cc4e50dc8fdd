using Xunit;

namespace ObraRo.Tests
{
    public class KeyboardServicesTests
    {
        [Fact]
        public void VirtualKeysGiveTheirCharacters()
        {
            // The letter comes back in lower case.
            Assert.Equal('a', KeyboardServices.GetAsciiCharacter(0x41, 0x1E));
            Assert.Equal('5', KeyboardServices.GetAsciiCharacter(0x35, 0x06));
            Assert.Equal(' ', KeyboardServices.GetAsciiCharacter(0x20, 0x39));
            // A key without a character gives '\0' instead of failing.
            Assert.Equal('\0', KeyboardServices.GetAsciiCharacter(0x70, 0x3B));
        }
    }
}
