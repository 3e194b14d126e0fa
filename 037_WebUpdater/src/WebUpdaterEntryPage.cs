/*
 * Wizard page control that shows a bold header, an explanation and an optional bottom line beside
 * a left image panel, with one button along the bottom. Callers fill the texts and toggle the
 * bottom line and two pictures through write-only setters and methods. The button sets an OK
 * result on the hosting form and closes it, but only when the page sits directly on a Form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace WebUpdater
{
	/// <summary>
	/// The first page of the installation wizard, contains specific image,
	/// explanation test and finish button.
	/// </summary>
	public class WebUpdaterEntryPage : UserControl
	{
		private WELTETIX.BaseControls.GalrozaPanel m_GroupBox1;
		private WELTETIX.BaseControls.GalrozaGroupBox m_GroupBox2;
		private WELTETIX.BaseControls.GalrozaButton btnFinish;
		private System.Windows.Forms.Label textHeader;
		private System.Windows.Forms.Label textExplanation;
		private System.Windows.Forms.Label textBottom;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.PictureBox pictureSign;
		private System.Windows.Forms.PictureBox pictureInfo;
		private System.Windows.Forms.GroupBox groupBox2;
		/// <summary>
		/// Set the text for the exit button in the wizard
		/// </summary>
		public string TextForButton
		{
			set { btnFinish.Text = value; }
		}
		/// <summary>
		/// Set the text to show below (static) the second line.
		/// </summary>
		public string TextForBottom
		{
			// Setting the text does not show the line, which starts hidden, so callers also need
			// SetVisibleBottomText(true).
			set { textBottom.Text = value; }
		}

		public string TextForHeader
		{
			set { textHeader.Text = value; }
		}

		/// <summary>
		/// Shows a picture in the second picture panel.
		/// </summary>
		public void ShowPictureSign(bool value)
		{
			// pictureSign and pictureInfo sit at nearly the same spot and both start hidden, so
			// showing both makes one cover the other.
			pictureSign.Visible = value;
		}

		/// <summary>
		/// Shows a picture in the third black picture panel on the left hand panel.
		/// </summary>
		public void ShowPictureInfo(bool value)
		{
			pictureInfo.Visible = value;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public WebUpdaterEntryPage()
		{
			InitializeComponent();
			Text = WELTETIX.Translation.Translator.Global.Localize("WIZARD_TITLE");
		}
		/// <summary>
		/// Fills the explanation field.
		/// </summary>
		public void SetExplanationText(string aString)
		{
			textExplanation.Text = aString;
		}
		/// <summary>
		/// Shows or hides the last line
		/// </summary>
		public void SetVisibleBottomText(bool theValue)
		{
			textBottom.Visible = theValue;
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebUpdaterEntryPage));
			this.m_GroupBox1 = new WELTETIX.BaseControls.GalrozaPanel();
			this.btnFinish = new WELTETIX.BaseControls.GalrozaButton();
			this.m_GroupBox2 = new WELTETIX.BaseControls.GalrozaGroupBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.textHeader = new System.Windows.Forms.Label();
			this.textExplanation = new System.Windows.Forms.Label();
			this.textBottom = new System.Windows.Forms.Label();
			this.pictureSign = new System.Windows.Forms.PictureBox();
			this.pictureInfo = new System.Windows.Forms.PictureBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.m_GroupBox1.SuspendLayout();
			this.m_GroupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureSign)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureInfo)).BeginInit();
			this.SuspendLayout();
			// 
			// m_GroupBox1
			// 
			this.m_GroupBox1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(202)), ((System.Byte)(202)), ((System.Byte)(204)));
			this.m_GroupBox1.Controls.Add(this.btnFinish);
			this.m_GroupBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.m_GroupBox1.Location = new System.Drawing.Point(0, 312);
			this.m_GroupBox1.Name = "m_GroupBox1";
			this.m_GroupBox1.Selectable = false;
			this.m_GroupBox1.Size = new System.Drawing.Size(608, 64);
			this.m_GroupBox1.TabIndex = 0;
			// 
			// btnFinish
			// 
			this.btnFinish.BackColor = System.Drawing.Color.Transparent;
			this.btnFinish.ControlID = null;
			this.btnFinish.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnFinish.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnFinish.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnFinish.Location = new System.Drawing.Point(488, 16);
			this.btnFinish.Name = "btnFinish";
			this.btnFinish.Size = new System.Drawing.Size(88, 29);
			this.btnFinish.TabIndex = 1;
			this.btnFinish.Text = "Finish";
			this.btnFinish.UseVisualStyleBackColor = false;
			this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
			// 
			// m_GroupBox2
			// 
			this.m_GroupBox2.BackColor = System.Drawing.Color.White;
			this.m_GroupBox2.Controls.Add(this.pictureBox1);
			this.m_GroupBox2.Dock = System.Windows.Forms.DockStyle.Left;
			this.m_GroupBox2.Location = new System.Drawing.Point(0, 0);
			this.m_GroupBox2.Name = "m_GroupBox2";
			this.m_GroupBox2.Selectable = false;
			this.m_GroupBox2.Size = new System.Drawing.Size(256, 312);
			this.m_GroupBox2.TabIndex = 1;
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
			this.pictureBox1.Location = new System.Drawing.Point(-32, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(296, 312);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// textHeader
			// 
			this.textHeader.BackColor = System.Drawing.Color.Transparent;
			this.textHeader.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.textHeader.Location = new System.Drawing.Point(256, 16);
			this.textHeader.Name = "textHeader";
			this.textHeader.Size = new System.Drawing.Size(272, 74);
			this.textHeader.TabIndex = 3;
			this.textHeader.Text = "Wizard completed";
			// 
			// textExplanation
			// 
			this.textExplanation.BackColor = System.Drawing.Color.Transparent;
			this.textExplanation.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.textExplanation.Location = new System.Drawing.Point(256, 104);
			this.textExplanation.Name = "textExplanation";
			this.textExplanation.Size = new System.Drawing.Size(272, 80);
			this.textExplanation.TabIndex = 4;
			this.textExplanation.Text = "Your settings are done";
			// 
			// textBottom
			// 
			this.textBottom.BackColor = System.Drawing.Color.Transparent;
			this.textBottom.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.textBottom.Location = new System.Drawing.Point(224, 278);
			this.textBottom.Name = "textBottom";
			this.textBottom.Size = new System.Drawing.Size(304, 23);
			this.textBottom.TabIndex = 5;
			this.textBottom.Text = "Please move along";
			this.textBottom.Visible = false;
			// 
			// pictureSign
			// 
			this.pictureSign.Image = ((System.Drawing.Image)(resources.GetObject("pictureSign.Image")));
			this.pictureSign.Location = new System.Drawing.Point(264, 194);
			this.pictureSign.Name = "pictureSign";
			this.pictureSign.Size = new System.Drawing.Size(96, 144);
			this.pictureSign.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureSign.TabIndex = 6;
			this.pictureSign.TabStop = false;
			this.pictureSign.Visible = false;
			// 
			// pictureInfo
			// 
			this.pictureInfo.Image = ((System.Drawing.Image)(resources.GetObject("pictureInfo.Image")));
			this.pictureInfo.Location = new System.Drawing.Point(264, 195);
			this.pictureInfo.Name = "pictureInfo";
			this.pictureInfo.Size = new System.Drawing.Size(100, 136);
			this.pictureInfo.TabIndex = 7;
			this.pictureInfo.TabStop = false;
			this.pictureInfo.Visible = false;
			// 
			// groupBox2
			// 
			this.groupBox2.Location = new System.Drawing.Point(0, 304);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(608, 8);
			this.groupBox2.TabIndex = 8;
			this.groupBox2.TabStop = false;
			// 
			// WebUpdaterEntryPage
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(202)), ((System.Byte)(202)), ((System.Byte)(204)));
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.pictureInfo);
			this.Controls.Add(this.pictureSign);
			this.Controls.Add(this.textBottom);
			this.Controls.Add(this.textExplanation);
			this.Controls.Add(this.textHeader);
			this.Controls.Add(this.m_GroupBox2);
			this.Controls.Add(this.m_GroupBox1);
			this.Name = "WebUpdaterEntryPage";
			this.Size = new System.Drawing.Size(608, 376);

			this.m_GroupBox1.ResumeLayout(false);
			this.m_GroupBox2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureSign)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureInfo)).EndInit();
			this.ResumeLayout(false);

		}
		/// <summary>
		/// Closes the parent form with an OK result.
		/// </summary>
		private void btnFinish_Click(object sender, System.EventArgs e)
		{
			// If the page is nested inside another container, Parent is not a Form and the click
			// does nothing.
			Form form = Parent as Form;
			if (form != null)
			{
				form.DialogResult = DialogResult.OK;
				form.Close();
			}
		}
	}
}
