using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WELTETIX.WPFCore
{
    public delegate void SettingsNavigationEventHandler(object sender, SettingsNavigationChangeEventArgs e);

    /// <summary>
    /// Carried by WillChangePage and ChangedPage; IsNavigationAccepted is the only writable member.
    /// </summary>
    public class SettingsNavigationChangeEventArgs : EventArgs
    {
        public SettingsNavigationChangeEventArgs(SettingsPageItem sourcePage, SettingsPageItem destinationPage, NavigationDirection direction)
        {
            SourcePage = sourcePage;
            DestinationPage = destinationPage;
            Direction = direction;
            // Navigation starts accepted. All WillChangePage handlers share this object, so the
            // last handler to set the flag decides.
            IsNavigationAccepted = true;
        }
        public SettingsPageItem SourcePage { get; private set; }
        public SettingsPageItem DestinationPage { get; private set; }
        public NavigationDirection Direction { get; private set; }
        /// <summary>A WillChangePage handler sets false to stay on the current page.</summary>
        public bool IsNavigationAccepted { get; set; }
    }

    /// <summary>
    /// Observable, so bound views see pages being added or removed. Both finders scan the whole
    /// list linearly.
    /// </summary>
    public class SettingsPageItemCollection : ObservableCollection<SettingsPageItem>
    {
        /// <returns>The index of the page whose instance is <paramref name="instance"/>, or -1.</returns>
        public int FindSettingsPageItemIndexForInstance(object instance)
        {
            for (int i = 0; i < Count; i++)
                if (this[i].Instance == instance) return i;
            return -1;
        }

        /// <returns>The index of the page named <paramref name="name"/> (its SettingsPageInfo name), or -1.</returns>
        public int FindSettingsPageItemIndexForName(string name)
        {
            for (int i = 0; i < Count; i++)
                if (this[i].Name == name) return i;
            return -1;
        }
    }

    /// <summary>What a settings or wizard page sees of the host that shows it (passed to the page constructor).</summary>
    public interface ISettingsNavigation
    {
        bool AllowNavigate { get; set; }
        bool AllowCancel { get; set; }
        bool AllowFinish { get; set; }
        bool? Result { get; set; }
        SettingsPageItemCollection PageCollection { get; }
        event SettingsNavigationEventHandler WillChangePage;
        event SettingsNavigationEventHandler ChangedPage;
        event EventHandler ExecuteFinish;
        event EventHandler ExecuteCancel;
        void Cancel();
        void Finish();
    }

    public interface ISettingsControl : ISettingsNavigation
    {
        bool HasApply { get; set; }
        bool AllowApply { get; set; }
        event EventHandler ExecuteApply;
        void Apply();
    }

    public interface IWizardControl : ISettingsNavigation
    {
        bool AllowNavigateBack { get; set; }
        bool AllowNavigateForward { get; set; }
        IDictionary<string, object> PageStorage { get; }
        bool CanNavigate(NavigationDirection direction);
        bool Navigate(NavigationDirection direction);
    }

    /// <summary>A wizard page is asked before it is entered or left (false keeps the current page) and told afterwards.</summary>
    public interface IWizardPage
    {
        bool WillEnterPage(SettingsPageItem from, NavigationDirection direction);
        void EnteredPage(SettingsPageItem from, NavigationDirection direction);
        bool WillLeavePage(SettingsPageItem to, NavigationDirection direction);
        void LeftPage(SettingsPageItem to, NavigationDirection direction);
    }
}
