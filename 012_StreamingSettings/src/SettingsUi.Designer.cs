namespace WELTETIX
{
   using WELTETIX.Translation;
   using WELTETIX.BaseControls;

   partial class SettingsStreaming
   {
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         System.Drawing.StringFormat stringFormatPort = new System.Drawing.StringFormat();
         System.Drawing.StringFormat stringFormatProfile = new System.Drawing.StringFormat();
         this.labelPort = new PcleLabel();
         this.textBoxPort = new System.Windows.Forms.TextBox();
         this.labelProfile = new PcleLabel();
         this.comboBoxProfile = new PcleComboBox();
         this.toolTip = new System.Windows.Forms.ToolTip(this.components);
         this.labelInfo = new System.Windows.Forms.Label();
         this.labelDesc = new System.Windows.Forms.Label();
         this.SuspendLayout();
         // 
         // labelPort
         // 
         this.labelPort.BackColor = System.Drawing.Color.Transparent;
         this.labelPort.Location = new System.Drawing.Point(20, 95);
         this.labelPort.MultiLine = false;
         this.labelPort.Name = "labelPort";
         this.labelPort.Selectable = false;
         this.labelPort.Size = new System.Drawing.Size(60, 20);
         stringFormatPort.Alignment = System.Drawing.StringAlignment.Far;
         stringFormatPort.FormatFlags = System.Drawing.StringFormatFlags.NoWrap;
         stringFormatPort.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
         stringFormatPort.LineAlignment = System.Drawing.StringAlignment.Center;
         stringFormatPort.Trimming = System.Drawing.StringTrimming.Character;
         this.labelPort.StringFormat = stringFormatPort;
         this.labelPort.TabIndex = 12;
         this.labelPort.Text = "Port";
         this.labelPort.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
         this.labelPort.Trimming = System.Drawing.StringTrimming.Character;
         this.labelPort.UseMnemonic = false;
         // 
         // textBoxPort
         // 
         this.textBoxPort.Location = new System.Drawing.Point(100, 95);
         this.textBoxPort.Name = "textBoxPort";
         this.textBoxPort.Size = new System.Drawing.Size(150, 20);
         this.textBoxPort.TabIndex = 13;
         // 
         // labelProfile
         // 
         this.labelProfile.BackColor = System.Drawing.Color.Transparent;
         this.labelProfile.Location = new System.Drawing.Point(20, 127);
         this.labelProfile.MultiLine = false;
         this.labelProfile.Name = "labelProfile";
         this.labelProfile.Selectable = false;
         this.labelProfile.Size = new System.Drawing.Size(60, 20);
         stringFormatProfile.Alignment = System.Drawing.StringAlignment.Far;
         stringFormatProfile.FormatFlags = System.Drawing.StringFormatFlags.NoWrap;
         stringFormatProfile.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
         stringFormatProfile.LineAlignment = System.Drawing.StringAlignment.Center;
         stringFormatProfile.Trimming = System.Drawing.StringTrimming.Character;
         this.labelProfile.StringFormat = stringFormatProfile;
         this.labelProfile.TabIndex = 15;
         this.labelProfile.Text = "Profile";
         this.labelProfile.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
         this.labelProfile.Trimming = System.Drawing.StringTrimming.Character;
         this.labelProfile.UseMnemonic = false;
         // 
         // comboBoxProfile
         // 
         this.comboBoxProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.comboBoxProfile.DropDownWidth = 152;
         this.comboBoxProfile.Location = new System.Drawing.Point(100, 127);
         this.comboBoxProfile.MaxLength = 32767;
         this.comboBoxProfile.Name = "comboBoxProfile";
         this.comboBoxProfile.Size = new System.Drawing.Size(152, 21);
         this.comboBoxProfile.TabIndex = 16;
         // 
         // labelInfo
         // 
         this.labelInfo.BackColor = System.Drawing.Color.Transparent;
         this.labelInfo.Location = new System.Drawing.Point(100, 160);
         this.labelInfo.Name = "labelInfo";
         this.labelInfo.Size = new System.Drawing.Size(160, 60);
         this.labelInfo.TabIndex = 17;
         this.labelInfo.Text = "Info";
         // 
         // labelDesc
         // 
         this.labelDesc.BackColor = System.Drawing.Color.Transparent;
         this.labelDesc.Location = new System.Drawing.Point(20, 20);
         this.labelDesc.Name = "labelDesc";
         this.labelDesc.Size = new System.Drawing.Size(230, 60);
         this.labelDesc.TabIndex = 18;
         this.labelDesc.Text = "Description";
         // 
         // SettingsStreaming
         // 
         this.Controls.Add(this.labelDesc);
         this.Controls.Add(this.labelInfo);
         this.Controls.Add(this.comboBoxProfile);
         this.Controls.Add(this.labelProfile);
         this.Controls.Add(this.labelPort);
         this.Controls.Add(this.textBoxPort);
         this.Name = "SettingsStreaming";
         this.Size = new System.Drawing.Size(270, 250);
         this.ResumeLayout(false);
         this.PerformLayout();
      }

      private PcleLabel labelPort;
      private System.Windows.Forms.TextBox textBoxPort;
      private PcleLabel labelProfile;
      private PcleComboBox comboBoxProfile;
      private System.Windows.Forms.ToolTip toolTip;
      private System.Windows.Forms.Label labelInfo;
      private System.Windows.Forms.Label labelDesc;
      private System.ComponentModel.IContainer components;
   }
}
