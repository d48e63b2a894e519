/*
 * A child Label inside the text box serves as the hint. Its visibility is recomputed on every text
 * change, focus gain and focus loss, and whenever the hint text is set, so it never lags behind
 * the box's state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FileOnService
{
    /// <summary>
    /// A TextBox that shows WatermarkText as a grey hint while it is empty and has no focus.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        /// <summary>
        /// Sits at (1,1) inside the box with the window's background colour, so it covers the empty
        /// edit area; AutoSize fits it to the hint text.
        /// </summary>
        readonly Label hint = new Label() { AutoSize = true, ForeColor = Color.Gray, BackColor = SystemColors.Window, Location = new Point(1, 1) };

        public WatermarkTextBox()
        {
            // The label, not the box, receives clicks on the hint area, so without this the box
            // would stay unfocused.
            hint.Click += (s, e) => Focus();
            Controls.Add(hint);
        }

        public string WatermarkText
        {
            get { return hint.Text; }
            set { hint.Text = value; ShowHint(); }
        }

        private void ShowHint()
        {
            hint.Visible = TextLength == 0 && !Focused;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            ShowHint();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            ShowHint();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            ShowHint();
        }
    }
}
