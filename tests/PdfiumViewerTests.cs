/*
 * Tests printing, the viewer control hosted in a WinForms form, password removal, page counts and
 * page images. Dialogs raised by the library are handled through TestUtil.Answer handlers, which
 * click a button, type a password or read the form's title. Printing is checked by waiting for the
 * cups-pdf printer to write a PDF under ~/PDF and counting its pages with PdfPig. Viewer tests
 * call Destroy at the end, which is expected to leave GetPDFControl returning null.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace VALVAREX.Tests
{
    /// <summary>Printing, the viewer, password removal, page counts, images (PdfiumViewer stand-in).</summary>
    public class PdfiumViewerTests
    {
        private readonly string dir = TestUtil.NewDir();

        private static int Pages(string pdf)
        {
            using (var doc = UglyToad.PdfPig.PdfDocument.Open(pdf))
            {
                return doc.NumberOfPages;
            }
        }

        /// <summary>enc.pdf: passwords owner, user; no texts: no PDF.</summary>
        private string Make(string name, params string[] texts)
        {
            // The file starts as plain text, so a call with no texts leaves something that is not
            // a PDF. A call with texts overwrites it with a real PDF.
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, "kein PDF");
            if (texts.Length > 0)
            {
                TestUtil.MakePdf(path, texts);
                // Because of the ||, only the file named enc.pdf is encrypted, and it must encrypt
                // successfully.
                Assert.True(name != "enc.pdf" || VALVAREXClass.EncryptPDF(path, "owner", "user"));
            }
            return path;
        }

        private static void Click(Form form, string text)
        {
            // Searches the whole control tree of the form and clicks the first button with exactly
            // that text.
            TestUtil.All(form).OfType<Button>().First(b => b.Text == text).PerformClick();
        }

        /// <summary>The pages that print makes the cups-pdf printer write to ~/PDF (0 after 60 s).</summary>
        private static int PrintedPages(Action print)
        {
            string output = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            // Set one second back, so a file stamped in the same second still counts as newer.
            DateTime start = DateTime.Now.AddSeconds(-1);
            print();
            // Polls 120 times every 500 ms, which gives 60 s. A file counts only once it ends with
            // %%EOF, meaning it has been fully written.
            for (int i = 0; i < 120; i++)
            {
                Thread.Sleep(500);
                string file = Directory.GetFiles(output, "*.pdf").FirstOrDefault(f => File.GetLastWriteTime(f) > start);
                if (file != null && File.ReadAllText(file).TrimEnd().EndsWith("%%EOF"))
                {
                    int pages = Pages(file);
                    // Deleted after counting, so a later call does not pick up this file again.
                    File.Delete(file);
                    return pages;
                }
            }
            return 0;
        }

        private static VALVAREXClass ShowViewer(Form form, string file)
        {
            var pdf = new VALVAREXClass();
            // false requests the non-Adobe viewer. The form is shown before the document is
            // loaded.
            pdf.CreatePDFControl(false);
            form.Controls.Add(pdf.GetPDFControl());
            form.Show();
            pdf.LoadPDFDocument(file);
            return pdf;
        }

        [Fact]
        public void PrintPDF_PrintsAllPages()
        {
            string pdf = Make("a.pdf", "P1", "P2", "P3");

            // Confirms the print dialog with OK, and all 3 pages must be printed.
            Assert.Equal(3, PrintedPages(() => Assert.True(TestUtil.Answer(() => VALVAREXClass.PrintPDF(pdf, null), f => Click(f, "OK")))));
        }

        [Fact]
        public void Viewer_LoadsWithPassword_TellsOfABrokenFile_Clears()
        {
            string plain = Make("a.pdf", "A1", "A2");
            string enc = Make("enc.pdf", "E1");
            string bad = Make("bad.pdf");
            using (var form = new Form())
            {
                VALVAREXClass pdf = ShowViewer(form, plain);
                Assert.Equal(2, pdf.GetPageCount());

                // Loading the encrypted file raises a password prompt, which is answered with the
                // user password.
                Assert.True(TestUtil.Answer(() => pdf.LoadPDFDocument(enc), f => TestUtil.TypeAndOk(f, "user")));
                Assert.Equal(1, pdf.GetPageCount());

                string title = null;
                // A broken file raises a form with this title and leaves no pages loaded.
                Assert.True(TestUtil.Answer(() => pdf.LoadPDFDocument(bad), f => title = f.Text));
                Assert.Equal("Datei ist defekt oder keine PDF-Datei", title);
                Assert.Equal(0, pdf.GetPageCount());

                pdf.LoadPDFDocument(plain);
                // An empty path unloads the current document, so the page count drops to 0.
                pdf.LoadPDFDocument("");
                Assert.Equal(0, pdf.GetPageCount());

                pdf.Destroy();
                Assert.Null(pdf.GetPDFControl());
            }
        }

        [Fact]
        public void Viewer_AdobeControlShowsInAForm()
        {
            using (var form = new Form())
            {
                var pdf = new VALVAREXClass();
                // true requests the Adobe control, which IsAdobePDFControl then reports.
                pdf.CreatePDFControl(true);
                form.Controls.Add(pdf.GetPDFControl());
                form.Show();
                pdf.LoadPDFDocument(Make("a.pdf", "A1"));
                Assert.True(pdf.IsAdobePDFControl);
                Assert.Equal(1, pdf.GetPageCount());

                pdf.Destroy();
                Assert.Null(pdf.GetPDFControl());
            }
        }

        [Fact]
        public void Viewer_ZoomsRotatesTurnsPages()
        {
            using (var form = new Form { Width = 400, Height = 300 })
            {
                VALVAREXClass pdf = ShowViewer(form, Make("a.pdf", "Z1", "Z2", "Z3"));
                PictureBox picture = TestUtil.All(pdf.GetPDFControl()).OfType<PictureBox>().Single();
                // The size of the rendered page at the start. Page numbers start at 1.
                Assert.Equal(new Size(793, 1122), picture.Image.Size);
                Assert.Equal(1, pdf.GetCurrentPage());
                pdf.SetCurrentPage(3);
                Assert.Equal(3, pdf.GetCurrentPage());

                pdf.ZoomIn();
                // ZoomIn enlarges the image by about a quarter, and ZoomOut returns it to the base
                // size.
                Assert.Equal(new Size(991, 1403), picture.Image.Size);
                pdf.ZoomOut();
                pdf.RotateRight();
                // RotateRight swaps width and height.
                Assert.Equal(new Size(1122, 793), picture.Image.Size);
                pdf.RotateLeft();
                pdf.RotateLeft();
                // Two left turns from 90° leave the page in landscape again. ZoomFit must then fit
                // the image inside the client area and reach it, within 1 pixel, on at least one
                // side.
                pdf.ZoomFit();
                Size view = pdf.GetPDFControl().ClientSize, image = picture.Image.Size;
                Assert.True(image.Width > image.Height && image.Width <= view.Width && image.Height <= view.Height
                    && (image.Width >= view.Width - 1 || image.Height >= view.Height - 1));
                pdf.Destroy();
            }
        }

        [Fact]
        public void Viewer_PrintsChosenPages_Saves()
        {
            string saved = Path.Combine(dir, "saved.pdf");
            using (var form = new Form())
            {
                VALVAREXClass pdf = ShowViewer(form, Make("a.pdf", "D1", "D2", "D3"));

                Assert.Equal(2, PrintedPages(() => Assert.True(TestUtil.Answer(pdf.PrintPDFDocument, f =>
                {
                    // "&" marks the mnemonic letter in the radio button's text. The two range
                    // boxes are the text boxes inside a GroupBox: from 2 to 3.
                    TestUtil.All(f).OfType<RadioButton>().First(r => r.Text == "Pa&ges").Checked = true;
                    TextBox[] range = TestUtil.All(f).OfType<TextBox>().Where(t => t.Parent is GroupBox).ToArray();
                    range[0].Text = "2";
                    range[1].Text = "3";
                    Click(f, "OK");
                }))));

                Assert.True(TestUtil.Answer(pdf.SavePDFDocument, f =>
                {
                    // The Save dialog's empty combo box takes the file name. The saved file holds
                    // all 3 pages.
                    TestUtil.All(f).OfType<ComboBox>().First(c => c.Text == "").Text = saved;
                    Click(f, "Save");
                }));
                Assert.Equal(3, Pages(saved));
                pdf.Destroy();
            }
        }

        [Fact]
        public void RemovePDFPassword_FalseIfBrokenOrCancelled_TrueWithPassword()
        {
            string enc = Make("enc.pdf", "R1", "R2");
            Func<bool> remove = () => VALVAREXClass.RemovePDFPasswordAndCheckCorruption(enc, dir);
            // A broken file answers false directly, without any prompt.
            Assert.False(VALVAREXClass.RemovePDFPasswordAndCheckCorruption(Make("bad.pdf"), dir));

            // Cancelling the password prompt answers false.
            Assert.True(TestUtil.Answer(remove, f => f.DialogResult = DialogResult.Cancel, out bool removed));
            Assert.False(removed);

            // With the user password, the file is decrypted in place, so PdfPig then opens it
            // without a password.
            Assert.True(TestUtil.Answer(remove, f => TestUtil.TypeAndOk(f, "user"), out removed));
            Assert.True(removed);
            Assert.Equal(2, Pages(enc));
        }

        [Fact]
        public void GetPageCount_ZeroForNoPdf()
        {
            string plain = Make("a.pdf", "C1", "C2", "C3");
            Assert.Equal(3, VALVAREXClass.GetPageCountFromFile(plain));
            Assert.Equal(3, VALVAREXClass.GetPageCount(plain));
            // A file that is not a PDF gives 0 pages rather than throwing.
            Assert.Equal(0, VALVAREXClass.GetPageCount(Make("bad.pdf")));
        }

        [Fact]
        public void PDF2Image_EachPageOrTheOneAsked()
        {
            string plain = Make("a.pdf", "I1", "I2", "I3");

            // Exporting every page writes files named by prefix plus a page index from 0.
            // Exporting a single page puts the page argument into the name as given.
            Assert.True(VALVAREXClass.PDF2Image(plain, Path.Combine(dir, "all"), "png"));
            Assert.True(VALVAREXClass.PDF2JPG(plain, Path.Combine(dir, "jpg"), 1));
            Assert.True(VALVAREXClass.PDF2PNG(plain, Path.Combine(dir, "png"), 2));
            Assert.True(VALVAREXClass.PDF2JPG(plain, Path.Combine(dir, "every")));

            Assert.Equal(new[] { "all0.png", "all1.png", "all2.png", "every0.jpg", "every1.jpg", "every2.jpg", "jpg1.jpg", "png2.png" },
                Directory.GetFiles(dir, "*.*g").Select(Path.GetFileName).OrderBy(n => n));
            using (var image = new Bitmap(Path.Combine(dir, "all0.png")))
            {
                // A4 at 150 dpi, white, text 1.6 inch from the top
                Assert.Equal(new Size(1239, 1754), image.Size);
                Assert.Equal(Color.White.ToArgb(), image.GetPixel(5, 5).ToArgb());
                // One dark pixel among columns 140 to 219 of that row is enough to show that the
                // text was rendered.
                Assert.Contains(Enumerable.Range(140, 80).Select(x => image.GetPixel(x, 245)), c => c.R < 100);
            }
        }
    }
}
