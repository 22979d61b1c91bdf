/*
 * Tests AddAttachment, which takes an input PDF, an output path, an XML file and the folder that
 * holds Ghostscript. The first test checks the result end to end. The XML is embedded under the
 * name factur-x.xml whatever the source file is called, its content reads back unchanged, the XMP
 * metadata declares PDF/A part 3, and the page text survives. The second test checks the negative
 * return codes for a missing input and for a folder without Ghostscript.
 */
using System;
using System.IO;
using System.Text;
using UglyToad.PdfPig;
using Xunit;

namespace VALVAREX.Tests
{
    /// <summary>AddAttachment: PDF/A-3 with an embedded XML invoice through Ghostscript (gs/ beside the library).</summary>
    public class GhostscriptTests
    {
        private readonly string dir = TestUtil.NewDir();
        /// <summary>
        /// The Ghostscript folder is expected in a gs directory under the test assembly's base
        /// directory.
        /// </summary>
        private readonly string gsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gs");

        [Fact]
        public void AddAttachment_MakesAPdfA3WithTheXmlAsFacturX()
        {
            string pdf = TestUtil.MakePdf(Path.Combine(dir, "in.pdf"), "Rechnung");
            string xml = Path.Combine(dir, "rechnung.xml");
            File.WriteAllText(xml, "<rsm:CrossIndustryInvoice xmlns:rsm=\"urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100\"/>");
            string output = Path.Combine(dir, "out.pdf");

            // 0 is the success code.
            Assert.Equal(0, VALVAREXClass.AddAttachment(pdf, output, xml, gsDir));

            // The source file is rechnung.xml, but the embedded name is factur-x.xml.
            Assert.Equal("factur-x.xml", VALVAREXClass.ListAttachmentFilesCodepage(output, -1));
            IntPtr length = IntPtr.Zero;
            Assert.True(VALVAREXClass.GetAttachmentContent(output, "factur-x.xml", null, ref length));
            var content = new StringBuilder();
            // GetContent uses the length reported by the preceding GetAttachmentContent call.
            Assert.True(VALVAREXClass.GetContent(content, length.ToInt32()));
            Assert.Equal(File.ReadAllText(xml), content.ToString());
            using (var doc = PdfDocument.Open(output))
            {
                Assert.True(doc.TryGetXmpMetadata(out var xmp));
                Assert.Contains("pdfaid:part=\"3\"", Encoding.UTF8.GetString(xmp.GetXmlBytes().ToArray()));
                Assert.Equal("Rechnung", doc.GetPage(1).Text);
            }
        }

        [Fact]
        public void AddAttachment_AnswersMinus1ForAMissingInputAndMinus2WithoutGhostscript()
        {
            string pdf = TestUtil.MakePdf(Path.Combine(dir, "in.pdf"), "Rechnung");
            int result = 0;

            // A missing input brings up a form and returns -1.
            Assert.True(TestUtil.Answer(() => VALVAREXClass.AddAttachment(Path.Combine(dir, "fehlt.pdf"), Path.Combine(dir, "out.pdf"), pdf, gsDir), f => { }, out result));
            Assert.Equal(-1, result);
            // The test directory is passed as the Ghostscript folder. It holds no Ghostscript, so
            // the call returns -2.
            Assert.True(TestUtil.Answer(() => VALVAREXClass.AddAttachment(pdf, Path.Combine(dir, "out.pdf"), pdf, dir), f => { }, out result));
            Assert.Equal(-2, result);
        }
    }
}
