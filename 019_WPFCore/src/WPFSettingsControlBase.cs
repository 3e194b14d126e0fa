/*
 * SettingsControlBase is a content control that holds a collection of settings pages and tracks
 * the current one through the ActivePage dependency property. Setting ActivePage first runs a
 * coercion step. That step asks CanNavigate and then raises WillChangePage, and a handler there
 * can reject the move so the old page stays. Once the value has actually changed,
 * ActivePageChanged raises ChangedPage. Finish and Cancel check their Allow flags, record Result
 * and raise ExecuteFinish or ExecuteCancel. Removing the active page or resetting the collection
 * sets ActivePage to null, and page display names are localized again whenever the global
 * translator's culture changes.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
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
	public class SettingsControlBase : ContentControl, ISettingsNavigation
	{
		/// <summary>
		/// Attached nullable bool, so any element can carry a true, false or unset result; it is
		/// separate from the Result property below.
		/// </summary>
		public static readonly DependencyProperty SettingsResultProperty = DependencyProperty.RegisterAttached("SettingsResult", typeof(bool?), typeof(SettingsControlBase), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// All three flags share OnAllowChanged, so commands whose CanExecute reads them are
		/// re-queried whenever one of the flags flips.
		/// </summary>
		public static readonly DependencyProperty AllowNavigateProperty = DependencyProperty.Register("AllowNavigate", typeof(bool), typeof(SettingsControlBase), new FrameworkPropertyMetadata(true, OnAllowChanged));
		public static readonly DependencyProperty AllowCancelProperty = DependencyProperty.Register("AllowCancel", typeof(bool), typeof(SettingsControlBase), new FrameworkPropertyMetadata(true, OnAllowChanged));
		public static readonly DependencyProperty AllowFinishProperty = DependencyProperty.Register("AllowFinish", typeof(bool), typeof(SettingsControlBase), new FrameworkPropertyMetadata(true, OnAllowChanged));
		
		/// <summary>
		/// The coerce callback runs before the changed callback, so a move can be vetoed before
		/// ChangedPage is raised.
		/// </summary>
		public static readonly DependencyProperty ActivePageProperty = DependencyProperty.Register("ActivePage", typeof(SettingsPageItem), typeof(SettingsControlBase), new UIPropertyMetadata(null, ActivePageChanged, CoerceActivePage));
		
		public static void SetSettingsResult(DependencyObject dependencyObject, Boolean? result)
		{
			dependencyObject.SetValue(SettingsResultProperty, result);
		}

		public static Boolean? GetSettingsResult(DependencyObject dependencyObject)
		{
			return (bool?) dependencyObject.GetValue(SettingsResultProperty);
		}
		
		public bool AllowNavigate
		{
			get { return (bool) GetValue(AllowNavigateProperty); }
			set { SetValue(AllowNavigateProperty, value); }
		}
		
		public bool AllowCancel
		{
			get { return (bool) GetValue(AllowCancelProperty); }
			set { SetValue(AllowCancelProperty, value); }
		}

		public bool AllowFinish
		{
			get { return (bool) GetValue(AllowFinishProperty); }
			set { SetValue(AllowFinishProperty, value); }
		}

		/// <summary>
		/// Handlers are kept in private delegate fields behind custom add and remove accessors, and
		/// they are raised only through the protected On methods.
		/// </summary>
		private SettingsNavigationEventHandler m_NavigationChangingEventHandler;
		
		public event SettingsNavigationEventHandler WillChangePage
		{
			add { m_NavigationChangingEventHandler += value; }
			remove { m_NavigationChangingEventHandler -= value; }
		}
		
		private SettingsNavigationEventHandler m_NavigationChangedEventHandler;
		
		public event SettingsNavigationEventHandler ChangedPage
		{
			add { m_NavigationChangedEventHandler += value; }
			remove { m_NavigationChangedEventHandler -= value; }
		}
		
		/// <summary>
		/// Throws InvalidOperationException when AllowCancel is false; otherwise it defers to the
		/// overridable OnCancel.
		/// </summary>
		public void Cancel()
		{
			if (!AllowCancel)
				throw new System.InvalidOperationException("Terminate isn't allowed in the current state");

			OnCancel();
		}
		
		public void Finish()
		{
			if (!AllowFinish)
				throw new System.InvalidOperationException("Terminate isn't allowed in the current state");

			OnFinish();
		}

		private EventHandler m_ModalFinishEventHandler;
		private EventHandler m_ModalCancelEventHandler;
		
		public event EventHandler ExecuteFinish
		{
			add { m_ModalFinishEventHandler += value; }
			remove { m_ModalFinishEventHandler -= value; }
		}

		public event EventHandler ExecuteCancel
		{
			add { m_ModalCancelEventHandler += value; }
			remove { m_ModalCancelEventHandler -= value; }
		}

		private SettingsPageItemCollection m_Pages;
		
		/// <summary>
		/// The collection is created and hooked before localizing, because OnLocalize enumerates
		/// it; at this point the collection is still empty, so the base loop does nothing.
		/// </summary>
		public SettingsControlBase()
		{
			m_Pages = new SettingsPageItemCollection();
			m_Pages.CollectionChanged += new NotifyCollectionChangedEventHandler(OnPageCollectionChanged);

			Translator.Global.CultureChanged += new CultureChangedEventHandler(OnLocalize);
			OnLocalize(Translator.Global.CurrentCulture);
		}
		
		public SettingsPageItemCollection PageCollection
		{
			get { return m_Pages; }
		}

		public SettingsPageItem ActivePage
		{
			get { return (SettingsPageItem)GetValue(ActivePageProperty); }
			set { SetValue(ActivePageProperty, value); }
		}

		/// <summary>
		/// Write-only lookup by page Type: two or more matches throw, no match leaves ActivePage
		/// unchanged, and a single match is assigned, which still passes through coercion.
		/// </summary>
		public Type ActivePageType
		{
			set
			{
				SettingsPageItem found = null;
				int count = 0;
				
				foreach (SettingsPageItem page in this.PageCollection)
				{
					if (page.Type == value)
					{
						if (found == null)
							found = page;
						++count;
					}
				}

				if (count > 1)
					throw new InvalidOperationException("Can't set ActivePageType, because it is contained more than once.");

				if (found != null)
					ActivePage = found;
			}
		}
		
		/// <summary>
		/// Plain field rather than a dependency property; it is null until OnFinish sets it to true
		/// or OnCancel sets it to false.
		/// </summary>
		public bool? Result { 
			get { return m_Result; }
			set { m_Result = value; }
		}

		bool? m_Result = null;
		
		/// <summary>
		/// Returning sourcePage keeps the old value, so WPF sees no change and ActivePageChanged
		/// does not fire. Either CanNavigate or a WillChangePage handler that leaves
		/// IsNavigationAccepted false can veto the move.
		/// </summary>
		private static object CoerceActivePage(DependencyObject d, object baseValue)
		{
			var page = (SettingsControlBase) d;
			var sourcePage = page.ActivePage;
			var destPage = (SettingsPageItem) baseValue;
			
			NavigationDirection direction = page.GetNavigationDirection(sourcePage, destPage);
			if (!page.CanNavigate(direction))
				return sourcePage; // page navigation not allowed

			var e = new SettingsNavigationChangeEventArgs(sourcePage, destPage, direction);
			page.OnWillChangePage(e);

			if (!e.IsNavigationAccepted)
				return sourcePage; // stay at current page

			return baseValue; // navigate
		}

		/// <summary>
		/// The direction is recomputed from the old and new values, because the event args built
		/// during coercion are not kept.
		/// </summary>
		private static void ActivePageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var page = (SettingsControlBase) d;
			var sourcePage = (SettingsPageItem) e.OldValue;
			var destPage = (SettingsPageItem) e.NewValue;

			NavigationDirection direction = page.GetNavigationDirection(sourcePage, destPage);
			page.OnChangedPage(new SettingsNavigationChangeEventArgs(sourcePage, destPage, direction));
		}
		
		/// <summary>
		/// InvalidateRequerySuggested makes WPF re-evaluate CanExecute for all commands, including
		/// SettingsView's Finish and Cancel bindings.
		/// </summary>
		public static void OnAllowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CommandManager.InvalidateRequerySuggested();
		}
		
		/// <summary>
		/// Add, Replace and Move leave ActivePage alone. Setting ActivePage to null still goes
		/// through CoerceActivePage, so a veto there keeps the removed page active.
		/// </summary>
		protected virtual void OnPageCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch(e.Action)
			{
				case NotifyCollectionChangedAction.Remove:
					SettingsPageItem CurPage = this.ActivePage;

					foreach (SettingsPageItem removedItem in e.OldItems)
					{
						if (removedItem == CurPage)
						{
							ActivePage = null;
							break;
						}
					}
					break;
				
				case NotifyCollectionChangedAction.Reset:
					ActivePage = null;
					break;
			}
		}
		
		/// <summary>
		/// Result is set before the handlers run, so they can read it.
		/// </summary>
		protected virtual void OnFinish()
		{
			this.Result = true;
			if (m_ModalFinishEventHandler != null)
				m_ModalFinishEventHandler(this, EventArgs.Empty);
		}

		protected virtual void OnCancel()
		{
			this.Result = false;
			if (m_ModalCancelEventHandler != null)
				m_ModalCancelEventHandler(this, EventArgs.Empty);
		}
		
		protected virtual void OnWillChangePage(SettingsNavigationChangeEventArgs e)
		{
			if (m_NavigationChangingEventHandler != null)
				m_NavigationChangingEventHandler(this, e);
		}
		
		protected virtual void OnChangedPage(SettingsNavigationChangeEventArgs e)
		{
			if (m_NavigationChangedEventHandler != null)
				m_NavigationChangedEventHandler(this, e);
		}

		/// <summary>
		/// The base ignores the direction; an override can allow moves only in some directions.
		/// </summary>
		public virtual bool CanNavigate(NavigationDirection direction)
		{
			return AllowNavigate;
		}

		/// <summary>
		/// The base always reports Unknown; derived classes that know the page order can supply a
		/// real direction.
		/// </summary>
		protected virtual NavigationDirection GetNavigationDirection(SettingsPageItem source, SettingsPageItem destination)
		{
			return NavigationDirection.Unknown;			
		}
		
		/// <summary>
		/// Each page's DisplayName is looked up by its Name through the global translator.
		/// </summary>
		protected virtual void OnLocalize(CultureInfo cultureInfo)
		{
			foreach (SettingsPageItem page in m_Pages)
			{
				page.DisplayName = WELTETIX.Translation.Translator.Global.Localize(page.Name);
			}
		}
	}
}
