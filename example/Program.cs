/*
 * Shows the viewer control in a window: created first, added to the form, loaded once the form is
 * shown, destroyed after it closes.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace VALVAREX.Example
{
    /// <summary>
    /// A host for the viewer control: mono VALVAREX.Example.exe file.pdf [adobe]
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            VALVAREXClass pdf = new VALVAREXClass();
            pdf.CreatePDFControl(args.Contains("adobe"));

            Form form = new Form { Text = "VALVAREX", Width = 800, Height = 1000 };
            form.Controls.Add(pdf.GetPDFControl());
            // Passes the first argument, whatever it is, and null when there are none.
            form.Shown += (s, e) => pdf.LoadPDFDocument(args.FirstOrDefault());
            form.FormClosed += (s, e) => pdf.Destroy();

            Application.Run(form);
        }
    }
}
