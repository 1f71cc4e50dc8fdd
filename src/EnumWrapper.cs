/*
 * Wraps enum values so each displays its Description attribute text, or the member name when it
 * has none. GetEnums builds one wrapper per member on its first call and returns that same cached
 * list afterwards, and Equals and GetHashCode let two wrappers of one value match.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;

namespace ObraRo
{
    public class EnumWrapper<T>
    {
        public T obj;
        /// <summary>
        /// Each closed type T gets its own cache, and every caller shares, and can modify, this one
        /// list.
        /// </summary>
        static List<EnumWrapper<T>> Enums;

        public static List<EnumWrapper<T>> GetEnums()
        {
            if (Enums == null)
            {
                Enums = new List<EnumWrapper<T>>();
                foreach (T value in Enum.GetValues(typeof(T)))
                {
                    Enums.Add(new EnumWrapper<T>(value));
                }
            }
            return Enums;
        }

        public EnumWrapper(T obj)
        {
            this.obj = obj;
        }

        public override string ToString()
        {
            // Reflection finds the enum field named after the value, which is where the
            // Description attribute sits.
            FieldInfo fi = obj.GetType().GetField(obj.ToString());
            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length > 0)
            {
                return attributes[0].Description;
            }
            return obj.ToString();
        }

        public override bool Equals(object obj)
        {
            if (obj is EnumWrapper<T>)
            {
                EnumWrapper<T> temp = (EnumWrapper<T>)obj;
                if (this.obj.GetType() == temp.obj.GetType())
                {
                    return this.obj.GetHashCode() == temp.obj.GetHashCode();
                }
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Equal wrappers hold values with equal hash codes, so they hash alike.
            return obj.GetHashCode();
        }
    }
}
