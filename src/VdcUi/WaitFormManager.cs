/*
 * Keeps at most one wait form in a static field. Setting Visible to true creates and shows a form
 * only if none exists; setting it to false disposes the form and clears the field. Setting the
 * same value twice therefore does nothing.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VdcUi
{
    /// <summary>
    /// A small modeless "please wait" window, shown while Visible is true.
    /// </summary>
    public static class WaitFormManager
    {
        static Form waitForm;

        public static bool Visible
        {
            set
            {
                if (value && waitForm == null)
                {
                    waitForm = new Form { Text = "Please wait", FormBorderStyle = FormBorderStyle.FixedDialog, ControlBox = false,
                                          ShowInTaskbar = false, StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(240, 60) };
                    waitForm.Controls.Add(new Label { Text = "Please wait...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
                    waitForm.Show();
                    // Refresh paints the label at once, so the text shows even while the caller
                    // keeps the UI thread busy.
                    waitForm.Refresh();
                }
                else if (!value && waitForm != null)
                {
                    waitForm.Dispose();
                    waitForm = null;
                }
            }
        }
    }
}
