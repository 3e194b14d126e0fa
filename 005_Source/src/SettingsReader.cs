using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using WELTETIX.Misc.IO;
using WELTETIX.BaseControls.Themes;
using WELTETIX.BaseControls.XmlResource;

namespace WELTETIX.RALRONOR
{
  /// <summary>
  /// Summary description for SettingsReader.
  /// </summary>
  public class SettingsReader
  {
    /// <summary>
    /// The extension is compared in lower case. Anything other than .ralronor or .xml, including no
    /// extension, is loaded as a plugin assembly.
    /// </summary>
    public static void LoadFile(SettingsManager sm, string path)
    {
      string ext = Path.GetExtension(path).ToLower();
      if (ext == ".ralronor" || ext == ".xml")
        LoadXml(sm, path);
      else
        LoadPlugin(sm, path);
    }

    /// <summary>
    /// Failures are shown in a message box. Pages already added to sm before the failure stay
    /// there.
    /// </summary>
    static void LoadXml(SettingsManager sm, string path)
    {
      try
      {
        Config config = LoadConfigFromXml(path);

        // Add contents of plugins.
        foreach (object o in config.Plugins)
        {
          Plugin p = o as Plugin;
          // Entries that are not Plugin objects are added as pages directly.
          if (p == null)
            sm.Add(o);
          else
          {
            IList SettingsList = new ArrayList();
            IList SettingsPluginList = new ArrayList();
            LoadPlugin(p.File, SettingsList, SettingsPluginList);

            // PositiveList keeps only the listed pages, in list order. Any other mode drops the
            // listed pages.
            if (p.Mode == Plugin.ModeType.PositiveList)
              SettingsList = IncludingList(SettingsList, p.Pages);
            else
              SettingsList = ExcludingList(SettingsList, p.Pages);

            foreach (object o2 in SettingsList)
            {
              sm.Add(o2);
            }

            foreach (ISettingsPlugin spo in SettingsPluginList)
            {
              sm.AddPlugin(spo);
            }
          }
        }
        sm.ApplicationOptions.AddRange(config.Options);
      }
      catch (FileNotFoundException ex)
      {
        MessageBox.Show(string.Format("Error in XML Resource File.\n{0}\n{1}", ex.Message, ex.FileName), "Error");
      }
      catch (Exception ex)
      {
        MessageBox.Show(string.Format("Error in XML Resource File.\n{0}", ex.Message), "Error");
      }
    }

    static void LoadPlugin(SettingsManager sm, string path)
    {
      ArrayList SettingsList = new ArrayList();
      ArrayList SettingsPluginList = new ArrayList();
      LoadPlugin(path, SettingsList, SettingsPluginList);

      foreach (ISettings so in SettingsList)
      {
        sm.Add(so);
      }

      foreach (ISettingsPlugin spo in SettingsPluginList)
      {
        sm.AddPlugin(spo);
      }
    }

    static void LoadPlugin(string path, IList SettingsList, IList SettingsPluginList)
    {
      // A missing file is skipped without error.
      Global.MakeAbsolutePath(ref path);
      if (!File.Exists(path))
        return;

      try
      {
        // Load all ISettingsPlugin
        PluginManager.FullTrustPath = Path.GetDirectoryName(path);
        PluginManager.FilePattern = Path.GetFileName(path);
        Type[] PluginTypes = LoadPluginTypes(typeof(ISettingsPlugin));
        foreach (Type type in PluginTypes)
        {
          SettingsPluginList.Add(PluginManager.CreateInstance(type, null));
        }

        // Determine all Types that implement ISettings and
        // that have a public default constructor
        PluginTypes = LoadPluginTypes(typeof(ISettings));
        foreach (Type type in PluginTypes)
        {
          // If it is not an abstract and it does have a base type
          // and it does have a public default constructor
          // then create an instance of the type
          if (type.BaseType != null && !type.IsAbstract &&
            type.GetConstructor(Type.EmptyTypes) != null)
          {
            // Wrap inside try/catch block because some controls require
            // certain Registry settings which may not be available
            // so exceptions are ignored
            try
            {
              SettingsList.Add(PluginManager.CreateInstance(type, null));
            }
            catch(Exception)
            {
            }
          }
        }
      }

      // Ignore all exceptions
      catch (Exception)
      {
      }
    }

    static Type[] LoadPluginTypes(Type type)
    {
      return PluginManager.LoadPluginTypes(PluginTrustLevel.FullTrust,
        PluginCriteria.ImplementsInterface, type);
    }

    static Config LoadConfigFromXml(string path)
    {
      Global.MakeAbsolutePath(ref path);
      if(!ArchiveManager.GlobalInstance.FileExists(path))
        throw new FileNotFoundException("File not found:", path);

      XmlResourceManager Xrc = new XmlResourceManager();
      return (Config) Xrc.CreateObject(path, null);
    }

    /// <summary>
    /// Order follows PageNames. A Page whose id is not found is dropped, and entries that are not
    /// Page objects are kept as they are.
    /// </summary>
    static IList IncludingList(IList objects, IList PageNames)
    {
      ArrayList keep = new ArrayList();

      foreach (object po in PageNames)
      {
        Page page = po as Page;
        if (page != null)
        {
          object o = FindSettingsById(objects, page.Id);
          if(o != null)
            keep.Add(o);
        }
        else
          keep.Add(po);

      }
      return keep;
    }

    /// <summary>
    /// The first object with a matching id wins.
    /// </summary>
    static ISettings FindSettingsById(IList objects, string id)
    {
      foreach (object o in objects)
      {
        ISettings so = o as ISettings;
        if (so != null && so.Id == id)
          return so;
      }
      return null;
    }

    static bool ContainsPageId(IList PageNames, string id)
    {
      foreach (object po in PageNames)
      {
        Page page = po as Page;
        if (page != null && page.Id == id)
          return true;
      }
      return false;
    }

    static IList ExcludingList(IList objects, IList PageNames)
    {
      ArrayList keep = new ArrayList();

      foreach (object o in objects)
      {
        ISettings so = o as ISettings;
        // An object is excluded when its id equals a plain entry or a Page's id. Objects that are
        // not ISettings are always kept.
        if (so == null || !(PageNames.Contains(so.Id) || ContainsPageId(PageNames, so.Id)))
          keep.Add(o);
      }

      return keep;
    }

  }
}
