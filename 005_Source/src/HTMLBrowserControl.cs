using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using WELTETIX.BaseControls;

namespace WELTETIX.RALRONOR
{
  /// <summary>
  /// Summary description for HTMLBrowserControl.
  /// </summary>
  public class HtmlBrowserControl : System.Windows.Forms.UserControl
  {
    private AxSHDocVw.AxWebBrowser axWebBrowser1;
    private string m_Url;

	/// <summary>
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.Container components = null;

    public HtmlBrowserControl()
	{
		// This call is required by the Windows.Forms Designer.
		InitializeComponent();
	}

    public string Url
    {
      get
      {
        return m_Url;
      }
      set
      {
        m_Url = value;
        if(Global.MakeAbsolutePath(ref m_Url))
        {
          m_Url = "file://" + m_Url;
        }

        // Navigate takes its optional arguments by reference as objects, so they need local
        // variables: 0 for the flags and empty strings for frame, post data and headers.
        object Empty = 0;
        object strTargetFrameName = "";
        object strPostData = "";
        object strAdditionalHeaders = "";
        axWebBrowser1.Navigate(m_Url, ref Empty, ref strTargetFrameName, ref strPostData, ref strAdditionalHeaders);
      }
    }

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if( disposing )
		{
			if (components != null) 
			{
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}

	#region Component Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(HtmlBrowserControl));
      this.axWebBrowser1 = new AxSHDocVw.AxWebBrowser();
      ((System.ComponentModel.ISupportInitialize)(this.axWebBrowser1)).BeginInit();
      this.SuspendLayout();
      // 
      // axWebBrowser1
      // 
      this.axWebBrowser1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right));
      this.axWebBrowser1.Enabled = true;
      this.axWebBrowser1.Location = new System.Drawing.Point(0, 0);
      this.axWebBrowser1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axWebBrowser1.OcxState")));
      this.axWebBrowser1.Size = new System.Drawing.Size(392, 344);
      this.axWebBrowser1.TabIndex = 0;
      // 
      // HtmlBrowserControl
      // 
      this.BackColor = System.Drawing.SystemColors.Info;
      this.Controls.Add(this.axWebBrowser1);
      this.Name = "HtmlBrowserControl";
      this.Size = new System.Drawing.Size(392, 344);
      ((System.ComponentModel.ISupportInitialize)(this.axWebBrowser1)).EndInit();
      this.ResumeLayout(false);

    }
	#endregion
  }
}
