using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace ObraRo.Tests
{
    public class TimeZoneStructTests
    {
        [Fact]
        public void XmlRoundTripAndCloneKeepEveryField()
        {
            TimeZoneStruct zone = new TimeZoneStruct();
            zone.Bias = -60;
            zone.StandardName = "Standard";
            zone.DaylightName = "Daylight";
            zone.StandardDate = new SystemTime { Month = 10, DayOfWeek = 0, Day = 5, Hour = 3 };
            zone.DaylightDate = new SystemTime { Month = 3, DayOfWeek = 0, Day = 5, Hour = 2, Minute = 30 };

            // The XML round trip must keep every field, including the nested SystemTime dates, for
            // the equality check below to hold.
            XmlSerializer serializer = new XmlSerializer(typeof(TimeZoneStruct));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, zone);
            TimeZoneStruct back = (TimeZoneStruct)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal(zone, back);
            Assert.Equal("Daylight", back.DaylightName);
            Assert.Equal(zone, zone.Clone());

            // This relies on assignment copying the value, so a one-minute change in the copy must
            // make Equals fail.
            TimeZoneStruct changed = zone;
            changed.DaylightDate.Minute = 31;
            Assert.False(zone.Equals(changed));
        }
    }
}
