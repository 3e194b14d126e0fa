using System;
using System.ComponentModel;
using System.Reflection;

namespace WELTETIX.BaseControls
{
   // Sets a public property of an object from its text form (TypeConverter, invariant culture).
   public class PropertyHelper
   {
      public bool SetProperty(object target, string name, string value)
      {
         PropertyInfo p = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
         if (p == null || !p.CanWrite)
            return false;
         object v = p.PropertyType == typeof(string) ? value
            : TypeDescriptor.GetConverter(p.PropertyType).ConvertFromInvariantString(value);
         p.SetValue(target, v, null);
         return true;
      }
   }
}
