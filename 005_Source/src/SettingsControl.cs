/*
 * Hosts a settings dialog: a tree on the left that mirrors the dotted Ids of the settings items,
 * and on the right a caption panel and a property panel that show the selected item's page.
 * LoadFile passes each matching file to SettingsReader.LoadFile together with the SettingsManager,
 * resizes the top-level form, rebuilds the tree and then applies the loaded application options as
 * properties of the control. Choosing a tree node writes its index to the manager's SelectedIndex,
 * whose Selected event runs OnSettingsSelected to hide the old page and attach and show the new
 * one. Theme changes and ThemeItemID changes both re-resolve a SettingsControlStyle, which
 * supplies the tree colours and the caption renderer.
 */
namespace WELTETIX.RALRONOR
{
	using System;
	using WELTETIX.BaseControls;
	using WELTETIX.BaseControls.Themes;
	using System.Drawing;
	using System.Windows.Forms;
	using System.IO;
	using System.Collections;
	using WELTETIX.Translation;

	/// <summary>
	/// Style looked up from the global theme by SettingsControl.ResetRenderer; the tree defaults to
	/// a white background with black text.
	/// </summary>
	[ThemeType(typeof(SettingsControlStyle))]
	public class SettingsControlStyle
	{
		#region constructor
		public SettingsControlStyle()
		{
		}
		#endregion

		#region public
		public string Name
		{
			set   { m_Name = value; }
			get { return m_Name; }
		}

		public Color TreeBackColor
		{
			set { m_TreeBackColor = value; }
			get { return m_TreeBackColor; }
		}

		public Color TreeForeColor
		{
			set { m_TreeForeColor = value; }
			get { return m_TreeForeColor; }
		}

		/// <summary>
		/// The renderer instance is created once and can't be replaced; callers change its
		/// properties instead, as InitializeDefaultStyle does with Font, and ResetRenderer hands it
		/// to the caption label.
		/// </summary>
		public LabelRenderer Caption
		{
			get { return m_Caption; }
		}
		#endregion

		#region private
		private LabelRenderer m_Caption	   = new LabelRenderer();
		private string m_Name;
		private Color m_TreeBackColor = Color.White;
		private Color m_TreeForeColor = Color.Black;
		#endregion
	}

	// Option to be used in Setting Manager.
	public class Option
	{
		#region Construction
		public Option()
		{
		}
		#endregion

		#region PUBLIC FUNCTIONS
		/// <summary>
		/// SetRalronorOptions treats Name as the name of a SettingsControl property and Value as
		/// the string passed to PropertyHelper.SetProperty; both start as empty strings.
		/// </summary>
		public string Name
		{
			get { return m_strName; }
			set { m_strName = value; }
		}

		public string Value
		{
			get { return m_strValue; }
			set { m_strValue = value; }
		}
		#endregion
		#region private
		private string m_strName = string.Empty;
		private string m_strValue = string.Empty;
		#endregion
	}

	/// <summary>
	/// Groups a name with two untyped lists; the setters replace the list instance, so a caller
	/// still holding the old list won't see later additions.
	/// </summary>
	public class Config
	{
		#region Construction
		public Config() {}
		#endregion

		#region PUBLIC FUNCTIONS
		public string Name
		{
			get   { return m_Name; }
			set { m_Name = value; }
		}

		public ArrayList Plugins
		{
			get   { return m_Plugins; }
			set { m_Plugins = value; }
		}

		public ArrayList Options
		{
			get { return m_Options; }
			set { m_Options = value; }
		}
		#endregion
		#region private
		private ArrayList m_Plugins  = new ArrayList();
		private ArrayList m_Options  = new ArrayList();

		private string m_Name = string.Empty;
		#endregion
	}
}
namespace WELTETIX.RALRONOR
{
	using System.Drawing;
	using System.Windows.Forms;
	using WELTETIX.BaseControls;

	#region SettingsDummyPage
	/// <summary>
	/// A settings item whose page shows only a translated label; the Id given here is split on dots
	/// by FillTreeView to place its tree node.
	/// </summary>
	public class SettingsDummyPage : SettingsBase
	{
		public SettingsDummyPage(string strId, string strTextId, string strLabelId)
		{
			Id = strId;
			m_strTextId = strTextId;
			m_strLabelId = strLabelId;
			// At this point m_ctrl is still null, so only the item's Text is translated; the label
			// gets its text in CreatePage.
			OnLocalize();
		}

		/// <summary>
		/// Creates the page control once and reuses it; it first shows the item's Text (translated
		/// from the text id) and only shows the translated label id after a later OnLocalize.
		/// </summary>
		protected override Control CreatePage()
		{
			if (m_ctrl == null)
			{
				m_ctrl = new DummyPageControl();
				m_ctrl.Text = Text;
			}
			return m_ctrl;
		}

		protected override void OnLocalize()
		{
			Text = WELTETIX.Translation.TString.Translate(m_strTextId);
			if (m_ctrl != null)
			{
				m_ctrl.Text = WELTETIX.Translation.TString.Translate(m_strLabelId);
			}
		}

		private string m_strTextId;
		private string m_strLabelId;
		private DummyPageControl m_ctrl;

		/// <summary>
		/// Transparent, non-selectable container holding a single label that spans its width.
		/// </summary>
		private class DummyPageControl : UserControl
		{
			public DummyPageControl()
			{
				SetStyle(ControlStyles.SupportsTransparentBackColor, true);
				SetStyle(ControlStyles.Selectable, false);
				BackColor = Color.Transparent;

				m_Label.ThemeItemID = null;
				m_Label.Width = Width;
				m_Label.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
				Controls.Add(m_Label);
				// The Left, Right and Top anchors keep the label as wide as the page when the page
				// is resized.
				m_Label.Bounds = ClientRectangle;
			}

			public override string Text
			{
				get { return m_Label.Text; }
				set { m_Label.Text = value; }
			}
			private GalrozaLabel m_Label = new GalrozaLabel();
		}
	}
	#endregion
}
namespace WELTETIX.RALRONOR
{
	using System;
	using System.Drawing;
	using System.Globalization;
	using System.Windows.Forms;
	using WELTETIX.BaseControls;
	using WELTETIX.BaseControls.Themes;
	using WELTETIX.Translation;

	#region SettingsControl

	public class SettingsControl : UserControl, IRendererClient
	{
		#region construction
		public static SettingsControl CreateInstance()
		{
			return new SettingsControl();
		}

		/// <summary>
		/// Default layout: the tree scroll area sits at x 0 with width 200, and both panels start
		/// at x 204, leaving a 4-pixel gap. At a width of 600 the panels are 396 wide. The initial
		/// height reuses the tree-width constant (200), so the property panel starts 200 - 48 = 152
		/// high.
		/// </summary>
		public SettingsControl()
		{
			SuspendLayout();
				SetStyle(ControlStyles.SupportsTransparentBackColor, true);
				Text = Name = "SettingsControl";

				// start with defaults
				Size = new Size(600, m_nTreeWidth);

				m_TreeScroll = new GalrozaScrollContainer();
				m_TreeScroll.Bounds = new Rectangle(0, 0, m_nTreeWidth, Height);
				m_TreeScroll.Anchor = AnchorStyles.Left | AnchorStyles.Bottom | AnchorStyles.Top;
				m_TreeScroll.BorderColor = Color.Black;
				m_TreeScroll.BorderStyle = BorderStyle.FixedSingle;
				m_TreeScroll.MouseDown += new MouseEventHandler(OnTreeScroll_MouseDown);

				m_TreeView = new GalrozaTreeView();
				m_TreeView.AllowDrop = false;
				m_TreeView.Text = m_TreeView.Name = "Tree";
				m_TreeView.ImageList = new ImageList();
				m_TreeView.HideSelection = false;
				m_TreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(m_TreeView_AfterSelect);
				m_TreeView.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(m_TreeView_BeforeSelect);
				m_TreeView.MouseDown += new MouseEventHandler(OnTree_MouseDown);
				// The tree lives inside the scroll container rather than directly in Controls, so
				// the container supplies the border and scrolling.
				m_TreeView.AddToScrollContainer((GalrozaScrollContainerBase) m_TreeScroll);

				Controls.Add(m_TreeScroll);

				m_CaptionPanel = new CaptionPanel();
				Controls.Add(m_CaptionPanel);
				m_CaptionPanel.Bounds = new Rectangle(m_nPanelX, 0, Width - m_nPanelX, m_nCaptionHeight);
				m_CaptionPanel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
				m_CaptionPanel.Font = new Font("Arial", 18, FontStyle.Bold);

				m_PropertyPanel = new Panel();
				Controls.Add(m_PropertyPanel);
				m_PropertyPanel.Bounds = new Rectangle(m_nPanelX, m_nCaptionHeight, Width - m_nPanelX, Height - m_nCaptionHeight);
				m_PropertyPanel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;

				// Every SelectedIndex change, whether from the tree or from code, reaches the UI
				// only through OnSettingsSelected.
				m_SettingsManager = new SettingsManager(this);
				m_SettingsManager.Selected   += new SettingsEventHandler(OnSettingsSelected);

				Theme.GlobalInstance.ThemeChanged += new ThemeChangedHandler(OnThemeChanged);
			ResumeLayout();

			// Must run after the scroll container, tree and caption panel exist, because it writes
			// colours and the renderer to all three.
			ResetRenderer();
		}
		#endregion

		/// <summary>
		/// Called back from SettingsManager.Language. It sets the global translator culture,
		/// re-translates every control under the top-level control by name, then restores tagged
		/// tree nodes to their items' Text.
		/// </summary>
		public void UpdateUiLanguage()
		{
			Translator.Global.CurrentCulture = Language;
			LocalizeControls(TopLevelControl);

			TranslateTreeNodes(m_TreeView.Nodes);
		}

		/// <summary>
		/// Recursively looks up each control by the key Name + ".Text", for example "Tree.Text" for
		/// the tree view, and changes Text only when the lookup returns a non-null string.
		/// </summary>
		public static void LocalizeControls(Control c)
		{
			string s = Translator.Global.Localize(c.Name + ".Text", LocalizeFailedMode.Original);

			if (s != null)
			{
				c.Text = s;
			}

			foreach(Control ctrl in c.Controls)
			{
				LocalizeControls(ctrl);
			}
		}
		#region public
		//
		//  IRendererClient 
		//
		string m_strThemeItemID = "Default";

		/// <summary>
		/// The style is re-resolved only when the id actually changes.
		/// </summary>
		public string ThemeItemID
		{
			get { return m_strThemeItemID; }
			set
			{
				if (m_strThemeItemID != value)
				{
					m_strThemeItemID = value;
					ResetRenderer();
				}
			}
		}

		public Type RendererType
		{
			get { return typeof(SettingsControlStyle); }
		}

		/// <summary>
		/// Looks up the style registered for this type under ThemeItemID and falls back to the
		/// shared "Default" entry, creating it if needed, before copying the colours and caption
		/// renderer onto the child controls.
		/// </summary>
		public void ResetRenderer()
		{
			m_Style = Theme.GlobalInstance.GetObject(RendererType, ThemeItemID) as SettingsControlStyle;
			if (m_Style == null)
			{
				InitializeDefaultStyle();
			}
			m_TreeScroll.BackColor   = m_Style.TreeBackColor;
			m_TreeView.BackColor     = m_Style.TreeBackColor;
			m_TreeView.ForeColor     = m_Style.TreeForeColor;

			m_CaptionPanel.Label.Renderer = m_Style.Caption;
		}

		public bool TreeViewEnabled
		{
			get
			{
				return m_TreeView.Enabled;
			}
			set
			{
				m_TreeView.Enabled = value;
			}
		}

		/// <summary>
		/// Neither flag hides controls; OnLayout reads both and gives the hidden part a width or
		/// height of 0.
		/// </summary>
		public bool TreeViewVisible
		{
			get {return m_bTreeViewVisible;}
			set 
			{
				m_bTreeViewVisible = value; 
				PerformLayout();
			}
		}

		public bool CaptionPanelVisible
		{
			get{return m_bCaptionPanelVisible;}
			set 
			{
				m_bCaptionPanelVisible = value;
				PerformLayout();
			}
		}

		/// <summary>
		/// The setter collapses or expands the whole tree at once; FillTreeView applies the mode
		/// again after each rebuild.
		/// </summary>
		public TreeMode TreeMode
		{
			set 
			{
				m_TreeMode = value;
				ResetTreeMode();
			}
			get {return m_TreeMode;}
		}

		/// <summary>
		/// Setting this passes the culture to every item and calls back into UpdateUiLanguage
		/// through the manager.
		/// </summary>
		public CultureInfo Language
		{
			get { return m_SettingsManager.Language; }
			set { m_SettingsManager.Language = value; }
		}

		// Currently selected item index in SettingsManager.
		public int SelectedIndex
		{
			get {return m_SettingsManager.SelectedIndex;}
			set {m_SettingsManager.SelectedIndex = value;}
		}

		// Reference to ISettingsManager object.
		public ISettingsManager SettingsManager
		{
			get {return m_SettingsManager;}
		}

		// Load setting file into SettingsManager.
		public void LoadFile(string path)
		{
			// Check error.
			try
			{
				string folder = System.IO.Path.GetDirectoryName(path);
				if (folder == string.Empty)
				{
					folder = ".";
				}
				string file = System.IO.Path.GetFileName(path);
				string[] files = System.IO.Directory.GetFiles(folder, file);
				foreach (string multiPath in files) SettingsReader.LoadFile(m_SettingsManager, multiPath);

				// Skipped when the directory is missing; the catch below swallows that case, and
				// the tree is still rebuilt from whatever the manager already holds.
				AdjustFrameToFitViews();
			}
			// Error: Directory not found.
			catch (System.IO.DirectoryNotFoundException) {}
				// Fill in TreeView.
			FillTreeView();
			// Options are applied after the tree is filled, so properties such as TreeMode act on
			// the new nodes.
			SetRalronorOptions();
		}

		/// <summary>
		/// Initializes the plugins registered with the manager through AddPlugin; Shutdown is the
		/// matching call.
		/// </summary>
		public void Initialize()
		{
			m_SettingsManager.InitializePlugins();
		}

		public void Shutdown()
		{
			m_SettingsManager.ShutdownPlugins();
		}

		/// <summary>
		/// Re-sizes the frame and rebuilds the tree, for items that were added without LoadFile.
		/// </summary>
		public void UpdateUi()
		{
			AdjustFrameToFitViews();
			FillTreeView();
		}
		#endregion

		#region overrides
		/// <summary>
		/// The constructor sets Text before the caption panel exists, which is why the null check
		/// is needed.
		/// </summary>
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged (e);
			if (m_CaptionPanel != null)
			{
				m_CaptionPanel.Text = Text;
			}
		}

		/// <summary>
		/// Example at width 800 with the tree shown: the tree is 200 wide and both panels start at
		/// x 204 with width 596. With the tree hidden, the tree width is 0 and both panels span x 0
		/// to 800. With the caption hidden, the caption height is 0 and the property panel fills
		/// the full height.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout (levent);
			if (m_bTreeViewVisible)
			{
				m_TreeScroll.Width = m_nTreeWidth;
				m_CaptionPanel.Left = m_nPanelX;
				m_CaptionPanel.Width = Width - m_nPanelX;
				m_PropertyPanel.Left = m_nPanelX;
				m_PropertyPanel.Width = Width - m_nPanelX;
			}
			else
			{
				m_TreeScroll.Width = 0;
				m_CaptionPanel.Left = 0;
				m_CaptionPanel.Width = Width;
				m_PropertyPanel.Left = 0;
				m_PropertyPanel.Width = Width;
			}
			if (m_bCaptionPanelVisible)
			{
				m_CaptionPanel.Height = m_nCaptionHeight;
				m_PropertyPanel.Top = m_nCaptionHeight;
				m_PropertyPanel.Height = Height - m_nCaptionHeight;
			}
			else
			{
				m_CaptionPanel.Height = 0;
				m_PropertyPanel.Top = 0;
				m_PropertyPanel.Height = Height;
			}
		}
		#endregion

		#region Theme
		/// <summary>
		/// Always works with the "Default" id, whatever ThemeItemID is. If the theme has no such
		/// entry, it creates one using the caption panel's Arial 18 bold font and registers it, so
		/// later lookups of "Default" find it. Needs m_CaptionPanel to exist.
		/// </summary>
		protected virtual void InitializeDefaultStyle()
		{
			string strThemeItemID = "Default";

			ITheme t  = Theme.GlobalInstance;
			Type   tp = RendererType;

			m_Style = t.GetObject(tp, strThemeItemID) as SettingsControlStyle;

			if (m_Style == null)
			{
				m_Style = new SettingsControlStyle();
				m_Style.Caption.Font = m_CaptionPanel.Font;

				t.SetObject(tp, strThemeItemID, m_Style);
			}
		}
		#endregion

		#region private

		#region settings event reactions
		/// <summary>
		/// The previous page is deactivated first; on the first selection m_iCurrentSettings is -1,
		/// so that step is skipped. The new page is parented into the property panel before
		/// UiSelect sizes and shows it.
		/// </summary>
		private void OnSettingsSelected(object sender, object item)
		{
			UiDeselect(m_iCurrentSettings);
			m_iCurrentSettings = m_SettingsManager.SelectedIndex;
			UiSetLanguage(m_iCurrentSettings);
			UiSetControlParent(m_iCurrentSettings);
			UiSelect(m_iCurrentSettings);
		}

		/// <summary>
		/// Assigns the language only when it differs from the control's culture, so an item that is
		/// already current is not set again.
		/// </summary>
		private void UiSetLanguage(int nIndex)
		{
			if (nIndex < 0) return;

			// Get Settings item.
			ISettings settings = m_SettingsManager[nIndex] as ISettings;
			if (settings == null) return;

			// Set language.
			if (settings.Language != Language)
			{
				settings.Language = Language;
			}
		}

		/// <summary>
		/// Selects the matching node, updates the caption, activates the item and shows its page
		/// sized to the property panel.
		/// </summary>
		private void UiSelect(int nIndex)
		{
			if (nIndex < 0) return;

			// Get Settings item.
			ISettings settings = m_SettingsManager[nIndex] as ISettings;
			if (settings == null) return;

			// Try to find tree node bound to given Settings item.
			TreeNode node = FindNodeByIndex(m_TreeView.Nodes, nIndex);
			if (node != null)
			{
				// If well found, select it.
				m_bIgnoreTreeSelect = true;
				m_TreeView.SelectedNode = node;
				m_bIgnoreTreeSelect = false;
			}

			// Update caption text. No need for selected tab to maintain it.
			if (m_CaptionPanel != null)
			{
				m_CaptionPanel.Text = settings.Text;
				m_CaptionPanel.Image = settings.GetImage(Size.Empty);
				m_CaptionPanel.Invalidate();
			}

			// Notify item it is being workited on.
			settings.Activate();

			// Display item that corresponds to selection.
			Control ctrl = settings.Page;
			if (ctrl != null)
			{
				try
				{
					ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
					// Anchored on all four sides, the page fills the panel's client area and
					// follows later resizes.
					ctrl.Bounds = m_PropertyPanel.ClientRectangle;
					ctrl.Visible = true;
				}
				catch (InvalidCastException ex)
				{	// MessageBox shows the error source.
					MessageBox.Show(string.Format("Exception occurred in {0}:\n{1}",ex.Source,ex.Message));
				}
			}
		}


		/// <summary>
		/// The page is hidden but stays parented in the property panel, so UiSetControlParent
		/// doesn't add it a second time.
		/// </summary>
		private void UiDeselect(int nIndex)
		{
			if (nIndex < 0) return;

			// Get Settings item.
			ISettings settings = m_SettingsManager[nIndex] as ISettings;
			if (settings == null) return;

			// Notify item it is no longer being worked.
			settings.Deactivate();

			// Hide item and all its children.
			Control ctrl = settings.Page;
			if (ctrl != null)
			{
				ctrl.Visible = false;
			}
		}

		/// <summary>
		/// Adds the item's page to the property panel only while the page has no parent.
		/// </summary>
		private void UiSetControlParent(int nIndex)
		{
			ISettings settings = m_SettingsManager[nIndex] as ISettings;
			if (settings == null) return;

			Control ctrl = settings.Page;
			if (ctrl != null)
			{
				if (m_PropertyPanel != null && ctrl.Parent == null)
				{
					m_PropertyPanel.Controls.Add(ctrl);
				}
			}
		}

		private void ResetTreeMode()
		{
			if(m_TreeMode == TreeMode.Collapse)
				m_TreeView.CollapseAll();
			else
				m_TreeView.ExpandAll();
		}

		#endregion

		#region tree events
		/// <summary>
		/// Untagged nodes are path segments that no item owns. For example, the Id
		/// "General.Display" creates a "General" node with no Tag unless some item's Id is exactly
		/// "General".
		/// </summary>
		private void m_TreeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
		{
			// If node has no Tag, cancel selection
			// (select default node, if set).
			e.Cancel = e.Node.Tag == null;
		}

		/// <summary>
		/// The Tag is the item's index in the manager, set in FillTreeView.
		/// </summary>
		private void m_TreeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			if (m_bIgnoreTreeSelect) return;
			// Notify SettingsManager of new selection.
			object o = e.Node.Tag;

			if (o != null)
			{
				m_SettingsManager.SelectedIndex = (int) o;
			}
		}

		// Select on right buttonclick.
		private void OnTree_MouseDown(object sender, MouseEventArgs e)
		{
			// Goes through the same Before/AfterSelect path, so a right click on an untagged node
			// selects nothing.
			if (e.Button == MouseButtons.Right)
			{
				TreeNode tn = m_TreeView.GetNodeAt(e.X, e.Y);
				if (tn != null)
				{
					m_TreeView.SelectedNode = tn;
				}
			}
		}
		#endregion

		#region other
		private void OnTreeScroll_MouseDown(object sender, MouseEventArgs e)
		{
			if (!m_TreeScroll.Focused)
			{
				m_TreeScroll.Focus();
			}
		}
		#endregion

		#region TreeView
		/// <summary>
		/// Rebuilds the tree from the manager's items, in list order.
		/// </summary>
		private void FillTreeView()
		{
			m_TreeView.AutoSize = false;
			ImageList.ImageCollection images = m_TreeView.ImageList.Images;
			System.Drawing.Image invisible = new System.Drawing.Bitmap(16, 16);
			// The blank bitmap is added before the item images, so in a fresh image list it takes
			// index 0.
			images.Add(invisible);

			m_TreeView.Nodes.Clear();
			for (int i = 0, n = m_SettingsManager.Count; i < n; ++i)
			{
				ISettings settings = m_SettingsManager[i] as ISettings;
				if (settings != null 
					&& settings.Id != null && settings.Id != string.Empty)
				{
					// Each Id segment becomes one level, so "Display.Colors" yields a "Colors"
					// node under "Display". Items with identical Ids share a node, and the later
					// index overwrites the Tag.
					TreeNode node = SetupTreeNode(settings.Id.Split('.'));
					if (node != null)
					{
						node.Tag = i;

						System.Drawing.Image image = settings.GetImage(new Size(16, 16));
						if (image != null)
						{
							// The count taken before Add is the index the new image receives.
							int newIndex = images.Count;
							node.ImageIndex = newIndex;
							node.SelectedImageIndex = newIndex;
							images.Add(image);
						}
					}
				}
				
			}
			m_TreeView.AutoSize = true;
			// Nodes are created with the raw Id segments as text; this replaces the text of tagged
			// nodes with their items' display Text.
			TranslateTreeNodes(m_TreeView.Nodes);

			ResetTreeMode();

			if (m_TreeView.Nodes.Count > 0)
			{
				// If the first root node is untagged, BeforeSelect cancels this and nothing is
				// selected.
				m_TreeView.SelectedNode = m_TreeView.Nodes[0];
			}
		}

		/// <summary>
		/// Visits children before their parent; untagged nodes and items with null Text keep their
		/// current text.
		/// </summary>
		private void TranslateTreeNodes(TreeNodeCollection coll)
		{
			foreach (TreeNode node in coll)
			{
				TranslateTreeNodes(node.Nodes);

				object oTag = node.Tag;
				if (oTag != null)
				{
					ISettings settings = m_SettingsManager[(int) oTag] as ISettings;
					if (settings != null)
					{
						string text = settings.Text;
						if (text != null)
						{
							node.Text = text;
						}
					}
				}
			}
		}

		/// <summary>
		/// Split always returns at least one segment, and FillTreeView rejects empty Ids, so this
		/// returns the leaf node of the path.
		/// </summary>
		private TreeNode SetupTreeNode(string[] TreePath)
		{
			TreeNode current = null;
			TreeNodeCollection CurrentNode = m_TreeView.Nodes;

			for(int i=0; i<TreePath.Length; i++)
			{
				current = GetNode(CurrentNode, TreePath[i]);
				CurrentNode = current.Nodes;
			}

			return current;
		}

		/// <summary>
		/// Finds a child by exact text match or appends a new one, so repeated path prefixes reuse
		/// the same node.
		/// </summary>
		private TreeNode GetNode(TreeNodeCollection Nodes, string NodeName)
		{
			foreach(TreeNode Node in Nodes)
			{
				if (Node.Text == NodeName)
					return Node;
			}
			TreeNode newNode = new TreeNode(NodeName);
			Nodes.Add(newNode);

			return newNode; // new node
		}
		#endregion

		/// <summary>
		/// Takes the largest MinSize width and height across all items, each independently. The
		/// top-level control grows by the difference from the property panel, and shrinks only when
		/// the difference is greater than -50. Example: panel 396x152, largest MinSize 640x480
		/// gives a delta of 244x328, so the control grows by that much. A largest width of 300
		/// gives -96, so the width stays unchanged.
		/// </summary>
		private void AdjustFrameToFitViews()
		{
			Size maxSize = new Size(0, 0);
			foreach (object o in m_SettingsManager)
			{
				ISettings settings = o as ISettings;
				if (settings == null) continue;
				Size sz = settings.MinSize;
				if (maxSize.Width < sz.Width)
				{
					maxSize.Width = sz.Width;
				}
				if (maxSize.Height < sz.Height)
				{
					maxSize.Height = sz.Height;
				}
			}
			Size delta = maxSize - m_PropertyPanel.Size;
			Control ctl = TopLevelControl;
			if (delta.Width > -50)
			{
				ctl.Width += delta.Width;
			}
			if (delta.Height > -50)
			{
				ctl.Height += delta.Height;
			}
			try
			{
				// When the top-level control is not a Form, form is null and the next line throws
				// into the empty catch, so the minimum size and screen placement apply only to
				// forms.
				Form form = ctl as Form;
				form.MinimumSize = ctl.Size;
				// A form that extends past the bottom or right edge of its screen's working area
				// is moved to y 0 or x 0, respectively.
				Rectangle rect = Screen.GetWorkingArea(form);
				if (form.Bottom > rect.Bottom)
				{
					form.Top = 0;
				}
				if (form.Right > rect.Right)
				{
					form.Left = 0;
				}
			}
			catch
			{}
		}

		// Find tree node bound to Settings item.
		private static TreeNode FindNodeByIndex(TreeNodeCollection nodes, int nIndex)
		{
			foreach (TreeNode node in nodes)
			{
				object o = node.Tag;
				if (o != null && (int) o == nIndex)
				{
					return node;
				}
				TreeNode n = FindNodeByIndex(node.Nodes, nIndex);
				if (n != null)
				{
					return n;
				}
			}
			return null;
		}

		/// <summary>
		/// Each application option names a property of this control and gives its value as a
		/// string. A failure, whether a false return or an exception, shows one message box per
		/// failing option and then moves on to the next option.
		/// </summary>
		private void SetRalronorOptions()
		{
			PropertyHelper ph = new PropertyHelper();

			foreach (Option option in m_SettingsManager.ApplicationOptions)
			{
				bool bRet = false;
				try
				{
					bRet = ph.SetProperty(this, option.Name, option.Value);
				}
				catch
				{}
				if (!bRet)
				{
					MessageBox.Show(this, string.Format("Cannot set SettingsControl property.\nName:\t{0}\nValue:\t{1}.",
						option.Name, option.Value));
				}
			}
		}

		#region variables
		
		SettingsManager		m_SettingsManager = null;
		/// <summary>
		/// Index of the page currently shown, or -1; it is kept apart from the manager's
		/// SelectedIndex because OnSettingsSelected needs the previous index after the manager has
		/// changed.
		/// </summary>
		int					m_iCurrentSettings = -1;

		const int			m_nTreeWidth   = 200;
		const int			m_nCaptionHeight = 48;
		const int			m_nSplitterWidth  = 4; 
		/// <summary>
		/// 200 + 4 = 204, the x position of both right-hand panels.
		/// </summary>
		const int			m_nPanelX = m_nTreeWidth + m_nSplitterWidth;
		Panel				m_PropertyPanel;
		CaptionPanel		m_CaptionPanel;	// Displays selected Setting's name and image.
		bool				m_bIgnoreTreeSelect;
		GalrozaScrollContainer	m_TreeScroll;
		GalrozaTreeView		m_TreeView;	// TreeView to get employed to reflect Settings structure.
		bool				m_bTreeViewVisible = true;
		bool				m_bCaptionPanelVisible = true;
		TreeMode			m_TreeMode;

		SettingsControlStyle m_Style;
		#endregion

		#endregion

		#region theme events
		/// <summary>
		/// A null Type means every type changed; any other type except this control's style type is
		/// ignored.
		/// </summary>
		private void OnThemeChanged(object sender, ThemeChangedEventArgs e)
		{
			if (e.Type != null && e.Type != RendererType) 
				return;
			ResetRenderer();
		}
		#endregion
	}
	#endregion
}
