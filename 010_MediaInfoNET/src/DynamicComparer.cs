/*
 * Compares two objects by a list of property sort keys, usable wherever an IComparer is needed to
 * sort bound lists. Each key reads the property from both objects through its PropertyDescriptor.
 * The first key whose values differ decides the order, flipped for descending keys. Objects that
 * tie on every key compare as equal.
 */
using System;
using System.ComponentModel;
using System.Collections;

namespace WELTETIX.BaseMedia
{
	public class DynamicComparer : IComparer
	{
		#region Members

		private ListSortDescriptionCollection m_Sortings;

		#endregion 

		#region Constructors

		public DynamicComparer(ListSortDescriptionCollection sortings)
		{
			m_Sortings = sortings;
		}

		public DynamicComparer(PropertyDescriptor propertyDescriptor, ListSortDirection listSortDirection)
		{
			m_Sortings = new ListSortDescriptionCollection(new ListSortDescription[]{new ListSortDescription(propertyDescriptor, listSortDirection)});
		}

		#endregion

		#region IComparer Members

		public int Compare(object x, object y)
		{
			PropertyDescriptor propertyDescriptor;
			object xValue, yValue;
			int eval;

			// Keys are tried in collection order, so the first description is the primary sort
			// key.
			foreach(ListSortDescription sorting in m_Sortings)
			{
				propertyDescriptor = sorting.PropertyDescriptor;

				xValue = propertyDescriptor.GetValue(x);
				yValue = propertyDescriptor.GetValue(y);

				// When both values are null this key is a tie and the next key is tried.
				if((xValue != null) || (yValue != null))
				{
					// A null value sorts before a non-null one in ascending order. Two non-null
					// values must implement IComparable, and x's CompareTo decides.
					if((eval = (xValue == null) ? -1 : (yValue == null) ? 1 : ((IComparable)xValue).CompareTo(yValue)) != 0)
					{
						if(sorting.SortDirection == ListSortDirection.Ascending)
							return eval;
						else
							return -eval;
					}
				}
			}

			return 0;
		}

		#endregion
	}
}
