/*
 * A type converter that returns an object's properties sorted by their PropertyOrder attribute and
 * then by name.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace ObraRo
{
	public class PropertySorter: ExpandableObjectConverter
	{
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(value, attributes);
       
			ArrayList orderedProperties = new ArrayList();
			foreach (PropertyDescriptor pd in pdc)
			{
				Attribute attribute = pd.Attributes[typeof(PropertyOrderAttribute)];
				if ( attribute != null )
				{
					PropertyOrderAttribute poa = (PropertyOrderAttribute)attribute;
					orderedProperties.Add(new PropertyOrderCompare(pd.Name, poa.Order));
				}
				else
				{
					// Properties without the attribute get order 0, so they come after negative
					// orders and before positive ones; for example orders -1, none and 3 sort in
					// that sequence.
					orderedProperties.Add(new PropertyOrderCompare(pd.Name, 0));
				}
			}
			orderedProperties.Sort();
			ArrayList propertyNames = new ArrayList();
			foreach (PropertyOrderCompare poc in orderedProperties)
			{
				propertyNames.Add(poc.PropertyName);
			}
			return pdc.Sort((string [])propertyNames.ToArray(typeof(string)));
		}
	}
}
