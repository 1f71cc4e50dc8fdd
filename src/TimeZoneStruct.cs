/*
 * A struct of time zone rules whose field order, Unicode text and 32-character name buffers follow
 * the Win32 TIME_ZONE_INFORMATION layout for native marshaling, with short XML names added for
 * serialization. Equality, hashing and cloning are based on the values of the bias and date
 * fields.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime;
using System.Security.Permissions;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Xml.Serialization;
namespace ObraRo
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    [XmlRoot("TZS")]
    [Serializable]
    public struct TimeZoneStruct : ICloneable
    {
        [XmlAttribute("bias")]
        public Int32 Bias;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        [XmlAttribute("stdname")]
        public string StandardName;
        [XmlElement("stddate")]
        public SystemTime StandardDate;
        [XmlAttribute("stdbias")]
        public Int32 StandardBias;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        [XmlAttribute("dlname")]
        public string DaylightName;
        [XmlElement("dldate")]
        public SystemTime DaylightDate;
        [XmlAttribute("dlbias")]
        public Int32 DaylightBias;

        public override bool Equals(object obj)
        {
            // perform null object checks and type comparison
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            TimeZoneStruct other = (TimeZoneStruct)obj;
            // Names are left out of the comparison, so two zones with identical rules but
            // different names count as equal; the dates are compared with SystemTime's ==
            // operator.
            if (other.Bias == this.Bias &&
                other.DaylightBias == this.DaylightBias &&
                other.DaylightDate == this.DaylightDate &&
                other.StandardBias == this.StandardBias &&
                other.StandardDate == this.StandardDate)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Bias is one of the compared fields, so equal values always hash alike.
            return Bias;
        }
        public Object Clone()
        {
            TimeZoneStruct temp = (TimeZoneStruct)this.MemberwiseClone();
            // MemberwiseClone copies every field, and the two dates are then replaced with the
            // results of their own Clone.
            temp.StandardDate = (SystemTime)StandardDate.Clone();
            temp.DaylightDate = (SystemTime)DaylightDate.Clone();
            return temp;
        }
    }
}
