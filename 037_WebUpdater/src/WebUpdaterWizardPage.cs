/*
 * Builds a fixed-size wizard page frame in code: a white header with a title and text, a footer
 * line, and Back, Next and Cancel buttons at fixed pixel positions. A Next or Cancel click first
 * asks that event's subscribers, and only if all of them agree does it set the hosting form's
 * DialogResult, which ends a modal step. Back asks no one and returns Retry.
 */
using System.Drawing;
using System.Windows.Forms;

namespace WebUpdater
{
    /// <summary>Frame of a wizard step: header title and text, footer text, Back/Next/Cancel closing the parent form.</summary>
    public class WebUpdaterWizardPage : UserControl
    {
        public event CanProceedHandler Next;
        public event CanProceedHandler Cancel;

        readonly Label textTitle = new Label(), textHeader = new Label(), textFooter = new Label();
        readonly Button btnBack = new Button(), btnNext = new Button(), btnCancel = new Button();

        public WebUpdaterWizardPage()
        {
            Size = new Size(608, 376);
            var header = new Panel { BackColor = Color.White, Bounds = new Rectangle(0, 0, 608, 72) };
            textTitle.SetBounds(16, 10, 576, 20);
            textTitle.Font = new Font("Tahoma", 10F, FontStyle.Bold);
            textHeader.SetBounds(32, 34, 560, 34);
            header.Controls.AddRange(new Control[] { textTitle, textHeader });
            textFooter.SetBounds(16, 288, 576, 18);
            var line = new GroupBox { Bounds = new Rectangle(0, 306, 608, 4) };
            AddButton(btnBack, "btnBack", "< &Back", 328, DialogResult.Retry, null);
            // The lambda reads the event field at click time, so subscribers added after
            // construction are still asked.
            AddButton(btnNext, "btnNext", "&Next >", 416, DialogResult.OK, () => Next);
            AddButton(btnCancel, "btnCancel", "Cancel", 512, DialogResult.Cancel, () => Cancel);
            Controls.AddRange(new Control[] { header, textFooter, line });
        }

        void AddButton(Button button, string name, string text, int x, DialogResult result, System.Func<CanProceedHandler> handler)
        {
            button.Name = name;
            button.Text = text;
            // All three buttons sit on the same row at y 326, each 84 by 26 pixels.
            button.SetBounds(x, 326, 84, 26);
            button.Click += delegate
            {
                CanProceedHandler h = handler == null ? null : handler();
                if (h != null)
                    foreach (CanProceedHandler one in h.GetInvocationList())
                        if (!one()) return;
                Form form = FindForm();
                // Nothing happens when the page is not on a form; setting DialogResult closes a
                // form shown modally.
                if (form != null) form.DialogResult = result;
            };
            Controls.Add(button);
        }

        public void SetHeaderTitle(string text) { textTitle.Text = text; }
        public void SetHeaderText(string text) { textHeader.Text = text; }
        public void FooterTextForPage(string text) { textFooter.Text = text; }
        public void EnableBackButton(bool value) { btnBack.Enabled = value; }
        public void EnableCancelButton(bool value) { btnCancel.Enabled = value; }
        public void ShowNextButton(bool value) { btnNext.Visible = value; }

        /// <summary>Enabling Next also shows it again (the install page hides it until the installer has finished).</summary>
        public void EnableNextButton(bool value)
        {
            btnNext.Enabled = value;
            // Disabling leaves visibility unchanged, so Next only becomes hidden through
            // ShowNextButton.
            if (value) btnNext.Visible = true;
        }
    }
}
