/*
 * Base WinForms controls for the program, most of them thin wrappers that expose a control style,
 * a border or a text format. GalrozaLabel is the one that follows the theme. Its constructor
 * subscribes to Theme.GlobalInstance.ThemeChanged and Dispose unsubscribes. When the whole theme
 * or its LabelRenderer objects change, it fetches the renderer filed under (LabelRenderer,
 * ThemeItemID) and repaints. If nothing usable is filed there, it falls back to a new
 * LabelRenderer, which draws with the label's own font and colour.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WELTETIX.BaseControls.Themes;

namespace WELTETIX.BaseControls
{
   // A control drawn by a style object that the current theme holds under (RendererType, ThemeItemID).
   public interface IRendererClient
   {
      string ThemeItemID { get; set; }
      Type RendererType { get; }
      void ResetRenderer();
   }

   // How a label draws its text; a null Font or an empty ForeColor leaves the control's own.
   [ThemeType(typeof(LabelRenderer))]
   public class LabelRenderer
   {
      public Font Font { get; set; }
      public Color ForeColor { get; set; }

      public void Draw(Graphics g, Control c, Rectangle r, string text, StringFormat format)
      {
         using (Brush b = new SolidBrush(ForeColor.IsEmpty ? c.ForeColor : ForeColor))
            g.DrawString(text, Font ?? c.Font, b, r, format);
      }
   }

   public class GalrozaLabel : Control, IRendererClient
   {
      public GalrozaLabel()
      {
         // The label does all its painting in OnPaint, double-buffered. ResizeRedraw repaints the
         // whole label on a resize so the centred text moves with it. SupportsTransparentBackColor
         // must be set before BackColor becomes Transparent, or WinForms throws ArgumentException.
         SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw | ControlStyles.UserPaint
            | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
         // The label takes no focus, so tabbing and clicks pass over it.
         SetStyle(ControlStyles.Selectable, false);
         BackColor = Color.Transparent;
         // The static theme holds this handler, and so keeps the label alive, until Dispose
         // removes it.
         Theme.GlobalInstance.ThemeChanged += OnThemeChanged;
         // With the default id, a theme that files nothing under (LabelRenderer, "Default") gives
         // null here, so the label draws with a plain LabelRenderer.
         ResetRenderer();
      }

      public string ThemeItemID
      {
         get { return m_ThemeItemID; }
         // Setting null keeps the current renderer, because ResetRenderer skips a null id.
         set { m_ThemeItemID = value; ResetRenderer(); }
      }

      public Type RendererType { get { return typeof(LabelRenderer); } }

      public LabelRenderer Renderer
      {
         get { return m_Renderer; }
         // Null becomes a fresh default renderer, so m_Renderer is never null, which OnPaint
         // relies on.
         set { m_Renderer = value ?? new LabelRenderer(); Invalidate(); }
      }

      public void ResetRenderer()
      {
         // With a null id the label keeps whatever renderer it last had, even through theme
         // changes.
         if (m_ThemeItemID != null)
            Renderer = Theme.GlobalInstance.GetObject(RendererType, m_ThemeItemID) as LabelRenderer;
      }

      protected override void OnTextChanged(EventArgs e)
      {
         base.OnTextChanged(e);
         Invalidate();
      }

      protected override void OnPaint(PaintEventArgs e)
      {
         base.OnPaint(e);
         using (StringFormat f = new StringFormat())
         {
            // Only the vertical alignment is set: text sits at the left, is centred top to bottom,
            // and wraps, since no NoWrap flag is given.
            f.LineAlignment = StringAlignment.Center;
            m_Renderer.Draw(e.Graphics, this, ClientRectangle, Text, f);
         }
      }

      protected override void Dispose(bool disposing)
      {
         // This runs whether disposing is true or false, so the global theme stops holding the
         // label either way.
         Theme.GlobalInstance.ThemeChanged -= OnThemeChanged;
         base.Dispose(disposing);
      }

      private void OnThemeChanged(object sender, ThemeChangedEventArgs e)
      {
         // A null type means the whole theme was replaced, as XmlThemeManager.LoadTheme announces
         // after loading.
         if (e.Type == null || e.Type == RendererType)
            ResetRenderer();
      }

      /// <summary>
      /// "Default" matches the id XmlThemeManager gives elements that have no Name.
      /// </summary>
      private string m_ThemeItemID = "Default";
      private LabelRenderer m_Renderer = new LabelRenderer();
   }

   public class GalrozaButton : Button
   {
      public GalrozaButton()
      {
         FlatStyle = FlatStyle.Flat;
      }

      // The id the button's command goes by; the control's Name when not set.
      public string ControlID
      {
         // Setting null returns the id to the control's Name.
         get { return m_ControlID ?? Name; }
         set { m_ControlID = value; }
      }

      private string m_ControlID;
   }

   public class GalrozaPanel : Panel
   {
      public GalrozaPanel()
      {
         SetStyle(ControlStyles.SupportsTransparentBackColor, true);
      }

      public bool Selectable
      {
         get { return GetStyle(ControlStyles.Selectable); }
         set { SetStyle(ControlStyles.Selectable, value); }
      }
   }

   public class GalrozaGroupBox : GroupBox
   {
      public bool Selectable
      {
         get { return GetStyle(ControlStyles.Selectable); }
         set { SetStyle(ControlStyles.Selectable, value); }
      }
   }

   public class GalrozaScrollContainerBase : Panel
   {
      public GalrozaScrollContainerBase()
      {
         AutoScroll = true;
      }
   }

   // A scrolling container whose single-line border takes BorderColor.
   public class GalrozaScrollContainer : GalrozaScrollContainerBase
   {
      public Color BorderColor { get; set; }

      public new BorderStyle BorderStyle
      {
         get { return m_BorderStyle; }
         // A one-pixel padding keeps docked children off the border drawn in OnPaint. This hides
         // Panel's BorderStyle, so an assignment through a Panel reference bypasses it.
         set { m_BorderStyle = value; Padding = new Padding(value == BorderStyle.None ? 0 : 1); Invalidate(); }
      }

      protected override void OnPaint(PaintEventArgs e)
      {
         base.OnPaint(e);
         // DrawRectangle with a one-pixel pen covers width + 1 pixels, so a 100-pixel-wide control
         // is outlined on x 0 to 99. A zero size is skipped.
         if (m_BorderStyle != BorderStyle.None && Width > 0 && Height > 0)
            using (Pen p = new Pen(BorderColor))
               e.Graphics.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
      }

      private BorderStyle m_BorderStyle;
   }

   public class GalrozaTreeView : TreeView
   {
      public GalrozaTreeView()
      {
         BorderStyle = BorderStyle.None;
      }

      public void AddToScrollContainer(GalrozaScrollContainerBase container)
      {
         Dock = DockStyle.Fill;
         container.Controls.Add(this);
      }
   }

   // The main window of a program: a standard sizable frame, or a fixed one.
   public class GalrozaApplicationForm : Form
   {
      public GalrozaApplicationForm(bool bStandardFormStyle)
      {
         FormBorderStyle = bStandardFormStyle ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
      }

      // A size below MinimumSize grows to it, as on Windows.
      protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
      {
         // With MinimumSize 400×300, a request for 200×500 becomes 400×500. An empty MinimumSize
         // only lifts negative sizes to 0.
         base.SetBoundsCore(x, y, Math.Max(width, MinimumSize.Width), Math.Max(height, MinimumSize.Height), specified);
      }
   }

   public class PcleLabel : Label
   {
      public bool MultiLine
      {
         // A new StringFormat has no NoWrap flag, so MultiLine starts out true.
         get { return !m_Format.FormatFlags.HasFlag(StringFormatFlags.NoWrap); }
         // Only the NoWrap bit changes and the other flags are kept. Nothing is invalidated, so
         // the change shows at the next repaint.
         set { m_Format.FormatFlags = value ? m_Format.FormatFlags & ~StringFormatFlags.NoWrap : m_Format.FormatFlags | StringFormatFlags.NoWrap; }
      }

      public bool Selectable
      {
         get { return GetStyle(ControlStyles.Selectable); }
         set { SetStyle(ControlStyles.Selectable, value); }
      }

      public StringFormat StringFormat
      {
         get { return m_Format; }
         // The passed format is cloned, so later changes the caller makes to it have no effect
         // here. The getter returns the live instance.
         set { m_Format = (StringFormat)value.Clone(); Invalidate(); }
      }

      public StringTrimming Trimming
      {
         get { return m_Format.Trimming; }
         set { m_Format.Trimming = value; }
      }

      protected override void OnPaint(PaintEventArgs e)
      {
         // base.OnPaint is not called, so this replaces Label's own text drawing. A transparent
         // BackColor skips the fill and leaves the background painting as it is.
         if (BackColor != Color.Transparent)
            using (Brush b = new SolidBrush(BackColor))
               e.Graphics.FillRectangle(b, ClientRectangle);
         // A disabled label draws in GrayText.
         using (Brush b = new SolidBrush(Enabled ? ForeColor : SystemColors.GrayText))
            e.Graphics.DrawString(Text, Font, b, ClientRectangle, m_Format);
      }

      private StringFormat m_Format = new StringFormat();
   }

   public class PcleComboBox : ComboBox
   {
   }
}
