using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALVAREX.Tests
{
    /// <summary>Files the tests make, and answers to the modal dialogs they meet.</summary>
    public static class TestUtil
    {
        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "valvarex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A PDF with one page (A4) for each text.</summary>
        public static string MakePdf(string path, params string[] pageTexts)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            foreach (string text in pageTexts)
            {
                var page = builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4);
                page.AddText(text, 12, new UglyToad.PdfPig.Core.PdfPoint(72, 720), font);
            }
            File.WriteAllBytes(path, builder.Build());
            return path;
        }

        /// <summary>A copy of a PDF with files attached at document level (name, content), through the iTextSharp port.</summary>
        public static string AttachFiles(string pdfIn, string pdfOut, params string[] nameAndContent)
        {
            var reader = new iTextSharp.text.pdf.PdfReader(pdfIn);
            using (var output = new FileStream(pdfOut, FileMode.Create))
            {
                var stamper = new iTextSharp.text.pdf.PdfStamper(reader, output);
                for (int i = 0; i < nameAndContent.Length; i += 2)
                {
                    stamper.AddFileAttachment(nameAndContent[i], System.Text.Encoding.UTF8.GetBytes(nameAndContent[i + 1]), nameAndContent[i], nameAndContent[i]);
                }
                stamper.Close();
            }
            return pdfOut;
        }

        /// <summary>A form: text fields name and a group adresse with ort and plz, filled, and a checkbox agb.</summary>
        public static string MakeForm(string path)
        {
            var reader = new iTextSharp.text.pdf.PdfReader(MakePdf(path + ".leer.pdf", "Formular"));
            using (var output = new FileStream(path, FileMode.Create))
            {
                var stamper = new iTextSharp.text.pdf.PdfStamper(reader, output);
                var writer = stamper.Writer;
                Func<string, string, int, iTextSharp.text.pdf.PdfFormField> text = (name, value, y) =>
                    new iTextSharp.text.pdf.TextField(writer, new iTextSharp.text.Rectangle(72, y, 300, y + 20), name) { Text = value }.GetTextField();
                stamper.AddAnnotation(text("name", "Muster", 650), 1);
                stamper.AddAnnotation(new iTextSharp.text.pdf.RadioCheckField(writer, new iTextSharp.text.Rectangle(72, 620, 90, 638), "agb", "Yes") { Checked = true }.CheckField, 1);
                var group = iTextSharp.text.pdf.PdfFormField.CreateEmpty(writer);
                group.FieldName = "adresse";
                group.AddKid(text("ort", "Berlin", 590));
                group.AddKid(text("plz", "10115", 560));
                stamper.AddAnnotation(group, 1);
                stamper.Close();
            }
            return path;
        }

        /// <summary>
        /// Runs action on the next modal form that opens on this thread (a MessageBox, PasswordAbfrage, PrintDialog ...)
        /// while the call runs, and tells whether one was met. The form is closed if action leaves it open.
        /// </summary>
        public static bool Answer<T>(Func<T> call, Action<Form> action, out T result)
        {
            var before = Application.OpenForms.Cast<Form>().ToList();
            bool met = false;
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !before.Contains(f) && f.Visible);
                    if (form == null)
                    {
                        return;
                    }
                    met = true;
                    action(form);
                    if (form.Visible)
                    {
                        form.Close();
                    }
                };
                timer.Start();
                result = call();
                timer.Stop();
            }
            return met;
        }

        public static bool Answer(Action call, Action<Form> action)
        {
            return Answer(() => { call(); return 0; }, action, out _);
        }

        /// <summary>Sets the text of the first TextBox of a form and closes it with OK.</summary>
        public static void TypeAndOk(Form form, string text)
        {
            var box = All(form).OfType<TextBox>().First();
            box.Text = text;
            form.DialogResult = DialogResult.OK;
        }

        public static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c))
                {
                    yield return d;
                }
            }
        }
    }
}
