/*
 * Shows a small window with a title, one prompt line, a single text box and OK and Hủy buttons
 * laid out in a three-row table. Each button carries a DialogResult, so clicking it closes a modal
 * form with that result. The caller checks that result and then reads Value.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BelbeVan.Helps
{
    /// <summary>
    /// Hộp thoại nhỏ: một dòng nhắc và một ô nhập; Value là nội dung đã nhập.
    /// </summary>
    public sealed class InputBox : Form
    {
        private readonly TextBox _text = new() { Dock = DockStyle.Fill };

        /// <summary>
        /// The table is given three rows with one control per row: the prompt label in row 0, the
        /// text box in row 1 and the button strip in row 2.
        /// </summary>
        public InputBox(string prompt)
        {
            Text = "BelbeVan";
            Width = 460;
            Height = 160;
            StartPosition = FormStartPosition.CenterScreen;
            Font = SystemFonts.MessageBoxFont;
            MinimizeBox = false;
            MaximizeBox = false;

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, AutoSize = true };
            var cancel = new Button { Text = "Hủy", DialogResult = DialogResult.Cancel, AutoSize = true };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            // The flow runs right to left, so the first button added (Hủy) sits at the right edge
            // and OK lands just to its left.
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);

            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, Padding = new Padding(12) };
            table.Controls.Add(new Label { Text = prompt, AutoSize = true }, 0, 0);
            table.Controls.Add(_text, 0, 1);
            table.Controls.Add(buttons, 0, 2);
            Controls.Add(table);

            // These two lines make Enter act like clicking OK and Escape act like clicking Hủy.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// This returns the typed text whichever button closed the form, so it does not show
        /// whether the user cancelled.
        /// </summary>
        public string Value => _text.Text;
    }
}
