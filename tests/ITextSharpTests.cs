/*
 * Tests the operations that run through iTextSharp: encryption, converting images or PDFs with
 * optional appending, PDF/A-3 attachment, form filling, a background image and text, bookmarks,
 * and text extraction. Results are read back with PdfPig, and the PDF/A-3 output is also inspected
 * with iTextSharp's PdfReader. Most calls go through Run, which fails the test if any message box
 * appears.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using iTextSharp.text.pdf;
using UglyToad.PdfPig;
using UglyToad.PdfPig.AcroForms.Fields;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;
using PdfDocument = UglyToad.PdfPig.PdfDocument;

namespace VALVAREX.Tests
{
    /// <summary>The jobs that run through iTextSharp (the LGPL port and stubs/iTextSharp).</summary>
    public class ITextSharpTests
    {
        private readonly string dir = TestUtil.NewDir();

        // Runs a call that shows a MessageBox on failure; none may show.
        private static T Run<T>(Func<T> call)
        {
            // Answer's result is asserted false with the message "a message box was shown". The
            // call's own return value comes back through the out parameter.
            Assert.False(TestUtil.Answer(call, f => { }, out T result), "a message box was shown");
            return result;
        }

        /// <summary>
        /// Writes a solid 200×100 PNG, used as an input image and as a background.
        /// </summary>
        private string Png(string name)
        {
            string path = Path.Combine(dir, name);
            using (var bitmap = new Bitmap(200, 100))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.SteelBlue);
                }
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            return path;
        }

        private static int Pages(string path, string password = null)
        {
            // A null password opens an unencrypted file. Opening an encrypted file without its
            // password throws, which the tests rely on.
            using (var doc = PdfDocument.Open(path, new ParsingOptions { Password = password }))
            {
                return doc.NumberOfPages;
            }
        }

        [Fact]
        public void EncryptPdf()
        {
            string pdf = TestUtil.MakePdf(Path.Combine(dir, "a.pdf"), "Hallo");
            byte[] before = File.ReadAllBytes(pdf);

            // An empty owner password still answers true, but leaves the file byte for byte
            // unchanged.
            Assert.True(Run(() => VALVAREXClass.EncryptPDF(pdf, "", "user")));
            Assert.Equal(before, File.ReadAllBytes(pdf));

            Assert.True(Run(() => VALVAREXClass.EncryptPDF(pdf, "owner", "user")));
            Assert.ThrowsAny<Exception>(() => Pages(pdf));
            // After real encryption, the file opens only with the user password and still has its
            // single page.
            Assert.Equal(1, Pages(pdf, "user"));
        }

        [Fact]
        public void ToPdf()
        {
            string png = Png("b.png");
            string pdf = Path.Combine(dir, "out.pdf");

            // The last argument chooses between creating a new file (false) and appending to the
            // existing one (true).
            Assert.True(Run(() => VALVAREXClass.ToPDF(png, pdf, null, null, false)));
            Assert.Equal(1, Pages(pdf));
            Assert.True(Run(() => VALVAREXClass.ToPDF(png, pdf, null, null, true)));
            Assert.True(Run(() => VALVAREXClass.ToPDF(TestUtil.MakePdf(Path.Combine(dir, "c.pdf"), "C"), pdf, null, null, true)));
            // The result is image, image and the one-page PDF, giving 3 pages.
            Assert.Equal(3, Pages(pdf));

            string enc = Path.Combine(dir, "enc.pdf");
            Assert.True(Run(() => VALVAREXClass.ToPDF(png, enc, "owner", "user", false)));
            // Appending to an encrypted output with the same passwords keeps it encrypted and
            // gives 2 pages.
            Assert.True(Run(() => VALVAREXClass.ToPDF(png, enc, "owner", "user", true)));
            Assert.ThrowsAny<Exception>(() => Pages(enc));
            Assert.Equal(2, Pages(enc, "user"));
        }

        [Fact]
        public void AddAttachmentToPdfA3()
        {
            string pdf = TestUtil.MakePdf(Path.Combine(dir, "in.pdf"), "Rechnung");
            string xml = Path.Combine(dir, "factur-x.xml");
            File.WriteAllText(xml, "<rsm:CrossIndustryInvoice xmlns:rsm=\"urn:x\"/>");
            string outPdf = Path.Combine(dir, "a3.pdf");

            // This overload of Answer has no out value. False means no form was shown.
            Assert.False(TestUtil.Answer(() => VALVAREXClass.AddAttachmentToPdfA3(pdf, outPdf, xml), f => { }));

            Assert.Equal("factur-x.xml", Run(() => VALVAREXClass.ListAttachmentFilesCodepage(outPdf, -1)));
            using (var reader = new PdfReader(outPdf))
            {
                // Reads the first OutputIntent of the catalog. It must be GTS_PDFA1 with sRGB info
                // and an embedded output profile.
                var intent = (PdfDictionary)PdfReader.GetPdfObject(reader.Catalog.GetAsArray(PdfName.Outputintents)[0]);
                Assert.Equal("/GTS_PDFA1", intent.Get(PdfName.S).ToString());
                Assert.Equal("sRGB IEC61966-2.1", intent.GetAsString(PdfName.Info).ToString());
                Assert.NotNull(intent.Get(PdfName.Destoutputprofile));
                // The catalog's AF array lists the associated files, and the XMP metadata must
                // declare PDF/A part 3.
                Assert.NotNull(reader.Catalog.GetAsArray(new PdfName("AF")));
                Assert.Contains("pdfaid:part=\"3\"", Encoding.UTF8.GetString(reader.Metadata));
            }
        }

        [Fact]
        public void FillPdfWithValues()
        {
            string form = Path.Combine(dir, "form.pdf");
            var reader = new PdfReader(TestUtil.MakePdf(Path.Combine(dir, "empty.pdf"), "Formular"));
            using (var os = new FileStream(form, FileMode.Create))
            {
                // Disposing the stamper writes the form with the two text fields "name" and "city"
                // to form.pdf.
                using (var stamper = new PdfStamper(reader, os))
                {
                    var name = new TextField(stamper.Writer, new iTextSharp.text.Rectangle(72, 600, 300, 620), "name");
                    var city = new TextField(stamper.Writer, new iTextSharp.text.Rectangle(72, 560, 300, 580), "city");
                    stamper.AddAnnotation(name.GetTextField(), 1);
                    stamper.AddAnnotation(city.GetTextField(), 1);
                }
            }

            string outPdf = Path.Combine(dir, "filled.pdf");
            // Each entry has the form m=field|value. The asserted values show that the space
            // inside "Erika Muster" stays part of the value, and that the non-ASCII "Köln"
            // survives.
            VALVAREXClass.FillPDFwithValues(form, outPdf, "m=name|Erika Muster m=city|Köln", null);
            using (var doc = PdfDocument.Open(outPdf))
            {
                Assert.True(doc.TryGetForm(out var acro));
                var values = acro.Fields.OfType<AcroTextField>().ToDictionary(f => f.Information.PartialName, f => f.Value);
                Assert.Equal("Erika Muster", values["name"]);
                Assert.Equal("Köln", values["city"]);
            }

            string none = Path.Combine(dir, "none.pdf");
            // A missing input is called directly, so it must not throw, and it must write no
            // output.
            VALVAREXClass.FillPDFwithValues(Path.Combine(dir, "missing.pdf"), none, "m=name|x", null);
            Assert.False(File.Exists(none));
        }

        [Fact]
        public void SetPdfBackgroundAndText()
        {
            string pdf = TestUtil.MakePdf(Path.Combine(dir, "bg.pdf"), "Inhalt");

            // Both calls modify the file in place. SetPDFBackground is not wrapped in Run.
            VALVAREXClass.SetPDFBackground(pdf, Png("bg.png"));
            Assert.True(Run(() => VALVAREXClass.SetPDFBackgroundText(pdf, "ENTWURF")));
            using (var doc = PdfDocument.Open(pdf))
            {
                var page = doc.GetPage(1);
                // Exactly one image is on the page, and both the original text and the overlay
                // text can be extracted.
                Assert.Single(page.GetImages());
                Assert.Contains("Inhalt", page.Text);
                Assert.Contains("ENTWURF", page.Text);
            }
        }

        [Fact]
        public void SetPdfBookmarks()
        {
            string pdf = TestUtil.MakePdf(Path.Combine(dir, "bm.pdf"), "Eins", "Zwei");

            // The list holds title|page pairs. Each title becomes one top-level bookmark, in the
            // given order.
            VALVAREXClass.SetPdfBookmarks(pdf, "Anfang|1|Ende|2");
            using (var doc = PdfDocument.Open(pdf))
            {
                Assert.True(doc.TryGetBookmarks(out var bookmarks));
                Assert.Equal(new[] { "Anfang", "Ende" }, bookmarks.GetNodes().Select(n => n.Title));
            }
        }

        [Fact]
        public void GetPdfText()
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            var page = builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4);
            // The lines are drawn bottom line first. PDF y grows upward, so "erste Zeile" at 720
            // lies above "zweite Zeile" at 700.
            page.AddText("zweite Zeile", 12, new PdfPoint(72, 700), font);
            page.AddText("erste Zeile", 12, new PdfPoint(72, 720), font);
            builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4);
            string pdf = Path.Combine(dir, "text.pdf");
            File.WriteAllBytes(pdf, builder.Build());

            // The output follows the position on the page, top to bottom, not the drawing order.
            // Lines are joined with CRLF, and the empty second page adds nothing.
            Assert.Equal("erste Zeile\r\nzweite Zeile", VALVAREXClass.GetPdfText(pdf));

            string blank = Path.Combine(dir, "blank.pdf");
            var empty = new PdfDocumentBuilder();
            empty.AddPage(UglyToad.PdfPig.Content.PageSize.A4);
            File.WriteAllBytes(blank, empty.Build());
            // A PDF with no text on any page answers the string "9" rather than an empty string.
            Assert.Equal("9", VALVAREXClass.GetPdfText(blank));
        }
    }
}
