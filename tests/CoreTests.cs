/*
 * Checks the static PDF operations of VALVAREXClass on small PDFs that TestUtil builds in a new
 * directory, and reads the results back with PdfPig. Each test prepares its input files, calls one
 * operation, and then checks page texts, return values, reported lengths or console output.
 * Attachment and e-invoice content is read in two calls. The first call, made with a null builder,
 * reports a length through the ref IntPtr. GetContent or a second call with a builder then fills
 * the text. Failure cases are told apart by the sentinel value left in that length.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UglyToad.PdfPig;
using Xunit;

namespace VALVAREX.Tests
{
    /// <summary>Decrypt, merge, attachments, e-invoice detection, form field values and rotation (PdfPig).</summary>
    public class CoreTests
    {
        /// <summary>
        /// A minimal CII invoice. The e-invoice test expects the answer to be the root element
        /// name, a bar, and then this exact text.
        /// </summary>
        private const string Cii = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><rsm:CrossIndustryInvoice xmlns:rsm=\"urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100\"><rsm:ExchangedDocument/></rsm:CrossIndustryInvoice>";
        /// <summary>
        /// A minimal UBL invoice. It is written to a plain XML file and is expected to be reported
        /// as "UBLInvoice".
        /// </summary>
        private const string Ubl = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Invoice xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:Invoice-2\"><ID>R-1</ID></Invoice>";

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test works in its own
        /// directory.
        /// </summary>
        private readonly string dir = TestUtil.NewDir();

        /// <summary>
        /// Returns the extracted text of each page in page order. Disposing the document releases
        /// the file before the next operation on it.
        /// </summary>
        private static string[] PageTexts(string pdf)
        {
            using (var doc = PdfDocument.Open(pdf))
            {
                return doc.GetPages().Select(p => p.Text).ToArray();
            }
        }

        [Fact]
        public void DoDecrypt_RemovesThePasswords()
        {
            string pdf = TestUtil.MakePdf(Path.Combine(dir, "a.pdf"), "Geheim");
            // EncryptPDF rewrites the file in place, and DoDecrypt then rewrites it again.
            Assert.True(VALVAREXClass.EncryptPDF(pdf, "owner", "user"));

            Assert.True(VALVAREXClass.DoDecrypt(pdf, "owner", "user"));

            // PdfPig opens the file here without a password, which only succeeds if the encryption
            // was removed.
            Assert.Equal(new[] { "Geheim" }, PageTexts(pdf));
        }

        [Fact]
        public void MergeMultiplePDFs_JoinsInOrder_DotStandsForTheOutputFile()
        {
            string a = TestUtil.MakePdf(Path.Combine(dir, "a.pdf"), "A1", "A2");
            string b = TestUtil.MakePdf(Path.Combine(dir, "b.pdf"), "B1");
            string c = TestUtil.MakePdf(Path.Combine(dir, "c.pdf"), "C1");
            string output = Path.Combine(dir, "out.pdf");

            // Sources are joined with "|" and kept in their listed order, so the output holds A1,
            // A2 and then B1.
            Assert.True(VALVAREXClass.MergeMultiplePDFs(a + "|" + b, output, "", ""));
            Assert.Equal(new[] { "A1", "A2", "B1" }, PageTexts(output));

            // "." stands for the current output file, so C1 goes in front of the earlier result:
            // C1, A1, A2, B1.
            Assert.True(VALVAREXClass.MergeMultiplePDFs(c + "|.", output, "", ""));
            Assert.Equal(new[] { "C1", "A1", "A2", "B1" }, PageTexts(output));
            // No tmp-out.pdf may be left in the directory after merging into a file that is also a
            // source.
            Assert.False(File.Exists(Path.Combine(dir, "tmp-out.pdf")));

            // with passwords the sources stay encrypted
            Assert.True(VALVAREXClass.EncryptPDF(c, "owner", "user"));
            // MergeMultiplePDFs takes the user password before the owner password, which is the
            // reverse of EncryptPDF's order.
            Assert.True(VALVAREXClass.MergeMultiplePDFs(c + "|" + b, output, "user", "owner"));
            // The source c must still fail to open without a password, so the merge did not write
            // it back decrypted.
            Assert.ThrowsAny<Exception>(() => PageTexts(c));
        }

        [Fact]
        public void ListAttachmentFiles_NamesEachFile_AndAMissingFileShowsAMessage()
        {
            // AttachFiles takes a source, a target, and then pairs of attachment name and content.
            string pdf = TestUtil.AttachFiles(TestUtil.MakePdf(Path.Combine(dir, "a.pdf"), "A"), Path.Combine(dir, "att.pdf"),
                "eins.xml", "<a/>", "zwei.txt", "2");

            // Names are separated by tabs and their order is not asserted, so they are sorted
            // before comparing.
            Assert.Equal(new[] { "eins.xml", "zwei.txt" }, VALVAREXClass.ListAttachmentFilesCodepage(pdf, -1).Split('\t').OrderBy(n => n));
            Assert.Equal(2, VALVAREXClass.ListAttachmentFiles(pdf).Split('\t').Length);

            string answer = null;
            // A missing file brings up a form, which the empty handler leaves alone, and the call
            // returns an empty string.
            Assert.True(TestUtil.Answer(() => VALVAREXClass.ListAttachmentFiles(Path.Combine(dir, "fehlt.pdf")), f => { }, out answer));
            Assert.Equal("", answer);
        }

        [Fact]
        public void GetAttachmentContent_ReadsAFileInTwoCalls()
        {
            string pdf = TestUtil.AttachFiles(TestUtil.MakePdf(Path.Combine(dir, "a.pdf"), "A"), Path.Combine(dir, "att.pdf"),
                "rechnung.xml", "<Rechnung>Müller</Rechnung>");

            // the length first, then the content through GetContent
            IntPtr length = IntPtr.Zero;
            // With a null builder, the length receives the content length plus one: 27 characters
            // give 28.
            Assert.True(VALVAREXClass.GetAttachmentContent(pdf, "rechnung.xml", null, ref length));
            Assert.Equal("<Rechnung>Müller</Rechnung>".Length + 1, length.ToInt32());
            var result = new StringBuilder();
            // GetContent fills the builder from the content fetched by the preceding call, given
            // the same length.
            Assert.True(VALVAREXClass.GetContent(result, length.ToInt32()));
            Assert.Equal("<Rechnung>Müller</Rechnung>", result.ToString());

            // the name as ListAttachmentFiles gives it, and the content through a second GetAttachmentContent
            string name = VALVAREXClass.ListAttachmentFiles(pdf);
            length = IntPtr.Zero;
            Assert.True(VALVAREXClass.GetAttachmentContent(pdf, name, null, ref length));
            result = new StringBuilder();
            // The second call uses the length from the first call and fills the builder directly.
            Assert.True(VALVAREXClass.GetAttachmentContent(pdf, name, result, ref length));
            Assert.Equal("<Rechnung>Müller</Rechnung>", result.ToString());

            // a length that doesn't fit the content read, and a name that isn't there
            length = IntPtr.Zero;
            Assert.True(VALVAREXClass.GetAttachmentContent(pdf, "rechnung.xml", null, ref length));
            // A length of 5 does not match the 28 reported, so GetContent answers false.
            Assert.False(VALVAREXClass.GetContent(new StringBuilder(), 5));
            length = IntPtr.Zero;
            // A name that is not attached answers false.
            Assert.False(VALVAREXClass.GetAttachmentContent(pdf, "anders.xml", null, ref length));
        }

        [Fact]
        public void TestERechnung_FindsCiiInAPdfAndUblInAnXmlFile()
        {
            string pdf = TestUtil.AttachFiles(TestUtil.MakePdf(Path.Combine(dir, "a.pdf"), "A"), Path.Combine(dir, "zugferd.pdf"), "factur-x.xml", Cii);
            IntPtr length = new IntPtr(-1);
            // Same two-call protocol, this time starting from a length of -1. The first call only
            // reports the size.
            Assert.True(VALVAREXClass.TestERechnung(pdf, null, ref length));
            var result = new StringBuilder();
            Assert.True(VALVAREXClass.TestERechnung(pdf, result, ref length));
            // The answer is the root element name, a bar, and the embedded XML exactly as it was
            // attached.
            Assert.Equal("CrossIndustryInvoice|" + Cii, result.ToString());

            string xml = Path.Combine(dir, "ubl.xml");
            File.WriteAllText(xml, Ubl);
            length = new IntPtr(-1);
            // IsERechnung follows the same protocol for a plain XML file that is not inside a PDF.
            Assert.True(VALVAREXClass.IsERechnung(xml, null, ref length));
            result = new StringBuilder();
            Assert.True(VALVAREXClass.IsERechnung(xml, result, ref length));
            Assert.StartsWith("UBLInvoice|<?xml", result.ToString());
        }

        [Fact]
        public void TestERechnung_AnswersFalseForAMissingFileAndForXmlThatIsNoInvoice()
        {
            IntPtr length = IntPtr.Zero;
            Assert.False(VALVAREXClass.TestERechnung(Path.Combine(dir, "fehlt.xml"), null, ref length));
            // A missing file leaves the length at -1.
            Assert.Equal(-1, length.ToInt32());

            string xml = Path.Combine(dir, "brief.xml");
            File.WriteAllText(xml, "<Brief><An>Jemand</An></Brief>");
            length = IntPtr.Zero;
            Assert.False(VALVAREXClass.TestERechnung(xml, null, ref length));
            // Well-formed XML with another root element answers false and a length of 0.
            Assert.Equal(0, length.ToInt32());

            File.WriteAllText(xml, "kein XML");
            Assert.False(VALVAREXClass.TestERechnung(xml, null, ref length));
            // Text that is not XML answers false and a length of -404.
            Assert.Equal(-404, length.ToInt32());
        }

        [Fact]
        public void GetPDFFieldValues_PrintsEveryTextField()
        {
            // Both forms get the same fields (name, ort, plz). One of them is then encrypted and
            // read back with its user password.
            string pdf = TestUtil.MakeForm(Path.Combine(dir, "form.pdf"));
            string enc = TestUtil.MakeForm(Path.Combine(dir, "enc.pdf"));
            Assert.True(VALVAREXClass.EncryptPDF(enc, "owner", "user"));
            var output = new StringWriter();
            TextWriter console = Console.Out;
            // The field values go to Console.Out. The finally block restores the console even if a
            // call throws.
            Console.SetOut(output);
            try
            {
                VALVAREXClass.GetPDFFieldValues(pdf, null);
                VALVAREXClass.GetPDFFieldValues(enc, "user");
            }
            finally
            {
                Console.SetOut(console);
            }

            var lines = output.ToString().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            // Each field prints as "name: value", once per form, so every line appears twice. The
            // lines are sorted because their order is not asserted.
            Assert.Equal(new[] { "name: Muster", "name: Muster", "ort: Berlin", "ort: Berlin", "plz: 10115", "plz: 10115" }, lines.OrderBy(l => l));
        }

        [Fact]
        public void RotatePDF_AddsTheAngleToEachPage()
        {
            string pdf = TestUtil.MakePdf(Path.Combine(dir, "a.pdf"), "A1", "A2");
            string once = Path.Combine(dir, "r1.pdf");
            string twice = Path.Combine(dir, "r2.pdf");

            // The angle is added to each page's existing rotation.
            VALVAREXClass.RotatePDF(pdf, once, 90);
            // 90 plus 270 gives 360, which is expected back as 0.
            VALVAREXClass.RotatePDF(once, twice, 270);
            // A missing input is called directly, so it must not throw, and it must create no
            // output.
            VALVAREXClass.RotatePDF(Path.Combine(dir, "fehlt.pdf"), Path.Combine(dir, "r3.pdf"), 90);

            using (var doc = PdfDocument.Open(once))
            {
                Assert.All(doc.GetPages(), p => Assert.Equal(90, p.Rotation.Value));
            }
            using (var doc = PdfDocument.Open(twice))
            {
                Assert.All(doc.GetPages(), p => Assert.Equal(0, p.Rotation.Value));
                // Rotation keeps the page order and text.
                Assert.Equal("A2", doc.GetPage(2).Text);
            }
            Assert.False(File.Exists(Path.Combine(dir, "r3.pdf")));
        }
    }
}
