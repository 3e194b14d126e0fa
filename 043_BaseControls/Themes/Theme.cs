/*
 * Holds style objects in one dictionary keyed by the type's full name and the item id, with one
 * shared instance that controls read from. Each read and write locks the dictionary, but changes
 * are not announced by themselves. A loader clears and fills the theme, then calls
 * RaiseThemeChanged so that listeners fetch their objects again.
 */
using System;
using System.Collections.Generic;

namespace WELTETIX.BaseControls.Themes
{
   // Marks a class whose objects a theme holds; Type is the key they are filed under.
   [AttributeUsage(AttributeTargets.Class)]
   public class ThemeTypeAttribute : Attribute
   {
      public ThemeTypeAttribute(Type type)
      {
         Type = type;
      }

      public Type Type { get; private set; }
   }

   public class ThemeChangedEventArgs : EventArgs
   {
      public ThemeChangedEventArgs(Type type)
      {
         Type = type;
      }

      // The type whose objects changed; null when the whole theme changed.
      public Type Type { get; private set; }
   }

   public delegate void ThemeChangedHandler(object sender, ThemeChangedEventArgs e);

   public interface ITheme
   {
      object GetObject(Type type, string id);
      void SetObject(Type type, string id, object value);
      event ThemeChangedHandler ThemeChanged;
   }

   // The current theme: style objects by type and item id.
   public class Theme : ITheme
   {
      public static Theme GlobalInstance { get { return s_Global; } }

      public event ThemeChangedHandler ThemeChanged;

      public object GetObject(Type type, string id)
      {
         object o;
         lock (m_Objects)
            return id != null && m_Objects.TryGetValue(Key(type, id), out o) ? o : null;
      }

      public void SetObject(Type type, string id, object value)
      {
         lock (m_Objects)
            m_Objects[Key(type, id)] = value;
      }

      public void Clear()
      {
         lock (m_Objects)
            m_Objects.Clear();
      }

      public void RaiseThemeChanged(Type type)
      {
         // Copying the delegate first keeps it from turning null between the check and the call.
         // Handlers run on the caller's thread, outside the lock.
         ThemeChangedHandler h = ThemeChanged;
         if (h != null)
            h(this, new ThemeChangedEventArgs(type));
      }

      private static string Key(Type type, string id)
      {
         // typeof(LabelRenderer) with id "Default" gives
         // "WELTETIX.BaseControls.LabelRenderer|Default".
         return type.FullName + "|" + id;
      }

      private Dictionary<string, object> m_Objects = new Dictionary<string, object>();
      private static Theme s_Global = new Theme();
   }
}
