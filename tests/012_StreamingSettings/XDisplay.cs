using System;
using System.Diagnostics;

namespace Tests.StreamingSettings
{
   // WinForms under Mono needs an X server: without DISPLAY, start an Xvfb that a shell ends when this process
   // closes the shell's input, i.e. when the test run ends.
   static class XDisplay
   {
      public static void Ensure()
      {
         lock (s_Lock)
         {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
               return;
            // -displayfd 3 makes Xvfb print its display number on fd 3, which goes to stdout while
            // its own output is discarded. "read x" blocks until stdin closes, and then the shell
            // kills Xvfb.
            ProcessStartInfo psi = new ProcessStartInfo("sh",
               "-c \"Xvfb -displayfd 3 -nolisten tcp -screen 0 1024x768x24 3>&1 >/dev/null 2>&1 & read x; kill $!\"");
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            s_Server = Process.Start(psi);
            // ReadLine returns only once Xvfb is ready and has reported its number.
            Environment.SetEnvironmentVariable("DISPLAY", ":" + s_Server.StandardOutput.ReadLine().Trim());
         }
      }

      static readonly object s_Lock = new object();
      static Process s_Server;
   }
}
