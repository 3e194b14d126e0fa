/*
 * Hosts the gallery list box and binds it to a GalleryModel built from the application's settings
 * bag. Loading hooks the owning window's Closed event, initializes the model, registers photo and
 * video thumbnail providers as resources and restores the saved sort from ISettings. Closing the
 * window or unloading terminates the model, and unloading also disposes the providers. The sort
 * property and direction are dependency properties whose callbacks save them and rebuild the
 * single sort description.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using WELTETIX.Misc.Util;
using WELTETIX.WPFCore;
using WELTETIX.WPFCoreMedia;
using Window = System.Windows.Window;
using ListBox = System.Windows.Controls.ListBox;

namespace TvApp.Gallery
{

#region Class GalleryView

/// ****************************************************************************
/// <summary>
/// <see cref="TvApp.Gallery.GalleryView"/>
/// </summary>
/// ****************************************************************************
public partial class GalleryView : UserControl
{
	#region Fields

	/// <summary>
	/// Settings keys under which the chosen sort property and direction are saved and read back in
	/// OnLoaded.
	/// </summary>
	private const string c_GallerySortPropertyName = "GallerySortPropertyName";
	private const string c_GallerySortAscending = "GallerySortAscending";

	private GalleryModel m_GalleryModel;

	/// <summary>
	/// Created in OnLoaded and disposed in OnUnloaded; while alive, each is exposed as a resource
	/// under its own key.
	/// </summary>
	private VideoImageSourceProvider m_VideoImageSourceProvider;
	private WICImageSourceProvider m_PhotoImageSourceProvider;

	/// <summary>
	/// Sortings we can offer in the gallery-view.
	/// </summary>
	private SortingInfoCollection m_SortingInfos = new SortingInfoCollection()
		{
			new SortingInfo("GallerySorting.ByRecordingDate", "RecordingDate", true),
			new SortingInfo("GallerySorting.ByTitle", "DisplayName", true),
			new SortingInfo("GallerySorting.ByFileSize", "FileSize", true)
		};

	private Window m_Window;

	#endregion //Fields

	#region Constructors

	public GalleryView()
	{
		this.InitializeComponent();
		var app = App.Current;
		// Without a running application object the model stays null, and every handler below
		// checks for that before using it.
		if (app != null)
		{
			m_GalleryModel = new GalleryModel(App.Current.SettingsBag);
		}

		DataContext = m_GalleryModel;

		this.Loaded += OnLoaded;
		this.Unloaded += OnUnloaded;
	}

	#endregion

	#region properties

	/// <summary>
	/// Gets or sets a value indicating whether sort is ascending.
	/// </summary>
	public bool IsSortAscending
	{
		get { return (bool)GetValue(IsSortAscendingProperty); }
		set { SetValue(IsSortAscendingProperty, value); }
	}

	/// <summary>
	/// Gets or sets the name of the sort.
	/// </summary>
	/// <value>The name of the sort.</value>
	public string SortPropertyName
	{
		get { return (string)GetValue(SortPropertyNameProperty); }
		set { SetValue(SortPropertyNameProperty, value); }
	}

	/// <summary>
	/// Gets the sorting infos.
	/// </summary>
	/// <value>The sorting infos.</value>
	public SortingInfoCollection SortingInfos
	{
		get { return m_SortingInfos; }
	}

	#endregion //properties

	#region event handlers

	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		m_Window = Window.GetWindow(this);
		if (m_Window != null)
		{
			m_Window.Closed += OnWindowClosed;
		}

		if (m_GalleryModel != null)
		{
			m_GalleryModel.Init();
		}
		// Providers are recreated only after OnUnloaded has disposed and cleared them, so each
		// resource key is added once per load cycle.
		if (m_PhotoImageSourceProvider == null)
		{
			m_PhotoImageSourceProvider = new WICImageSourceProvider();
			m_PhotoImageSourceProvider.ImageSize = new Size(200, 0);
			Resources.Add("PhotoImageSourceProvider", m_PhotoImageSourceProvider);
		}
		if (m_VideoImageSourceProvider == null)
		{
			m_VideoImageSourceProvider = new VideoImageSourceProvider();
			m_VideoImageSourceProvider.ImageSize = new Size(200, 0);
			m_VideoImageSourceProvider.IsCacheSideBySideEnabled = true;	
    		Resources.Add("VideoImageSourceProvider", m_VideoImageSourceProvider);
        }

		ISettings settings = PublicInterface.Get<ISettings>();
		if (settings != null)
        {
			// Falls back to RecordingDate, descending. Both setters fire change callbacks that
			// save and re-sort. On a first run, SortPropertyName goes from null to RecordingDate
			// and sorts ascending under the default true, then IsSortAscending changes to false
			// and re-sorts descending.
			SortPropertyName = settings.Get(c_GallerySortPropertyName, "RecordingDate");
            IsSortAscending = settings.Get(c_GallerySortAscending, false);
        }
    }

	private void OnWindowClosed(object sender, EventArgs e)
	{
	  	if(m_Window != null)
		{
			m_Window.Closed -= OnWindowClosed;
			m_Window = null;
		}
		if (m_GalleryModel != null)
		{
			m_GalleryModel.Terminate();
		}
	}

	/// <summary>
	/// Undoes OnLoaded: each provider is removed from the resources before it is disposed, and the
	/// fields are nulled so the next load builds fresh ones.
	/// </summary>
	private void OnUnloaded(object sender, RoutedEventArgs e)
	{
	  	if(m_Window != null)
		{
			m_Window.Closed -= OnWindowClosed;
			m_Window = null;
		}
		if (m_GalleryModel != null)
		{
			m_GalleryModel.Terminate();
		}
		if (m_PhotoImageSourceProvider != null)
		{
			Resources.Remove("PhotoImageSourceProvider");

			m_PhotoImageSourceProvider.Dispose();
			m_PhotoImageSourceProvider = null;
		}
		if (m_VideoImageSourceProvider != null)
		{
			Resources.Remove("VideoImageSourceProvider");

			m_VideoImageSourceProvider.Dispose();
			m_VideoImageSourceProvider = null;
		}
	}

	/// <summary>
	/// Marks the pressed item as selected during the tunneling preview phase, before the bubbling
	/// mouse-down handlers run.
	/// </summary>
	private void OnListBoxItemPreviewMouseDown(object sender, RoutedEventArgs e)
	{
		ListBoxItem item = e.Source as ListBoxItem;
		item.IsSelected = true;
	}

	private void OnListBoxKeyDown(object sender, KeyEventArgs e)
	{
		ListBox listBox = (ListBox)sender;
		if (e.Key == Key.Delete || e.Key == Key.Back)
		{
			if (listBox.SelectedItems.Count > 0)
			{
				// The selected items are copied into a separate collection, so Delete gets a
				// snapshot rather than the list box's live selection.
				GalleryItemCollection items = new GalleryItemCollection();
				foreach (GalleryItem item in listBox.SelectedItems)
				{
					items.Add(item);
				}
				GalleryItem.Delete(items);
			}
		}
		else if (e.Key == Key.Return)
		{
			// Return acts only on the single SelectedItem, and only when it is a GalleryItem that
			// reports it can play.
			GalleryItem item = listBox.SelectedItem as GalleryItem;
			if (item != null && item.CanPlay)
			{
				item.Play();
			}
		}
	}

	private static void OnSortPropertyNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    	ISettings settings = PublicInterface.Get<ISettings>();
        if (settings != null)
        {
			// A null name removes the saved key, so the next OnLoaded falls back to RecordingDate.
			if (e.NewValue != null)
			{
	        	settings.Set(c_GallerySortPropertyName, (string) e.NewValue);
			}            
            else
            {
            	settings.Remove(c_GallerySortPropertyName);
            }
		}
		((GalleryView) d).UpdateSorting();
	}

    private static void OnIsSortAscendingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ISettings settings = PublicInterface.Get<ISettings>();
        if (settings != null)
        {
            settings.Set(c_GallerySortAscending, (bool)e.NewValue);
        }
    	((GalleryView) d).UpdateSorting();
    }

	/// <summary>
	/// Replaces the list box's sort descriptions with at most one entry; a null or empty property
	/// name leaves the items unsorted.
	/// </summary>
	private void UpdateSorting()
	{
		SortDescriptionCollection sortDescriptions = m_ListBoxGalleryItems.Items.SortDescriptions;
		sortDescriptions.Clear();

		if (!string.IsNullOrEmpty(SortPropertyName))
		{
			sortDescriptions.Add(new SortDescription(SortPropertyName, IsSortAscending ? ListSortDirection.Ascending : ListSortDirection.Descending));
		}
	}
	#endregion

    public static readonly DependencyProperty IsSortAscendingProperty = DependencyProperty.Register(
        "IsSortAscending", typeof (bool), typeof (GalleryView),
        new UIPropertyMetadata(true, OnIsSortAscendingChanged));

	public static readonly DependencyProperty SortPropertyNameProperty = DependencyProperty.Register(
		"SortPropertyName", typeof (string), typeof (GalleryView),
		new UIPropertyMetadata(null, OnSortPropertyNameChanged));
}

#endregion
}
