using System;
using System.Windows;
using System.Windows.Threading;
using WELTETIX.Misc.Windows;
using TvApp;

namespace TvApp
{
  // this class enables wpf-generated App.cs to have its code behind written in C#
  // using static Main() as entry point, App.Main() can be then called to allow
  // other code to extend App class

  public class AppMain
  {
    [STAThread]
    public static void Main()
    {
      // first test: .NET framework 3.0 must be installed
      if (!DotNetVersion.IsNetFx30Installed)
      {
        // Native message box, since WPF itself may be unavailable at this point.
        User32.MessageBox(IntPtr.Zero, "Please install Microsoft .NET Framework 3.0", "TVCenter",
          0u);
        return;
      }
      __Main();
    }

    /// <summary>
    /// App is only referenced in this separate method, so it is JIT-compiled after the framework
    /// check has passed.
    /// </summary>
    private static void __Main()
    {
      App.Main();
    }
  }
}
