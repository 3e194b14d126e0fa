/*
 * Builds the settings and wizard dialogs from one form class. CreateInstance picks a layout by
 * name, and each factory adds a SettingsControl and a row of named buttons. OnControlAdded
 * recognizes those children by Name, stores them and attaches their Click handlers. Once the
 * handle exists, selection changes reported by the settings manager refresh the button states. OK
 * and Finish apply and then close, Cancel cancels and then closes, Apply only applies, and Back
 * and Next move the selected index within its bounds.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using WELTETIX.BaseControls;
using WELTETIX.Misc.Windows.Forms;

namespace WELTETIX.RALRONOR
{
  public enum TreeMode
  {
    Collapsed,
    Expanded,
    None,
    /// <summary>
    /// Collapse is an alias that shares the value of Collapsed, so the two compare equal.
    /// </summary>
    Collapse = Collapsed
  }

  /// <summary>
  /// Summary description for SettingsForm.
  /// </summary>
  public class SettingsForm : GalrozaApplicationForm
	{
    private Control m_btnOk;
    private Control m_btnApply;
    private Control m_btnCancel;
    private Control m_btnReset;
    private Control m_btnBack;
    private Control m_btnNext;
    private Control m_btnFinish;
    private Control m_btnHelp;
    private SettingsControl m_SettingsControl;
    private MouseMessageFilter m_mmf;
    private bool m_bHasHelpButton;
    private CaptionControl m_CaptionControl;

    /// <summary>
    /// A child named with CaptionId that copies every change of its own Text into the owning form's
    /// title, so setting this control's text retitles the window.
    /// </summary>
    internal class CaptionControl : Control
    {
      SettingsForm m_Form;

      public CaptionControl(SettingsForm form)
      {
        m_Form = form;
        Name = SettingsForm.CaptionId;
        Visible = true;
      }

      protected override void OnTextChanged(EventArgs e)
      {
        m_Form.Text = this.Text;
      }
    }

    /// <summary>
    /// Private: forms come only from the static factories, which add the body control and buttons
    /// after this runs. The mouse message filter registered here stays in the application's filter
    /// list until Dispose removes it.
    /// </summary>
    private SettingsForm(string name, string text, bool bStandardFormStyle, bool bHasHelpButton)
      :base(bStandardFormStyle)
    {
      m_bHasHelpButton = bHasHelpButton;
      m_mmf = new MouseMessageFilter(this);
      Application.AddMessageFilter(m_mmf);

      m_CaptionControl = new CaptionControl(this);
      Controls.Add(m_CaptionControl);

      Name = name;
      Text = text;
      BackColor = Color.FromArgb(202, 202, 204);

			string IconFileName = "RALRONOR.ico";
			// The icon path is relative, so it is looked up in the current working directory; when
			// the file is absent the default icon stays.
			if(File.Exists(IconFileName))
				Icon = new Icon(IconFileName);

      Size = new Size(640, 480);
      MinimumSize = new Size(440, 240);
      if (bStandardFormStyle)
        SizeGripStyle = SizeGripStyle.Show;

      MinimizeBox = true;
      MaximizeBox = true;
      ControlBox = true;
    }

    protected override void Dispose(bool disposing)
    {
      // Removing the filter ends the application's reference to this form; setting the field to
      // null makes a second Dispose skip this step.
      if (disposing && m_mmf != null)
      {
        Application.RemoveMessageFilter(m_mmf);
        m_mmf = null;
      }
      base.Dispose (disposing);
    }

    public SettingsControl SettingsControl
    {
      get
      {
        return m_SettingsControl;
      }
    }

    public static string HelpFileName
    {
      get
      {
        return Translation.TString.Translate("RALRONOR.HelpFile");
      }
    }

    public static string CaptionId
    {
      get
      {
        return "RALRONOR.Title";
      }
    }

    /// <summary>
    /// Same as asking CreateInstance for "Settings" without a Help button.
    /// </summary>
    public static SettingsForm CreateInstance(bool bStandardFormStyle)
    {
      return CreateSettingsForm(bStandardFormStyle, false);
    }

    /// <summary>
    /// The name match is exact and case-sensitive; any name other than the five listed returns
    /// null.
    /// </summary>
    public static SettingsForm CreateInstance(string strResourceName, bool bStandardFormStyle, bool bHasHelpButton)
    {
      switch (strResourceName)
      {
        case "Settings":
          return CreateSettingsForm(bStandardFormStyle, bHasHelpButton);

        case "SettingsNC":
          return CreateSettingsNCForm(bStandardFormStyle, bHasHelpButton);

        case "Wizard":
          return CreateWizardForm(bStandardFormStyle, bHasHelpButton);

        case "WizardNT":
          return CreateWizardNTForm(bStandardFormStyle, bHasHelpButton);

        case "WizardNTNC":
          return CreateWizardNTNCForm(bStandardFormStyle, bHasHelpButton);
      }
      return null;
    }

    /// <summary>
    /// x and y are offsets from the display rectangle's origin; each button is 126 by 29 and
    /// anchored bottom-right so it keeps its distance from that corner when the form is resized.
    /// </summary>
    private GalrozaButton CreateButton(string name, string text,
      int x, int y)
    {
      GalrozaButton button = new GalrozaButton();
      button.Name = name;
      button.Text = text;
      Rectangle Inset = DisplayRectangle;
      button.Location = new Point(x + Inset.Left, y + Inset.Top);
      button.Size = new Size(126, 29);
      button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      return button;
    }

    /// <summary>
    /// At 4,10 with size 620 by 390, the body spans the form width above the button row at y = 410.
    /// OnControlAdded stores it only when its Name is "SettingsControl", and this method does not
    /// set the name.
    /// </summary>
    private SettingsControl CreateSettingsControl()
    {
      // body of dialog
      SettingsControl SettingsControl = new SettingsControl();
      SettingsControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom
        | AnchorStyles.Left | AnchorStyles.Right;
      Rectangle Inset = DisplayRectangle;
      SettingsControl.Location = new Point(4 + Inset.Left, 10 + Inset.Top);
      SettingsControl.Size = new Size(620, 390);

      return SettingsControl;
    }

    private static SettingsForm CreateSettingsForm(bool bStandardFormStyle, bool bHasHelpButton)
    {
      SettingsForm form = new SettingsForm("Settings", "Elreno Startup and Setup Tool",
        bStandardFormStyle, bHasHelpButton);
      form.Controls.Add(form.CreateSettingsControl());
      form.AddButtons();
      return form;
    }

    private static SettingsForm CreateSettingsNCForm(bool bStandardFormStyle, bool bHasHelpButton)
    {
      SettingsForm form = new SettingsForm("SettingsNC", "Elreno Startup and Setup Tool",
        bStandardFormStyle, bHasHelpButton);
      form.Controls.Add(form.CreateSettingsControl());
      // SettingsControl reads the field that OnControlAdded filled during the preceding
      // Controls.Add, so that Add must come first.
      form.SettingsControl.CaptionPanelVisible = false;
      form.AddButtons();
      return form;
    }

    private void AddButtons()
    {
      // Buttons are placed right to left, each 140 left of the previous one: without Help, Apply
      // is at 500, Cancel at 360 and OK at 220; with Help, Help takes 500 and the others each move
      // 140 further left.
      int x = 640;
      if(m_bHasHelpButton)
      {
        Controls.Add(CreateButton("Help",  "&Help", x -= 140, 410));
      }
      Controls.Add(CreateButton("Apply", "&Apply", x -= 140, 410));
      Controls.Add(CreateButton("Cancel", "Cancel", x -= 140, 410));
      Controls.Add(CreateButton("Ok",     "OK", x -= 140, 410));
    }

    /// <summary>
    /// The same right-to-left layout: without Help, Cancel is at 500, Finish at 360, Next at 220
    /// and Back at 80. No factory adds a Reset button, so m_btnReset is set only if a child named
    /// "Reset" is added some other way.
    /// </summary>
    private void AddWizardButtons()
    {
      int x = 640;
      if(m_bHasHelpButton)
      {
        Controls.Add(CreateButton("Help",   "&Help", x -= 140, 410));
      }
      Controls.Add(CreateButton("Cancel", "&Cancel", x -= 140, 410));
      Controls.Add(CreateButton("Finish", "&Finish", x -= 140, 410));
      Controls.Add(CreateButton("Next",   "&Next",   x -= 140, 410));
      Controls.Add(CreateButton("Back",   "&Back",   x -= 140, 410));
    }

    private static SettingsForm CreateWizardForm(bool bStandardFormStyle, bool bHasHelpButton)
    {
      SettingsForm form = new SettingsForm("Wizard", "Elreno Quick Start Assistant",
        bStandardFormStyle, bHasHelpButton);
      form.Controls.Add(form.CreateSettingsControl());
      form.AddWizardButtons();
      return form;
    }

    private static SettingsForm CreateWizardNTForm(bool bStandardFormStyle, bool bHasHelpButton)
    {
      SettingsForm form = new SettingsForm("WizardNT", "Elreno Quick Start Assistant",
        bStandardFormStyle, bHasHelpButton);
      SettingsControl control = form.CreateSettingsControl();
      form.Controls.Add(control);
      // Here the tree view is both disabled and hidden, so pages change only through Back and
      // Next.
      control.TreeViewEnabled = false;
      control.TreeViewVisible = false;
      form.AddWizardButtons();
      return form;
    }

    private static SettingsForm CreateWizardNTNCForm(bool bStandardFormStyle, bool bHasHelpButton)
    {
      SettingsForm form = new SettingsForm("WizardNTNC", "Elreno Quick Start Assistant",
        bStandardFormStyle, bHasHelpButton);
      SettingsControl control = form.CreateSettingsControl();
      form.Controls.Add(control);
      control.CaptionPanelVisible = false;
      control.TreeViewEnabled = false;
      control.TreeViewVisible = false;
      form.AddWizardButtons();
      return form;
    }

    /// <summary>
    /// Children are matched by Name alone, whatever their type. A second control with the same name
    /// replaces the stored field while the earlier one keeps its Click handler.
    /// </summary>
    protected override void OnControlAdded(ControlEventArgs e)
    {
      base.OnControlAdded(e);
      switch(e.Control.Name)
      {
        case "Ok":
          m_btnOk = e.Control;
          m_btnOk.Click += new EventHandler(m_btnOk_Click);
          break;

        case "Cancel":
          m_btnCancel = e.Control;
          m_btnCancel.Click += new EventHandler(m_btnCancel_Click);
          break;

        case "Apply":
          m_btnApply = e.Control;
          m_btnApply.Click += new EventHandler(m_btnApply_Click);
          break;

        case "Reset":
          m_btnReset = e.Control;
          m_btnReset.Click += new EventHandler(m_btnReset_Click);
          break;

        case "Back":
          m_btnBack = e.Control;
          m_btnBack.Click += new EventHandler(m_btnBack_Click);
          break;

        case "Next":
          m_btnNext = e.Control;
          m_btnNext.Click += new EventHandler(m_btnNext_Click);
          break;

        case "Finish":
          m_btnFinish = e.Control;
          m_btnFinish.Click += new EventHandler(m_btnFinish_Click);
          break;

        case "Help":
          m_btnHelp = e.Control;
          m_btnHelp.Click += new EventHandler(m_btnHelp_Click);
          break;

        case "SettingsControl":
          m_SettingsControl = (SettingsControl) e.Control;
          break;
      }
    }

    /// <summary>
    /// Requires m_SettingsControl to be set before the handle is created. Button states keep their
    /// initial values until the first Selected event.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e)
    {
      base.OnHandleCreated(e);
      m_SettingsControl.SettingsManager.Selected +=
        new SettingsEventHandler(OnSelected);
    }

    private void m_btnOk_Click(object sender, System.EventArgs e)
    {
      // Each handler returns unless its button exists, is enabled and is visible, so a hidden OK
      // or Finish does nothing even when its Click is raised.
      if(m_btnOk == null || !m_btnOk.Enabled || !m_btnOk.Visible)
        return;

      Save();
      CloseApplication();
    }

    private void m_btnFinish_Click(object sender, System.EventArgs e)
    {
      if(m_btnFinish == null || !m_btnFinish.Enabled || !m_btnFinish.Visible)
        return;

      Save();
      CloseApplication();
    }

    private void m_btnCancel_Click(object sender, System.EventArgs e)
    {
      if(m_btnCancel == null || !m_btnCancel.Enabled || !m_btnCancel.Visible)
        return;

      // The manager is cancelled only when it also implements ISettings; the form closes either
      // way.
      ISettings so = m_SettingsControl.SettingsManager as ISettings;
      if (so != null)
      {
        so.Cancel();
      }
      CloseApplication();
    }

    private void m_btnApply_Click(object sender, System.EventArgs e)
    {
      if(m_btnApply == null || !m_btnApply.Enabled || !m_btnApply.Visible)
        return;

      Save();
    }

    private void m_btnReset_Click(object sender, System.EventArgs e)
    {
      if(m_btnReset == null || !m_btnReset.Enabled || !m_btnReset.Visible)
        return;

      ISettings so = m_SettingsControl.SettingsManager as ISettings;
      // Reset runs only when the manager implements ISettings and reports HasReset.
      if (so != null && so.HasReset)
      {
        so.Reset();
      }
    }

    private void m_btnBack_Click(object sender, System.EventArgs e)
    {
      if(m_btnBack == null || !m_btnBack.Enabled || !m_btnBack.Visible)
        return;

      ISettingsManager sm = m_SettingsControl.SettingsManager;
      if (sm != null)
      {
        int index = sm.SelectedIndex;
        // Back stops at the first page: at index 0 nothing changes, and at index 3 it moves to 2.
        if (index >0)
        {
          sm.SelectedIndex = index-1;
        }
      }
    }

    private void m_btnNext_Click(object sender, System.EventArgs e)
    {
      if(m_btnNext == null || !m_btnNext.Enabled || !m_btnNext.Visible)
        return;

      ISettingsManager sm = m_SettingsControl.SettingsManager;
      if (sm != null)
      {
        int index = sm.SelectedIndex;
        // Next stops at the last page: with Count 5, index 4 does nothing and index 3 moves to 4;
        // with Count 0 the test is index < -1, which never holds.
        if (index < sm.Count-1)
        {
          sm.SelectedIndex = index+1;
        }
      }
    }

    private void m_btnHelp_Click(object sender, System.EventArgs e)
    {
      string FileName = HelpFileName;
      // The file name comes from the translation lookup; nothing happens when it is null or names
      // no existing file.
      if(FileName != null && File.Exists(FileName))
        Help.ShowHelp(this, FileName);
    }

    private void OnSelected(object sender, object SelectedObject)
    {
      UpdateButtonStates();
    }

    private void Save()
    {
      ISettings so = m_SettingsControl.SettingsManager as ISettings;
      // Apply is called only when the manager reports HasApply, so OK and Finish still close
      // without saving when it is false.
      if (so != null && so.HasApply)
      {
        so.Apply();
      }
    }

    /// <summary>
    /// Closes the form at the top of the parent chain. Any exception from the cast or the Close
    /// call is swallowed, and then the click simply does nothing.
    /// </summary>
    private void CloseApplication()
    {
      try
      {
        ((Form) TopLevelControl).Close();
      }
      catch
      {
      }
    }

    private void UpdateButtonStates()
    {
      // These defaults hold when there is no manager or it lacks ISettings: only Cancel is
      // enabled, while Apply, Reset, Back and Next are off.
      bool bApply = false;
      bool bCancel = true;
      bool bReset = false;
      bool bBack = false;
      bool bNext = false;

      if(m_SettingsControl != null)
      {
        ISettingsManager sm = m_SettingsControl.SettingsManager;
        if (sm != null)
        {
          int index = sm.SelectedIndex;
          if (index > 0)
          {
            bBack = true;
          }
          // Example: with Count 3, index 0 gives Back off and Next on, and index 2 gives Back on
          // and Next off.
          if (index < sm.Count-1)
          {
            bNext = true;
          }
          ISettings so = sm as ISettings;
          if(so != null)
          {
            bApply = so.HasApply;
            bCancel = so.HasCancel;
            bReset = so.HasReset;
          }
        }
        // None of the buttons are touched while m_SettingsControl is null; each button that was
        // never added stays null and is skipped.
        if(m_btnApply != null)
          m_btnApply.Enabled = bApply;
        if(m_btnCancel != null)
          m_btnCancel.Enabled = bCancel;
        if(m_btnReset != null)
          m_btnReset.Enabled = bReset;
        if(m_btnBack != null)
          m_btnBack.Enabled = bBack;
        // Next is controlled by visibility, not by its enabled state, and only in layouts that
        // have a Next button. Before the last page Next shows while OK and Finish hide, and on the
        // last page they swap, so Finish appears only there.
        if(m_btnNext != null)
        {
          m_btnNext.Visible = bNext;
          if(m_btnOk != null)
            m_btnOk.Visible = !bNext;
          if(m_btnFinish != null)
            m_btnFinish.Visible = !bNext;
        }
      }
    }
	}
}
