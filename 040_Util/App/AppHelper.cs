using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace WELTETIX.Misc.App
{
   // One instance per program and user: the first holds a lock on a file; a later one touches a second file,
   // which brings the first one's window to the front.
   public static class AppHelper
   {
      // True when another instance runs (and was asked to come forward); false when this is the first.
      public static bool ActivateRunningInstance()
      {
         string name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
         string dir = Path.Combine(Path.GetTempPath(), "WELTETIX.Misc.App." + Environment.UserName);
         Directory.CreateDirectory(dir);
         FileStream fs = new FileStream(Path.Combine(dir, name + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
         try
         {
            fs.Lock(0, 1);
         }
         catch (IOException)
         {
            fs.Dispose();
            File.WriteAllText(Path.Combine(dir, name + ".activate"), DateTime.Now.ToString("o"));
            return true;
         }
         s_Lock = fs;
         s_Watcher = new FileSystemWatcher(dir, name + ".activate");
         s_Watcher.Created += OnActivate;
         s_Watcher.Changed += OnActivate;
         s_Watcher.EnableRaisingEvents = true;
         return false;
      }

      private static void OnActivate(object sender, FileSystemEventArgs e)
      {
         Form form = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
         if (form != null)
            form.BeginInvoke((MethodInvoker)delegate { form.WindowState = FormWindowState.Normal; form.Activate(); });
      }

      private static FileStream s_Lock;
      private static FileSystemWatcher s_Watcher;
   }
}
