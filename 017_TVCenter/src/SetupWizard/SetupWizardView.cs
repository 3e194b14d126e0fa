/*
 * Wizard view that shows each page by fading it in through a transition presenter, which it
 * creates on the first page change and reuses after that.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WELTETIX.Misc.Util;
using WELTETIX.Translation;
using WELTETIX.WPFCore;
using System.Windows.Media.Animation;

namespace TvApp.SetupWizard
{
    public class SetupWizardView : WELTETIX.WPFCore.WizardView
    {
        private WELTETIX.WPFCore.TransitionPresenter m_TransitionPresenter;

        protected override void OnShowPage(SettingsNavigationChangeEventArgs e)
        {
            if (m_TransitionPresenter == null)
            {
                m_TransitionPresenter = new TransitionPresenter();
                // A 100 ms fade runs between the old page and the new one.
                m_TransitionPresenter.Transition = new WELTETIX.WPFCore.TransitionFade(TimeSpan.FromMilliseconds(100));
                Content = m_TransitionPresenter;
            }

            SettingsPageItem destinationPage = e.DestinationPage;
            if (destinationPage != null)
            {
                // The page object is created against this view before it is shown, while a null
                // destination clears the displayed page.
                destinationPage.CreateInstance(this);
                m_TransitionPresenter.Content = destinationPage.Instance;
            }
            else
            {
                m_TransitionPresenter.Content = null;
            }
        }
    }
}
