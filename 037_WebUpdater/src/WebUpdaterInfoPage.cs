/*
 * A general-purpose message dialog that the controller uses for the welcome, no-updates and finish
 * pages. It wraps a WebUpdaterEntryPage plus an optional checkbox, and its setters pass header,
 * explanation, bottom and button texts, as well as picture visibility, straight to the page. The
 * constructor localizes the title and all controls after the designer has created them. The
 * checkbox stays visible until EnbableCheckbox(false) hides it, and CheckboxState reads or sets
 * its checked value.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using Microsoft.Win32;
using WELTETIX.Misc.IO;
using WELTETIX.Translation;

namespace WebUpdater
{
	public class WebUpdaterInfoPage : System.Windows.Forms.Form
	{
        private WebUpdaterEntryPage page;
		private System.Windows.Forms.CheckBox checkBox1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        public string ExplanationTextForPage
        {
            set
            {
                page.SetExplanationText(value);
            }
        }

        public string TextForButton
        {
            set
            {
                page.TextForButton = value;
            }
        }

        public string TextForBottom
        {
            set
            {
                page.TextForBottom = value;
            }
        }


        public string TextForHeader
        {
            set
            {
                page.TextForHeader = value;
            }
        }

        public void ShowPictureSign(bool value)
        {
            page.ShowPictureSign(value);
        }

        public void ShowPictureInfo(bool value)
        {
            page.ShowPictureInfo(value);
        }

        public void SetVisibleBottomText(bool value)
        {
            page.SetVisibleBottomText(value);
        }

        public void EnbableCheckbox(bool value)
        {        
            // Only visibility changes here. The checked state stays readable through
            // CheckboxState.
            checkBox1.Visible = value;             
        }

        public bool CheckboxState
        {
            get
            {
                return checkBox1.Checked;
            }
            set
            {
                checkBox1.Checked = value;
            }
        }

        public string SetCheckboxText
        {
            set
            {
                checkBox1.Text = value;
            }
        }

		public WebUpdaterInfoPage()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // Localization has to follow InitializeComponent, because it works on the controls
            // that InitializeComponent creates.
            this.Text = Translator.Global.Localize("WIZARD_TITLE");
            //
            // Localize the message components
            //
            WebUpdaterMain.LocalizeControl(this, true);
            // Forces a normal, non-minimized window and brings it forward, so the dialog is
            // visible when shown.
            WindowState = FormWindowState.Normal;
            this.BringToFront();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebUpdaterInfoPage));
            this.page = new WebUpdaterEntryPage();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // page
            // 
            this.page.BackColor = System.Drawing.Color.FromArgb(202, 202, 204);
            this.page.Location = new System.Drawing.Point(0, 0);
            this.page.Name = "page";
            this.page.Size = new System.Drawing.Size(608, 376);
            this.page.TabIndex = 0;
            // 
            // checkBox1
            // 
            this.checkBox1.Location = new System.Drawing.Point(24, 328);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(376, 24);
            this.checkBox1.TabIndex = 1;
            this.checkBox1.Text = "checkBoxUpdate";
            // 
            // WebUpdaterInfoPage
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(202, 202, 204);
            this.ClientSize = new System.Drawing.Size(608, 371);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.page);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "WebUpdaterInfoPage";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "WebUpdaterInfoPage";
            this.ResumeLayout(false);

        }
		#endregion
	}
}
