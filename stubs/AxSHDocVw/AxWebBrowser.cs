// Stands in for AxSHDocVw.AxWebBrowser, the Internet Explorer ActiveX control wrapper, which Mono cannot host:
// a plain control that shows the address it was asked to navigate to.
using System.ComponentModel;
using System.Windows.Forms;

namespace AxSHDocVw
{
    public class AxWebBrowser : Control, ISupportInitialize
    {
        public AxHost.State OcxState { get; set; }

        public string LocationURL { get { return Text; } }

        public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            Text = URL;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, TextFormatFlags.WordBreak);
        }

        public void BeginInit() { }

        public void EndInit() { }
    }
}
