/*
 * Wraps an existing PropertyDescriptor so that a property can carry a localized display name and
 * optionally be forced read-only. Reading, writing, reset and serialization queries all go to the
 * wrapped descriptor, so component values are unchanged.
 */
using System;
using System.ComponentModel;

namespace WELTETIX.BaseMedia
{
	public class MediaItemPropertyDescriptor : PropertyDescriptor
	{
		#region Members

		private PropertyDescriptor m_SrcDesc;
		private string m_LocalizedDisplayName;

		private bool m_bReadOnly;
	
		#endregion

		#region Constructors

		/// <summary>
		/// base(desc) copies the name and attributes. The display name defaults to the source's own
		/// name, and the extra read-only flag stays false.
		/// </summary>
		public MediaItemPropertyDescriptor(PropertyDescriptor desc) : base(desc)
		{
			m_SrcDesc = desc;
			m_LocalizedDisplayName = desc.DisplayName;
		}

		public MediaItemPropertyDescriptor(PropertyDescriptor desc, string localizedDisplayName) : base(desc)
		{
			m_SrcDesc = desc;
			m_LocalizedDisplayName = localizedDisplayName;
		}

		public MediaItemPropertyDescriptor(PropertyDescriptor desc, string localizedDisplayName, bool bReadOnly) : base(desc)
		{
			m_SrcDesc = desc;
			m_LocalizedDisplayName = localizedDisplayName;
			m_bReadOnly = bReadOnly;
		}
		#endregion

		#region PropertyDescriptor Members

		public override bool IsReadOnly
		{
			// Read-only if either the wrapper flag or the source says so; the flag can add
			// read-only but never remove it.
			get { return m_bReadOnly | m_SrcDesc.IsReadOnly; }
		}

		public override string DisplayName
		{
			get { return m_LocalizedDisplayName; }
		}

		public override bool CanResetValue(object component)
		{
			return m_SrcDesc.CanResetValue(component);
		}
 
		public override Type PropertyType
		{
			get { return m_SrcDesc.PropertyType; }
		}

		public override Type ComponentType
		{
			get { return m_SrcDesc.ComponentType; }
		}

		public override void ResetValue(object component)
		{
			m_SrcDesc.ResetValue(component);
		}

		public override bool ShouldSerializeValue(object component)
		{
			return m_SrcDesc.ShouldSerializeValue(component);
		}

		/// <summary>
		/// Writes go straight to the source descriptor, which applies any change notification or
		/// validation the property has.
		/// </summary>
		public override void SetValue(object component, object value)
		{
			m_SrcDesc.SetValue(component, value);
		}

		public override object GetValue(object component)
		{
			return m_SrcDesc.GetValue(component);
		}

		#endregion
	}
}
