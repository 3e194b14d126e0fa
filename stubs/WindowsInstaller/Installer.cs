// Stands in for the Windows Installer API of WiX DTF (Microsoft.Deployment.WindowsInstaller): there is no Windows
// Installer here, so no patch is ever applied.
using System;
using System.Collections.Generic;

namespace Microsoft.Deployment.WindowsInstaller
{
    [Flags]
    public enum InstallUIOptions { NoChange = 0, Default = 1, Silent = 2 }

    public static class Installer
    {
        static InstallUIOptions s_UI = InstallUIOptions.Default;

        public static InstallUIOptions SetInternalUI(InstallUIOptions uiOptions)
        {
            InstallUIOptions old = s_UI;
            s_UI = uiOptions;
            return old;
        }

        public static void ApplyMultiplePatches(IList<string> patchPackages, string productCode, string commandLine)
        {
            throw new PlatformNotSupportedException("Windows Installer is not available: no patch applied");
        }
    }
}
