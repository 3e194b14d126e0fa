/*
 * Three independent WinForms helpers. One is a list view that raises ItemHover only when the item
 * under the mouse changes. One redirects wheel messages to the control under the cursor, and one
 * deflates a rectangle with sizes clamped at zero.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace WELTETIX.Misc.Windows
{
    /// <summary>ListView that tells when the mouse moves onto another item.</summary>
    public class ListViewItemHover : ListView
    {
        public class ItemHoverEventArgs : EventArgs
        {
            public ItemHoverEventArgs(ListViewItem item) { Item = item; }
            public ListViewItem Item { get; private set; }
        }

        public delegate void ItemHoverEventHandler(object sender, ItemHoverEventArgs e);

        public event ItemHoverEventHandler ItemHover;
        ListViewItem m_Hovered;

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            ListViewItem item = GetItemAt(e.X, e.Y);
            // Null counts as an item, so moving from an item onto empty space raises ItemHover
            // once with a null Item.
            if (item == m_Hovered) return;
            m_Hovered = item;
            if (ItemHover != null) ItemHover(this, new ItemHoverEventArgs(item));
        }
    }
}

namespace WELTETIX.Misc.Windows.Forms
{
    /// <summary>Sends mouse-wheel messages of a form to the control under the mouse instead of the focused one.</summary>
    public class MouseMessageFilter : IMessageFilter
    {
        const int WM_MOUSEWHEEL = 0x020A;
        static readonly MethodInfo s_OnMouseWheel = typeof(Control).GetMethod("OnMouseWheel", BindingFlags.Instance | BindingFlags.NonPublic);
        readonly Form m_Form;

        public MouseMessageFilter(Form form) { m_Form = form; }

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg != WM_MOUSEWHEEL || !m_Form.ContainsFocus) return false;
            Control target = null;
            // Walks down from the form through the child under the cursor at each level and keeps
            // the deepest control found.
            for (Control c = m_Form; c != null; c = c.GetChildAtPoint(c.PointToClient(Cursor.Position))) target = c;
            // The message passes on unchanged when nothing deeper than the form is found or that
            // control already receives it.
            if (target == null || target == m_Form || target.Handle == m.HWnd) return false;
            Point p = target.PointToClient(Cursor.Position);
            // The delta is the signed high word of WParam: 0x00780000 gives 120 and 0xFF880000
            // gives -120. Returning true consumes the original message.
            s_OnMouseWheel.Invoke(target, new object[] { new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, (short)((long)m.WParam >> 16)) });
            return true;
        }
    }
}

namespace WELTETIX.Misc.Drawing
{
    public static class DrawingHelper
    {
        /// <summary>The rectangle shrunk by the given margins.</summary>
        public static Rectangle Deflate(Rectangle r, int left, int top, int right, int bottom)
        {
            // Width and height stop at zero: a 10-wide rectangle with left 8 and right 5 keeps X+8
            // and gets width 0.
            return new Rectangle(r.X + left, r.Y + top, Math.Max(0, r.Width - left - right), Math.Max(0, r.Height - top - bottom));
        }
    }
}
