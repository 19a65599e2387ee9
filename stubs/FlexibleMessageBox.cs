// Stand-in for the FlexibleMessageBox component: a plain message box form with its text, an icon
// and up to three buttons, sized to the text.
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace FlexibleMessageBoxNS
{
    public static class FlexibleMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            using (FlexibleMessageBoxForm form = new FlexibleMessageBoxForm())
            {
                form.SetDialogButtons(buttons, MessageBoxDefaultButton.Button1, true);
                form.CaptionText = caption;
                form.MessageText = text;
                form.SetDialogIcon(icon);
                form.RecalculateDialogSizes();
                return form.ShowDialog();
            }
        }
    }

    public class FlexibleMessageBoxForm : Form
    {
        public Button button1 = new Button(), button2 = new Button(), button3 = new Button();
        Label messageLabel = new Label { AutoSize = true, MaximumSize = new Size(600, 0), Location = new Point(60, 16) };
        PictureBox iconBox = new PictureBox { Size = new Size(32, 32), Location = new Point(16, 16) };
        int buttonCount;

        public FlexibleMessageBoxForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.AddRange(new Control[] { iconBox, messageLabel, button1, button2, button3 });
        }

        public string CaptionText { get { return Text; } set { Text = value; } }
        public string MessageText { get { return messageLabel.Text; } set { messageLabel.Text = value; } }

        /// <summary>
        /// Shows the buttons that the set names, each closing the form with its DialogResult.
        /// Without the close box (showControlBox false) only a button closes it.
        /// </summary>
        public void SetDialogButtons(MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton, bool showControlBox)
        {
            DialogResult[] results;
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: results = new[] { DialogResult.OK, DialogResult.Cancel }; break;
                case MessageBoxButtons.AbortRetryIgnore: results = new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore }; break;
                case MessageBoxButtons.YesNoCancel: results = new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }; break;
                case MessageBoxButtons.YesNo: results = new[] { DialogResult.Yes, DialogResult.No }; break;
                case MessageBoxButtons.RetryCancel: results = new[] { DialogResult.Retry, DialogResult.Cancel }; break;
                default: results = new[] { DialogResult.OK }; break;
            }

            Button[] all = { button1, button2, button3 };
            buttonCount = results.Length;
            for (int i = 0; i < all.Length; i++)
            {
                all[i].Visible = i < results.Length;
                if (i < results.Length)
                {
                    all[i].DialogResult = results[i];
                    all[i].Text = "&" + results[i];
                    if (results[i] == DialogResult.Cancel)
                        CancelButton = all[i];
                }
            }
            int index = defaultButton == MessageBoxDefaultButton.Button3 ? 2 : defaultButton == MessageBoxDefaultButton.Button2 ? 1 : 0;
            AcceptButton = all[System.Math.Min(index, results.Length - 1)];
            ControlBox = showControlBox;
        }

        public void SetDialogIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Exclamation: iconBox.Image = SystemIcons.Warning.ToBitmap(); break;
                case MessageBoxIcon.Error: iconBox.Image = SystemIcons.Error.ToBitmap(); break;
                case MessageBoxIcon.Question: iconBox.Image = SystemIcons.Question.ToBitmap(); break;
                case MessageBoxIcon.Information: iconBox.Image = SystemIcons.Information.ToBitmap(); break;
                default: iconBox.Image = null; break;
            }
        }

        /// <summary>
        /// Fits the form to the text and lines the visible buttons up below it, on the right.
        /// </summary>
        public void RecalculateDialogSizes()
        {
            Size text = messageLabel.GetPreferredSize(messageLabel.MaximumSize);
            int width = System.Math.Max(messageLabel.Left + text.Width, 330) + 16, top = System.Math.Max(text.Height, iconBox.Height) + 32, right = width - 12;
            foreach (Button button in new[] { button1, button2, button3 }.Take(buttonCount).Reverse())
            {
                button.SetBounds(right - 100, top, 100, 26);
                right -= 108;
            }
            ClientSize = new Size(width, top + 38);
        }

        /// <summary>
        /// Centres the form on its owner, or on the screen without one.
        /// </summary>
        public void SetDialogStartPosition(Control owner)
        {
            if (owner == null)
                return;
            StartPosition = FormStartPosition.Manual;
            Rectangle bounds = owner.RectangleToScreen(owner.ClientRectangle);
            Location = new Point(bounds.Left + (bounds.Width - Width) / 2, bounds.Top + (bounds.Height - Height) / 2);
        }
    }
}
