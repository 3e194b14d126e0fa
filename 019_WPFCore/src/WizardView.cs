/*
 * Presents a wizard: a page collection shown one page at a time in a templated ContentPresenter,
 * with Back, Next/Finish, Finish and Cancel buttons driven by class-level routed commands. The
 * Back and Forward handlers call CanNavigate and Navigate, which first offer the step to an
 * optional nested child wizard and otherwise walk PageCollection by index, creating each page's
 * instance and assigning ActivePage. The overridden page-change hooks let IWizardPage pages refuse
 * leaving or entering (OnWillChangePage). On a completed change they show the page, notify both
 * pages and recompute IsWizardEnd (OnChangedPage). Button captions come from the global Translator
 * and are refreshed on culture change and after the template is applied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using WELTETIX.Translation;
namespace WELTETIX.WPFCore
{
	/// <summary>
	/// Every template part is optional: OnApplyTemplate fetches each one with an as-cast, so a
	/// missing or mistyped part leaves its field null and the code that uses it skips it.
	/// </summary>
	[TemplatePart(Name="PART_ButtonBack", Type=typeof(ButtonBase))]	
	[TemplatePart(Name="PART_ButtonForward", Type=typeof(ButtonBase))]	
	[TemplatePart(Name="PART_ButtonFinish", Type=typeof(ButtonBase))]	
	[TemplatePart(Name="PART_ContentPresenter", Type=typeof(ContentPresenter))]	
	[TemplatePart(Name="PART_ButtonCancel", Type=typeof(ButtonBase))]	
	public class WizardView
		: SettingsControlBase, IWizardControl, ISettingsNavigation
	{
		#region Fields & Constructors

		private ContentPresenter m_ContentPresenter;
		
		private ButtonBase m_ButtonBack;
		private ButtonBase m_ButtonForward;
		private ButtonBase m_ButtonFinish;
		private ButtonBase m_ButtonCancel;
		
		/// <summary>
		/// Nested wizard that gets the first chance at each Back or Forward step; when it handles
		/// the step, this wizard's own page stays put.
		/// </summary>
		private IWizardControl m_ChildWizard;
		
		public static readonly RoutedCommand BackCommand = new RoutedCommand();
		
		public static readonly RoutedCommand ForwardCommand = new RoutedCommand();
		
		public static readonly RoutedCommand FinishCommand = new RoutedCommand();
		
		public static readonly RoutedCommand CancelCommand = new RoutedCommand();

		static WizardView()
		{
			//This OverrideMetadata call tells the system that this element wants to provide
			//a style that is different than its base class.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardView), new FrameworkPropertyMetadata(typeof(WizardView)));
			
			// Class bindings apply to every WizardView, so template buttons only need to name
			// these commands. Each handler sets Handled so the command does not route on to outer
			// elements.
			CommandManager.RegisterClassCommandBinding(typeof(WizardView), new CommandBinding(BackCommand, OnExecuteBack, OnCanExecuteBack));
			CommandManager.RegisterClassCommandBinding(typeof(WizardView), new CommandBinding(ForwardCommand, OnExecuteForward, OnCanExecuteForward));
			CommandManager.RegisterClassCommandBinding(typeof(WizardView), new CommandBinding(FinishCommand, OnExecuteFinish, OnCanExecuteFinish));
			CommandManager.RegisterClassCommandBinding(typeof(WizardView), new CommandBinding(CancelCommand, OnExecuteCancel, OnCanExecuteCancel));
		}
		
		public static readonly DependencyProperty NavigationControlsVisibleProperty =
			DependencyProperty.Register("NavigationControlsVisible", typeof(bool), typeof(WizardView),
			                            new UIPropertyMetadata(true));
		
		public static readonly DependencyProperty HasFinishProperty =
			DependencyProperty.Register("HasFinish", typeof(bool), typeof(WizardView),
			                            new UIPropertyMetadata(false));
		
		/// <summary>
		/// Callers can only read it: only OnChangedPage sets it through the key, and each change
		/// reruns UpdateForwardButton so the forward caption follows.
		/// </summary>
		private static readonly DependencyPropertyKey IsWizardEndPropertyKey =
			DependencyProperty.RegisterReadOnly("IsWizardEnd", typeof(bool), typeof(WizardView),
			                                    new FrameworkPropertyMetadata(false, OnIsWizardEndChanged));
		public static readonly DependencyProperty IsWizardEndProperty =
			IsWizardEndPropertyKey.DependencyProperty;
		
		public static readonly DependencyProperty AllowNavigateBackProperty =
			DependencyProperty.Register("AllowNavigateBack", typeof(bool), typeof(WizardView),
			                            new FrameworkPropertyMetadata(true, OnAllowChanged));
		
		public static readonly DependencyProperty AllowNavigateForwardProperty =
			DependencyProperty.Register("AllowNavigateForward", typeof(bool), typeof(WizardView),
			                            new FrameworkPropertyMetadata(true, OnAllowChanged));
		
		#endregion
		
		#region Construction & Destruction
		
		public WizardView()
		{
			this.Loaded +=new RoutedEventHandler(OnLoaded);
			Translator.Global.CultureChanged +=new CultureChangedEventHandler(OnLocalize);
			// The template buttons are still null here, so this first call applies only the base
			// localization; OnApplyTemplate repeats it once the buttons exist.
			OnLocalize(Translator.Global.CurrentCulture);
		}
		#endregion
		
		#region Public impl
		public bool NavigationControlsVisible {
			get {
				return (bool)GetValue(NavigationControlsVisibleProperty);
			}
			set {
				SetValue(NavigationControlsVisibleProperty, value);
			}
		}
		
		public bool HasFinish {
			get {
				return (bool)GetValue(HasFinishProperty);
			}
			set {
				SetValue(HasFinishProperty, value);
			}
		}
		
		public bool IsWizardEnd {
			get {
				return (bool)GetValue(IsWizardEndProperty);
			}
			private set {
				SetValue(IsWizardEndPropertyKey, value);
			}
		}
		
		public IWizardControl ChildWizard {
			get {
				return m_ChildWizard;
			}
			set {
				m_ChildWizard = value;
			}
		}
		
		public bool AllowNavigateBack {
			get {
				return (bool)GetValue(AllowNavigateBackProperty);
			}
			set {
				SetValue(AllowNavigateBackProperty, value);
			}
		}
		
		public bool AllowNavigateForward {
			get {
				return (bool)GetValue(AllowNavigateForwardProperty);
			}
			set {
				SetValue(AllowNavigateForwardProperty, value);
			}
		}
		
		/// <summary>
		/// Created once per wizard and never replaced; the getter hands out this same mutable
		/// dictionary.
		/// </summary>
		private IDictionary<string, object> m_PageStorage = new Dictionary<string, object>();
		public IDictionary<string, object> PageStorage {
			get {
				return m_PageStorage;
			}
		}
		
		#region Navigation
		public bool NavigateBack()
		{
			return Navigate(NavigationDirection.Back);
		}
		
		public bool NavigateForward()
		{
			return Navigate(NavigationDirection.Forward);
		}
		
		public override bool CanNavigate(NavigationDirection direction)
		{
			// Disabled navigation, globally or for this direction, blocks the step even when a
			// child wizard could take it.
			if (!AllowNavigate ||
			    (direction == NavigationDirection.Back && !AllowNavigateBack) ||
			    (direction == NavigationDirection.Forward && !AllowNavigateForward))
				return false;

			// A child that can step answers true; if it cannot, this wizard's own page range
			// decides.
			if (m_ChildWizard != null)
				if (m_ChildWizard.CanNavigate(direction))
					return true;

			SettingsPageItem activePage = ActivePage;
			// With no active page only Forward is possible, which enters the first page.
			if (activePage == null)
				return (direction == NavigationDirection.Forward);

			int index = PageCollection.IndexOf(activePage);
			int count = PageCollection.Count;

			// Example: with 3 pages and index 2 active, Forward gives 3 < 3, false, and Back gives
			// 1 >= 0, true.
			return ((direction == NavigationDirection.Forward && index + 1 < count) ||
			        (direction == NavigationDirection.Back && index - 1 >= 0));
		}
		
		public bool Navigate(NavigationDirection direction)
		{
			// Only AllowNavigate is checked here. The per-direction flags are applied in
			// CanNavigate, which the routed commands consult before calling this method.
			if (!AllowNavigate)
				return false;
			
			if (m_ChildWizard != null)
				if (m_ChildWizard.Navigate(direction))
					return true;
			
			SettingsPageItem activePage = ActivePage;
			// The index is -1 when no page is active, so a Forward step lands on index 0 and a
			// Back step goes to -2, skipping the loop and returning false.
			int index = -1;
			if (activePage != null)
				index = PageCollection.IndexOf(activePage);
			
			if (direction == NavigationDirection.Forward)
				index ++;
			else
				index --;
			
			while (index >= 0 && index < PageCollection.Count)
			{
				SettingsPageItem item = PageCollection[index];
				// The instance is created before ActivePage is assigned, so the page-change hooks
				// that read Instance find it.
				item.CreateInstance (this);
				ActivePage = item;
				
				// A page that is not an IWizardPage counts as reached. A wizard page counts only
				// if ActivePage really became this item; otherwise the loop moves on in the same
				// direction. For example, going Forward from page 0 when page 1 refuses tries page
				// 2.
				if (!(item.Instance is IWizardPage) || ActivePage == item)
					return true;
				
				if (direction == NavigationDirection.Forward)
					index ++;
				else
					index --;
			}
			// The loop ran past either end of PageCollection without reaching a page.
			return false;
		}
		#endregion
		
		#endregion
		
		#region Protected impl
		
		/// <summary>
		/// Running maximum of the MinSize of every page added. Only Add actions update it, so
		/// removals and resets never shrink it.
		/// </summary>
		private Size m_MinPageSize = new Size(0, 0);
		
		private void UpdateMinSize()
		{
			// The presenter is null until the template is applied, so this also runs from
			// OnApplyTemplate and OnLoaded to apply the size once it exists.
			if (m_ContentPresenter != null)
			{
				m_ContentPresenter.MinWidth = m_MinPageSize.Width;
				m_ContentPresenter.MinHeight = m_MinPageSize.Height;
			}
		}
		
		protected virtual void OnLoaded(object sender, EventArgs e)
		{
			UpdateMinSize();
		}
		
		public override void OnApplyTemplate()
		{
		 	//This is necessary so that we get the initial databound values
		 	base.OnApplyTemplate();
			
			m_ContentPresenter = GetTemplateChild("PART_ContentPresenter") as ContentPresenter;
			
			m_ButtonBack = GetTemplateChild("PART_ButtonBack") as ButtonBase;
			m_ButtonForward = GetTemplateChild("PART_ButtonForward") as ButtonBase;
			m_ButtonFinish = GetTemplateChild("PART_ButtonFinish") as ButtonBase;
			m_ButtonCancel = GetTemplateChild("PART_ButtonCancel") as ButtonBase;
			
			// Captions are set here because the buttons only exist after the template is applied.
			OnLocalize(Translator.Global.CurrentCulture);
			
			UpdateMinSize();
		}
		
		protected override void OnPageCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			base.OnPageCollectionChanged(sender, e);
			
			// Example: adding pages with MinSize 300x200 and 250x400 leaves the minimum at
			// 300x400.
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (SettingsPageItem item in e.NewItems)
				{
					m_MinPageSize.Width = Math.Max(m_MinPageSize.Width, item.MinSize.Width);
					m_MinPageSize.Height = Math.Max(m_MinPageSize.Height, item.MinSize.Height);
				}
				UpdateMinSize();
			}
		}
		
		protected override void OnLocalize(System.Globalization.CultureInfo cultureInfo)
		{
			base.OnLocalize(cultureInfo);
			
			if (m_ButtonBack != null)
				m_ButtonBack.Content = Translator.Global.Localize("Back");
			
			if (m_ButtonFinish != null)
				m_ButtonFinish.Content = Translator.Global.Localize("Finish");
			
			if (m_ButtonCancel != null)
				m_ButtonCancel.Content = Translator.Global.Localize("Cancel");
			
			// The forward caption depends on HasFinish and IsWizardEnd, so UpdateForwardButton
			// chooses it instead of a fixed text.
			UpdateForwardButton();
		}
		
		protected override void OnWillChangePage(SettingsNavigationChangeEventArgs e)
		{
			// SourcePage is null on the first entry, but DestinationPage is dereferenced without a
			// check, so this hook expects a non-null destination.
			IWizardPage sourceWizardPage = (e.SourcePage == null ? null : e.SourcePage.Instance as IWizardPage);
			IWizardPage destinationWizardPage = (e.DestinationPage.Instance as IWizardPage);
			
			NavigationDirection direction = GetNavigationDirection(e.SourcePage, e.DestinationPage);
			
			// The source page may refuse to be left. The destination is asked about entering only
			// if the source accepted, so a refused leave never reaches WillEnterPage.
			if (sourceWizardPage != null)
				e.IsNavigationAccepted = sourceWizardPage.WillLeavePage(e.DestinationPage, direction);
			
			if (e.IsNavigationAccepted && destinationWizardPage != null)
				e.IsNavigationAccepted = destinationWizardPage.WillEnterPage(e.SourcePage, direction);
			
			base.OnWillChangePage(e);
		}
		
		protected override void OnChangedPage(SettingsNavigationChangeEventArgs e)
		{
			// The page is shown before LeftPage and EnteredPage run, so the destination is already
			// the Content when it is told it was entered.
			OnShowPage(e);
			
			IWizardPage sourceWizardPage = (e.SourcePage == null ? null : e.SourcePage.Instance as IWizardPage);
			IWizardPage destinationWizardPage = (e.DestinationPage == null ? null : e.DestinationPage.Instance as IWizardPage);
			
			NavigationDirection direction = GetNavigationDirection(e.SourcePage, e.DestinationPage);
			if (sourceWizardPage != null)
				sourceWizardPage.LeftPage(e.DestinationPage, direction);
			if (destinationWizardPage != null)
				destinationWizardPage.EnteredPage(e.SourcePage, direction);
		
			SettingsPageItem destinyPage = e.DestinationPage;
			if (destinyPage != null)
			{
				// True only when the destination is the last page, e.g. index 3 of 4 pages; this
				// drives the forward caption through OnIsWizardEndChanged.
				IsWizardEnd = (PageCollection.IndexOf(destinyPage) == PageCollection.Count - 1);
			}
			else
			{
				IsWizardEnd = false;
			}
			
			base.OnChangedPage(e);
		}
		
		protected virtual void OnShowPage(SettingsNavigationChangeEventArgs e)
		{
			SettingsPageItem destinyPage = e.DestinationPage;
			if (destinyPage != null)
			{
				// Makes sure the page has an instance before that instance becomes the Content.
				destinyPage.CreateInstance(this);
				Content = destinyPage.Instance;
			}
			else
			{
				Content = null;
			}
		}
		
		private static void OnIsWizardEndChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((WizardView)d).UpdateForwardButton();
		}
		
		private void UpdateForwardButton()
		{
			if (m_ButtonForward != null)
			{
				// Without a separate Finish button (HasFinish false), the forward button reads
				// Finish on the last page.
				if (!HasFinish && IsWizardEnd)
				{
					m_ButtonForward.Content = Translator.Global.Localize("Finish");
				}
				else
				{
					m_ButtonForward.Content = Translator.Global.Localize("Next");
				}
			}
		}
		
		protected override NavigationDirection GetNavigationDirection(SettingsPageItem source, SettingsPageItem destination)
		{
			SettingsPageItemCollection items = this.PageCollection;
			int sourceIndex = source != null ? items.IndexOf(source) : -1;
			int destinationIndex = destination != null ? items.IndexOf(destination) : -1;
			// Unknown results when neither page is in the collection, and also when both sides
			// have the same index.
			if (sourceIndex == -1 && destinationIndex == -1)
				return NavigationDirection.Unknown;
			
			if (sourceIndex > -1 && destinationIndex > -1)
			{
				if (sourceIndex < destinationIndex)
					return NavigationDirection.Forward;
				else if (sourceIndex > destinationIndex)
					return NavigationDirection.Back;
				return NavigationDirection.Unknown;
			}
			
			// When only one side is found, for example on first entry with a null source and
			// destination index 0, the direction counts as Forward.
			return NavigationDirection.Forward;
		}
		
		private static void OnCanExecuteBack(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = ((WizardView)sender).CanNavigate(NavigationDirection.Back);
			e.Handled = true;
		}

		private static void OnExecuteBack(object sender, ExecutedRoutedEventArgs e)
		{
			((WizardView)sender).Navigate(NavigationDirection.Back);
			e.Handled = true;
		}
		
		private static void OnCanExecuteForward(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = ((WizardView)sender).CanNavigate(NavigationDirection.Forward);
			e.Handled = true;
		}

		private static void OnExecuteForward(object sender, ExecutedRoutedEventArgs e)
		{
			((WizardView)sender).Navigate(NavigationDirection.Forward);
			e.Handled = true;
		}
		
		private static void OnCanExecuteFinish(object sender, CanExecuteRoutedEventArgs e)
		{
			// Finish does not depend on page position here; its availability comes only from
			// AllowFinish.
			e.CanExecute = ((WizardView)sender).AllowFinish;
			e.Handled = true;
		}

		private static void OnExecuteFinish(object sender, ExecutedRoutedEventArgs e)
		{
			((WizardView)sender).Finish();
			e.Handled = true;
		}
		
		private static void OnCanExecuteCancel(object sender, CanExecuteRoutedEventArgs e)
		{
			// Cancel availability likewise comes only from AllowCancel.
			e.CanExecute = ((WizardView)sender).AllowCancel;
			e.Handled = true;
		}

		private static void OnExecuteCancel(object sender, ExecutedRoutedEventArgs e)
		{
			((WizardView)sender).Cancel();
			e.Handled = true;
		}
		#endregion
	}
}
