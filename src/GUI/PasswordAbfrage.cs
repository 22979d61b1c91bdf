/*
 * Builds a fixed-size password dialog in code: OK and Abbrechen carry DialogResult OK and Cancel,
 * so under ShowDialog each closes the form, Enter and Esc press them through AcceptButton and
 * CancelButton, and the caller then reads Passwort.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VALVAREX.GUI
{
    /// <summary>
    /// Asks for the password of a protected PDF file.
    /// </summary>
    public class PasswordAbfrage : Form
    {
        private readonly TextBox textBoxPasswort;

        public PasswordAbfrage()
        {
            Label labelPasswort = new Label
            {
                Text = "Die PDF-Datei ist geschützt. Bitte geben Sie das Passwort ein:",
                Location = new Point(12, 12),
                Size = new Size(360, 20)
            };
            // UseSystemPasswordChar takes precedence over PasswordChar, so the system's mask
            // character appears, not '*'.
            textBoxPasswort = new TextBox
            {
                Location = new Point(12, 36),
                Size = new Size(360, 20),
                UseSystemPasswordChar = true,
                PasswordChar = '*'
            };
            Button buttonOK = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Location = new Point(216, 68),
                Size = new Size(75, 23)
            };
            Button buttonAbbrechen = new Button
            {
                Text = "Abbrechen",
                DialogResult = DialogResult.Cancel,
                Location = new Point(297, 68),
                Size = new Size(75, 23)
            };

            Text = "Passwort erforderlich";
            // Controls sit at fixed pixel positions within this 384 by 103 client area.
            ClientSize = new Size(384, 103);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            AcceptButton = buttonOK;
            CancelButton = buttonAbbrechen;
            Controls.AddRange(new Control[] { labelPasswort, textBoxPasswort, buttonOK, buttonAbbrechen });
        }

        /// <summary>
        /// Returns what was typed, an empty string when nothing was, and also after Abbrechen, so
        /// the caller has to check the DialogResult first.
        /// </summary>
        public string Passwort
        {
            get { return textBoxPasswort.Text; }
        }
    }
}
