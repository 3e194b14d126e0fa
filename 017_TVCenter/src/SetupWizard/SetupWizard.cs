/*
 * Runs the setup wizard as a modal window and keeps a user setting that says whether the first run
 * is done; the getter and the setter share one key through the ISettings service.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using WELTETIX.WPFCore;
using WELTETIX.Misc.Util;

namespace TvApp.SetupWizard
{
    public static class SetupWizard
    {
        public static bool Run()
        {
            var window = new SetupWizardWindow();
            // ShowDialog blocks until the window closes, so the result read below is final.
            window.ShowDialog();

            // check result
            if (window.WizardResult.HasValue && window.WizardResult.Value == true)
            {
                // Only an explicit true counts as success; false and no result both give false.
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool InitialRunDone
        {
            get 
            {
                ISettings settings = PublicInterface.Get<ISettings>();
                if (settings != null)
                {
                    return settings.Get(s_InitialRunDone, false);
                }
                // Without a settings service, the first run always counts as not done.
                return false;                
            }
        }

        public static void SetInitialRunDone()
        {
            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings != null)
            {
                settings.Set(s_InitialRunDone, true, SettingsType.User);
            }
        }

        private static string s_InitialRunDone = "SetupWizard.InitialRunDone";
    }
}
