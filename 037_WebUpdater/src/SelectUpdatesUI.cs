/*
 * Shows the controller's available update tasks as rows with checkboxes and a severity column, so
 * the user can choose which ones to install. The constructor sets the localized static texts. When
 * the wizard page loads, or the form is activated, the list is filled from the controller's
 * UpdateList if it is still empty, and the first column header is rebuilt with the controller's
 * product name. After the dialog closes, the controller reads listViewUpdates back and matches
 * each UpdateListViewItem to its task by FileName and displayed text.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using WELTETIX.Translation;

namespace WebUpdater
{
    public class SelectUpdatesUI : System.Windows.Forms.Form
	{
        /// <summary>
        /// Line length limit for WrapWords. The limit grows by this amount for each line already
        /// started, so it is compared against the total length of the text built so far.
        /// </summary>
        private const int m_maxWidth = 15;

		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolTip toolTip1;
        private WebUpdaterWizardPage page;
        private System.Windows.Forms.Label ExplainText;
        private System.Windows.Forms.PictureBox pictureBox1;
        public WELTETIX.Misc.Windows.ListViewItemHover listViewUpdates;
        private System.Windows.Forms.ColumnHeader m_ColumnHdrAvailable;
        private System.Windows.Forms.ColumnHeader m_ColumnHeaderSeverity;
        private WebUpdaterController m_Controller;

        public string HeaderTextForPage
        {
            set
            {
                page.SetHeaderText(value);
            }
        }

        public string HeaderTitleForPage
        {
            set
            {
                page.SetHeaderTitle(value);
            }
        }

        public bool BackButtonEnabled
        {
            set
            {
                page.EnableBackButton(value);
            }
        }
        /// <summary>
        /// Nothing in this class assigns this field, so the constructor fills the header's product
        /// slot with an empty string. OnActivated later replaces it with the controller's product.
        /// </summary>
        private string m_Product = string.Empty;
        public SelectUpdatesUI(WebUpdaterController controller)
        {
            m_Controller = controller;
            InitializeComponent();

            ITranslator translator = Translator.Global;
            Text = translator.Localize("WIZARD_TITLE");

            WebUpdaterMain.LocalizeControl(this, true);

            BackButtonEnabled = false;
            // OnNext always returns true, so the page never blocks the Next button.
            page.Next += new CanProceedHandler(OnNext);
            ExplainText.Text = translator.Localize("CHANNEL_MAPPING_EXPLAIN");

            // AVAILABLE_UPDATES is a format string whose {0} receives the product name.
            m_ColumnHdrAvailable.Text = string.Format(translator.Localize("AVAILABLE_UPDATES"), m_Product);
            
            m_ColumnHeaderSeverity.Text = translator.Localize("SEVERITY");
        }

        public string NextMessageForPage
        {
            set
            {
                page.FooterTextForPage(value);
            }
        }

        private bool OnNext()
        {
            return true;
        }

        private delegate void UpdateParserFile();
        private void UpdateParserAndList()
        {
            // The wait cursor is set here just before the list is rebuilt.
            // WebUpdateWizardPage_Load resets the cursor to the default before it calls
            // OnActivated.
            Cursor.Current = Cursors.WaitCursor;            
            UpdateList();
        }

        protected override void OnActivated(EventArgs e)
        {
            // Because of this guard, later activations (for example, when focus returns to the
            // form) do not rebuild the list and wipe out the checkboxes the user has already
            // changed.
            if (listViewUpdates.Items.Count == 0)
            {
                this.Invoke(new UpdateParserFile(UpdateParserAndList));
            }
            // The header is refreshed on every activation because the product is known only after
            // the controller has parsed the update file.
            if (m_Controller != null)
            {
                ITranslator translator = Translator.Global;
                m_ColumnHdrAvailable.Text = string.Format(translator.Localize("AVAILABLE_UPDATES"), m_Controller.Product);
                m_ColumnHeaderSeverity.Text = translator.Localize("SEVERITY");
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectUpdatesUI));
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.page = new WebUpdaterWizardPage();
            this.ExplainText = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.listViewUpdates = new WELTETIX.Misc.Windows.ListViewItemHover();
            this.m_ColumnHdrAvailable = new System.Windows.Forms.ColumnHeader();
            this.m_ColumnHeaderSeverity = new System.Windows.Forms.ColumnHeader();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // page
            // 
            this.page.BackColor = System.Drawing.Color.FromArgb(202, 202, 204);
            this.page.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.page.Location = new System.Drawing.Point(0, 0);
            this.page.Name = "page";
            this.page.Size = new System.Drawing.Size(610, 376);
            this.page.TabIndex = 0;
            this.page.Load += new System.EventHandler(this.WebUpdateWizardPage_Load);
            // 
            // ExplainText
            // 
            this.ExplainText.BackColor = System.Drawing.Color.FromArgb(202, 202, 204);
            this.ExplainText.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ExplainText.Location = new System.Drawing.Point(152, 24);
            this.ExplainText.Name = "ExplainText";
            this.ExplainText.Size = new System.Drawing.Size(376, 40);
            this.ExplainText.TabIndex = 1;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
            this.pictureBox1.Location = new System.Drawing.Point(8, 80);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(160, 160);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // listViewUpdates
            // 
            this.listViewUpdates.CheckBoxes = true;
            this.listViewUpdates.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_ColumnHdrAvailable,
            this.m_ColumnHeaderSeverity});
            this.listViewUpdates.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewUpdates.Location = new System.Drawing.Point(152, 96);
            this.listViewUpdates.Name = "listViewUpdates";
            this.listViewUpdates.Size = new System.Drawing.Size(444, 184);
            this.listViewUpdates.TabIndex = 3;
            this.listViewUpdates.UseCompatibleStateImageBehavior = false;
            this.listViewUpdates.View = System.Windows.Forms.View.Details;
            this.listViewUpdates.ItemHover += new WELTETIX.Misc.Windows.ListViewItemHover.ItemHoverEventHandler(this.listViewUpdates_ItemHover);
            // 
            // m_ColumnHdrAvailable
            // 
            this.m_ColumnHdrAvailable.Text = "Available updates for PRODUCT";
            this.m_ColumnHdrAvailable.Width = 372;
            // 
            // m_ColumnHeaderSeverity
            // 
            this.m_ColumnHeaderSeverity.Text = "SEVERITY";
            // 
            // SelectUpdatesUI
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(608, 371);
            this.Controls.Add(this.listViewUpdates);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.page);
            this.Controls.Add(this.ExplainText);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "SelectUpdatesUI";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SelectUpdatesUI";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

        private void WebUpdateWizardPage_Load(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.Default;
            // The form is also activated normally afterwards, so this runs twice. The empty-list
            // guard in OnActivated makes the second run only refresh the headers.
            OnActivated(e); // without a window manager (Xvfb) the form is never activated
        }


        private void UpdateList()
        {
            // Clearing first keeps the rows one to one with the tasks, which DoCheckForUpdates
            // depends on when it maps the checks back.
            listViewUpdates.Items.Clear();
            foreach (UpdateTask updateData in m_Controller.UpdateList)
            {
                // The row shows the translated title, and the controller later matches rows by
                // comparing against TranslateTitle(TaskName). The two must therefore produce the
                // same text.
                String translation = m_Controller.TranslateTitle(updateData.TaskName);
                UpdateListViewItem lvi = new UpdateListViewItem(translation, updateData.TaskFile, updateData.Enabled);
                // A null severity gives an empty cell. Otherwise the severity key is localized
                // with LocalizeFailedMode.ReturnKey.
                lvi.SubItems.Add(updateData.Severity != null ? Translator.Global.Localize(updateData.Severity, LocalizeFailedMode.ReturnKey) : string.Empty);
                listViewUpdates.Items.Add(lvi);
            }
        }

        /// <summary>
        /// Splits on spaces and starts a new line whenever the built text would pass 15 characters
        /// times the current line count. Example: "alpha beta gamma delta" builds " alpha beta" (11
        /// characters). Adding gamma gives 16, which is over 15, so a newline is inserted. Adding
        /// delta gives 22, which is within 30. The result after Trim is "alpha beta\ngamma delta".
        /// </summary>
        private string WrapWords(string actualText)
        {
            string[] words = actualText.Split(new char[]{' '});
            string s = string.Empty;
            int wrap = 1;
            foreach (string word in words)
            {
                if (s.Length + word.Length > m_maxWidth * wrap)
                {
                    s += "\n" + word;
                    wrap++;
                }
                else
                {
                    s += " " + word;
                }                
            }
            return s.Trim();
        }

        private void listViewUpdates_ItemHover(object sender, WELTETIX.Misc.Windows.ListViewItemHover.ItemHoverEventArgs e)
        {
        }
    }

    /// <summary>
    /// A list row that also carries the task's file name. The controller uses that name to map the
    /// user's choice back to an UpdateTask.
    /// </summary>
    public class UpdateListViewItem : System.Windows.Forms.ListViewItem
    {
        private string m_FileName;
        public UpdateListViewItem(string name, string fname, bool bEnabled)
        {
            this.Text = name;
            // The initial checkbox state reflects the task's Enabled flag.
            this.Checked = bEnabled;
            this.m_FileName = fname;
        }
        public string FileName
        {
            get
            {
                return this.m_FileName;
            }
        }
    }
}
