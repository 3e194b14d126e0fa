/*
 * Draws an optional image at the panel's top-left corner and hosts a label for the text, which
 * Text reads and writes directly. Assigning Image recomputes the label bounds from the current
 * client rectangle, deflated by the image width plus 8 as the first of four amounts.
 */
using System.Drawing;
using System.Windows.Forms;

using WELTETIX.Misc.Drawing;
using WELTETIX.BaseControls;

namespace WELTETIX.RALRONOR
{
	/// <summary>
	/// Summary description for CaptionPanel.
	/// </summary>
  public class CaptionPanel : GalrozaPanel
  {
    Image m_Image;
    GalrozaLabel m_Label = new GalrozaLabel();

    public CaptionPanel()
    {
      m_Label.ThemeItemID = null;
      this.Controls.Add(m_Label);
      // The label bounds are set here and again only when Image is assigned, so they follow the
      // client rectangle as it is at those two moments.
      m_Label.Bounds = ClientRectangle;
    }

    public Image Image
    {
      get
      {
        return m_Image;
      }
      set
      {
        m_Image = value;
        SetLabelRect();
      }
    }

    public override string Text
    {
      get
      {
        return m_Label.Text;
      }
      set
      {
        m_Label.Text = value;
      }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      Graphics g = e.Graphics;
      if (m_Image != null)
      {
        g.DrawImageUnscaled(m_Image, 0, 0);
      }
    }

    private void SetLabelRect()
    {
      if (m_Image == null)
      {
        m_Label.Bounds = ClientRectangle;
        return;
      }
      // Example: a 32-pixel-wide image gives a first deflate amount of 40.
      m_Label.Bounds = DrawingHelper.Deflate(ClientRectangle,
        m_Image.Width+8, 0, 0, 0);
    }

    internal GalrozaLabel Label
    {
      get
      {
        return m_Label;
      }
    }
  }
}
