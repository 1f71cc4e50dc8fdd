using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace ObraRo
{
    /// <summary>
    /// Sequential layout of eight 16-bit fields matches the Win32 SYSTEMTIME structure, so it
    /// marshals inside TimeZoneStruct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct SystemTime : ICloneable
    {
        [XmlAttribute("year")]
        public UInt16 Year;
        [XmlAttribute("month")]
        public UInt16 Month;
        [XmlAttribute("dayofweek")]
        public UInt16 DayOfWeek;
        [XmlAttribute("day")]
        public UInt16 Day;
        [XmlAttribute("hour")]
        public UInt16 Hour;
        [XmlAttribute("minute")]
        public UInt16 Minute;
        [XmlAttribute("second")]
        public UInt16 Second;
        [XmlAttribute("ms")]
        public UInt16 Milliseconds;

        public static bool operator ==(SystemTime a, SystemTime b)
        {
            return a.Year == b.Year && a.Month == b.Month && a.DayOfWeek == b.DayOfWeek &&
                a.Day == b.Day && a.Hour == b.Hour && a.Minute == b.Minute &&
                a.Second == b.Second && a.Milliseconds == b.Milliseconds;
        }

        public static bool operator !=(SystemTime a, SystemTime b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is SystemTime && this == (SystemTime)obj;
        }

        public override int GetHashCode()
        {
            // Year, Month and Day are among the compared fields, so equal values always give
            // equal hash codes.
            return (Year << 16) | (Month << 8) | Day;
        }

        public Object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
