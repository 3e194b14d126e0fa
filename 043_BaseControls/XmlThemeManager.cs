using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using WELTETIX.BaseControls.Themes;
using WELTETIX.BaseControls.XmlResource;

namespace WELTETIX.BaseControls
{
   // Colour themes in XML files, one folder per theme (the folder name is its id). Each child of the root
   // element is a style object (a [ThemeType] class) filed in Theme.GlobalInstance under its Name ("Default" if none).
   public class XmlThemeManager
   {
      public static XmlThemeManager GlobalInstance { get { return s_Global; } }

      public string CurrentThemeId { get; private set; }

      public void ScanThemeInfos(string dir, string fileName)
      {
         m_Files.Clear();
         if (!Directory.Exists(dir))
            return;
         string[] dirs = Directory.GetDirectories(dir);
         Array.Sort(dirs, StringComparer.OrdinalIgnoreCase);
         foreach (string d in dirs)
         {
            string file = Path.Combine(d, fileName);
            if (File.Exists(file))
               m_Files[Path.GetFileName(d)] = file;
         }
      }

      // Loads the theme of that id; an unknown id loads the first theme found when useFirstIfMissing.
      public bool LoadTheme(string id, bool useFirstIfMissing)
      {
         string file;
         if (!m_Files.TryGetValue(id ?? "", out file))
         {
            if (!useFirstIfMissing || m_Files.Count == 0)
               return false;
            foreach (KeyValuePair<string, string> kv in m_Files) { id = kv.Key; file = kv.Value; break; }
         }
         XmlDocument doc = new XmlDocument();
         doc.Load(file);
         XmlResourceManager xrm = new XmlResourceManager();
         Theme theme = Theme.GlobalInstance;
         theme.Clear();
         foreach (XmlNode n in doc.DocumentElement.ChildNodes)
         {
            XmlElement e = n as XmlElement;
            if (e == null)
               continue;
            object o = xrm.CreateObject(e, null);
            ThemeTypeAttribute[] a = (ThemeTypeAttribute[])o.GetType().GetCustomAttributes(typeof(ThemeTypeAttribute), true);
            string name = e.GetAttribute("Name");
            theme.SetObject(a.Length > 0 ? a[0].Type : o.GetType(), name.Length > 0 ? name : "Default", o);
         }
         CurrentThemeId = id;
         theme.RaiseThemeChanged(null);
         return true;
      }

      private SortedDictionary<string, string> m_Files = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      private static XmlThemeManager s_Global = new XmlThemeManager();
   }
}
