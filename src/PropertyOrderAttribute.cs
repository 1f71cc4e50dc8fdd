/*
 * Lets properties carry an integer order, and provides a comparable pair of name and order that
 * sorts by order and then by name.
 */
using System;

namespace ObraRo
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : System.Attribute
    {
        private int propertyOrder;
        public PropertyOrderAttribute(int order)
        {
            propertyOrder = order;
        }

        public int Order
        {
            get
            {
                return propertyOrder;
            }
        }
    }

    /// <summary>
    /// Only the name is readable from outside, and the order is reached through CompareTo.
    /// </summary>
    class PropertyOrderCompare : System.IComparable
    {
        private int propertyOrder;
        private string propertyName;

        public string PropertyName
        {
            get
            {
                return propertyName;
            }
        }
        public PropertyOrderCompare(string propertyName, int propertyOrder)
        {
            this.propertyOrder = propertyOrder;
            this.propertyName = propertyName;
        }
        /// <summary>
        /// Sorts ascending by order and breaks ties with a culture-aware name comparison; for
        /// example (Zed,1) precedes (Age,2), and (Age,2) precedes (Bio,2). A null sorts as smaller,
        /// and an object of another type fails the cast.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            PropertyOrderCompare comparedObj = (PropertyOrderCompare)obj;
            if (comparedObj.propertyOrder > propertyOrder)
            {
                return -1;
            }
            if (comparedObj.propertyOrder < propertyOrder)
            {
                return 1;
            }
            return String.Compare(propertyName, comparedObj.propertyName);
        }
    }
}
