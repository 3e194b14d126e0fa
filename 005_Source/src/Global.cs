/*
 * Resolves file locations against the folder of the executing assembly. MakeAbsolutePath turns a
 * relative path into an existing absolute one, trying the current working directory before the
 * assembly folder.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using WELTETIX.BaseControls.Themes;

namespace WELTETIX.RALRONOR
{
  public class Global
  {
    public static string ApplicationDirectory
    {
      get
      {
        return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      }
    }

    public static string ResourceFileName
    {
      get
      {
				string FileName = Path.Combine(ApplicationDirectory, "RALRONORControls.xml");
        return FileName;
      }
    }

    /// <summary>
    /// Returns false and leaves path untouched when it is already rooted or the file exists in
    /// neither folder; true means path was replaced.
    /// </summary>
    public static bool MakeAbsolutePath(ref string path)
    {
      if(Path.IsPathRooted(path))
        return false;

      string FileName = Path.Combine(Directory.GetCurrentDirectory(), path);

      if(File.Exists(FileName))
      {
        path = FileName;
        return true;
      }

      FileName = Path.Combine(ApplicationDirectory, path);
      if(File.Exists(FileName))
      {
        path = FileName;
        return true;
      }
      return false;
    }
  }
}
