/*
 * SettingsView is a templated SettingsControlBase that shows the active page inside a fading
 * TransitionPresenter and offers Finish, Cancel and Apply through three routed commands.
 * Class-level command bindings map each command to Finish, Cancel or Apply and enable it from the
 * matching Allow flag. On Loaded the view sets its Content to the transition presenter.
 * OnApplyTemplate finds the template parts and localizes the buttons. The content presenter's
 * minimum size follows the largest MinSize among the added pages. When the active page changes,
 * its instance is created and shown before ChangedPage handlers run.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Globalization;

using System.Windows.Media.Animation;
using System.Windows.Threading;

using WELTETIX.Translation;

namespace WELTETIX.WPFCore
{
	/// <summary>
	/// Displays settings pages
	/// </summary>
	[TemplatePart(Name="PART_ButtonCancel", Type=typeof(ButtonBase))]
	[TemplatePart(Name="PART_ButtonOK", Type=typeof(ButtonBase))]
	[TemplatePart(Name="PART_ButtonApply", Type=typeof(ButtonBase))]
	[TemplatePart(Name="PART_ContentPresenter", Type=typeof(ContentPresenter))]
	public class SettingsView : SettingsControlBase, ISettingsControl
	{
		/// <summary>
		/// These commands are handled by the class-level bindings in the static constructor, and
		/// each handler casts sender to SettingsView.
		/// </summary>
		public static readonly RoutedCommand ApplyCommand = new RoutedCommand();
		public static readonly RoutedCommand FinishCommand = new RoutedCommand();
		public static readonly RoutedCommand CancelCommand = new RoutedCommand();
		/// <summary>
		/// HasApply has no callback here, while AllowApply gates both Apply() and the
		/// ApplyCommand's CanExecute.
		/// </summary>
		public static readonly DependencyProperty HasApplyProperty = DependencyProperty.Register("HasApply", typeof(bool), typeof(SettingsView), new UIPropertyMetadata(false));
		public static readonly DependencyProperty AllowApplyProperty = DependencyProperty.Register("AllowApply", typeof(bool), typeof(SettingsView), new UIPropertyMetadata(true));

		static SettingsView()
		{
			// Points the default style key at this type, so the theme's style supplies the
			// template that is searched for the PART_ elements.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SettingsView), new FrameworkPropertyMetadata(typeof(SettingsView)));
			CommandManager.RegisterClassCommandBinding(
				typeof(SettingsView),
				new CommandBinding(ApplyCommand, OnExecuteApply, OnCanExecuteApply));

			CommandManager.RegisterClassCommandBinding(
				typeof(SettingsView),
				new CommandBinding(FinishCommand, OnExecuteFinish, OnCanExecuteFinish));

			CommandManager.RegisterClassCommandBinding(
				typeof(SettingsView),
				new CommandBinding(CancelCommand, OnExecuteCancel, OnCanExecuteCancel));
		}

		private ContentPresenter m_ContentPresenter;
		private TransitionPresenter m_TransitionPresenter;
		/// <summary>
		/// Running maximum of the MinSize of added pages; it starts at zero and only grows, since
		/// only the Add case updates it.
		/// </summary>
		private Size m_MinPageSize = new Size(0, 0);
		
		public SettingsView()
		{
			// The presenter exists from construction, so OnShowPage can set its Content even
			// before Loaded.
			m_TransitionPresenter = new TransitionPresenter();
			m_TransitionPresenter.Transition = new TransitionFade(TimeSpan.FromMilliseconds(100));
			
			this.Loaded += new RoutedEventHandler(OnLoaded);
		}

		private EventHandler m_ApplyEventHandler;
		
		public event EventHandler ExecuteApply
		{
			add { m_ApplyEventHandler += value; }
			remove { m_ApplyEventHandler -= value; }
		}

		public bool HasApply
		{
			get { return (bool) GetValue(HasApplyProperty); }
			set { SetValue(HasApplyProperty, value); }
		}

		public bool AllowApply
		{
			get { return (bool) GetValue(AllowApplyProperty); }
			set { SetValue(AllowApplyProperty, value); }
		}
		
		public void Apply()
		{
			if (!AllowApply)
				throw new System.InvalidOperationException("Terminate isn't allowed in the current state");
		
			OnApply();
		}
		
		/// <summary>
		/// Content is assigned only here, so any Content set earlier is replaced by the transition
		/// presenter.
		/// </summary>
		protected virtual void OnLoaded(object sender, EventArgs e)
		{
			Content = this.m_TransitionPresenter;
			UpdateMinSize();
		}

		ButtonBase m_ButtonOK;
		ButtonBase m_ButtonCancel;
		ButtonBase m_ButtonApply;
		
		/// <summary>
		/// Each part is fetched with as, so a missing part leaves its field null and later
		/// localization and sizing skip it. Localization runs again here because the constructor's
		/// call ran before any buttons were found.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate ();
			
			m_ContentPresenter = GetTemplateChild("PART_ContentPresenter") as ContentPresenter;
			m_ButtonOK = GetTemplateChild("PART_ButtonOK") as ButtonBase;
			m_ButtonCancel = GetTemplateChild("PART_ButtonCancel") as ButtonBase;
			m_ButtonApply = GetTemplateChild("PART_ButtonApply") as ButtonBase;

			OnLocalize(Translator.Global.CurrentCulture);
			UpdateMinSize();
		}

		/// <summary>
		/// The page is shown first, so ChangedPage handlers see the new instance already in place.
		/// </summary>
		protected override void OnChangedPage(SettingsNavigationChangeEventArgs e)
		{
			OnShowPage(e);
			base.OnChangedPage(e);
		}

		/// <summary>
		/// CreateInstance is called with this view on every change. A null destination, for example
		/// after the active page is removed, empties the presenter.
		/// </summary>
		protected virtual void OnShowPage(SettingsNavigationChangeEventArgs e)
		{
			var page = e.DestinationPage;
			if (page != null)
			{
				page.CreateInstance(this);

				m_TransitionPresenter.Content = page.Instance;
			}
			else 
				m_TransitionPresenter.Content = null;
		}

		/// <summary>
		/// Example: adding pages with MinSize 300x200 and 250x400 gives 300x400, which is then
		/// pushed to the content presenter.
		/// </summary>
		protected override void OnPageCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			base.OnPageCollectionChanged(sender, e);
			
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (SettingsPageItem page in e.NewItems)
				{
					m_MinPageSize.Width = Math.Max(m_MinPageSize.Width, page.MinSize.Width);
					m_MinPageSize.Height = Math.Max(m_MinPageSize.Height, page.MinSize.Height);
				}
				
				UpdateMinSize();
			}
		}
			
		protected virtual void OnApply()
		{
			if (m_ApplyEventHandler != null)
				m_ApplyEventHandler(this, EventArgs.Empty);
		}
		
		protected override void OnLocalize(CultureInfo cultureInfo)
		{
			base.OnLocalize(cultureInfo);
			
			if (m_ButtonOK != null) m_ButtonOK.Content = Translator.Global.Localize("OK");
			if (m_ButtonCancel != null) m_ButtonCancel.Content = Translator.Global.Localize("Cancel");
			if (m_ButtonApply != null) m_ButtonApply.Content = Translator.Global.Localize("Apply");
		}
		
		/// <summary>
		/// Does nothing until OnApplyTemplate has found PART_ContentPresenter; it is called from
		/// Loaded, OnApplyTemplate and page adds.
		/// </summary>
		private void UpdateMinSize()
		{
			if (m_ContentPresenter != null)
			{
				m_ContentPresenter.MinWidth = m_MinPageSize.Width;
				m_ContentPresenter.MinHeight = m_MinPageSize.Height;
			}
		}
		
		/// <summary>
		/// Marking the query handled stops it from routing further.
		/// </summary>
		private static void OnCanExecuteApply(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = ((SettingsView) sender).AllowApply;
			e.Handled = true;
		}

		/// <summary>
		/// Apply still throws if AllowApply is false, though CanExecute normally keeps the command
		/// disabled in that state.
		/// </summary>
		private static void OnExecuteApply(object sender, ExecutedRoutedEventArgs e)
		{
			((SettingsView) sender).Apply();
			e.Handled = true;
		}

		private static void OnCanExecuteFinish(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = ((SettingsView) sender).AllowFinish;
			e.Handled = true;
		}

		private static void OnExecuteFinish(object sender, ExecutedRoutedEventArgs e)
		{
			((SettingsView) sender).Finish();
			e.Handled = true;
		}
		
		private static void OnCanExecuteCancel(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = ((SettingsView) sender).AllowCancel;
			e.Handled = true;
		}

		private static void OnExecuteCancel(object sender, ExecutedRoutedEventArgs e)
		{
			((SettingsView) sender).Cancel();
			e.Handled = true;
		}
	}
}
