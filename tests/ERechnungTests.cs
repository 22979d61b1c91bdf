/*
 * Runs VisualizeERechnung and ValidateERechnung against a local ERechnungService process that a
 * class fixture starts once for all tests in the class. The fixture passes the service address
 * through the ERECHNUNG_URL environment variable. Helpers write minimal CII and UBL invoices that
 * carry a chosen number, so each assertion can look for that number in the visualized PDF's text
 * or in the XML report. The last test checks that an empty key or a non-invoice input answers
 * false and writes no output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using Xunit;

namespace VALVAREX.Tests
{
    /// <summary>Starts the stand-in e-invoice service on a free port and points ERECHNUNG_URL at it.</summary>
    public sealed class ERechnungServer : IDisposable
    {
        /// <summary>
        /// The service process. The fixture owns it and kills it in Dispose if it is still running.
        /// </summary>
        private readonly Process server;

        public ERechnungServer()
        {
            // Binding to port 0 lets the system choose a free port. The listener is stopped so the
            // service can bind that port itself.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            // tests/bin/CONFIG/net48 -> stubs/ERechnungService/bin/CONFIG/net48
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "bin"),
                Path.Combine("stubs", "ERechnungService", "bin")), "ERechnungService.exe");
            // Runs the service under mono with the port as its argument. Standard output is
            // redirected so the readiness line can be read.
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
            var ready = server.StandardOutput.ReadLineAsync();
            // Waits up to 30 s for the first line to be exactly "listening on <port>". Otherwise
            // it disposes the fixture and throws, so every test in the class fails.
            if (!ready.Wait(30000) || ready.Result != "listening on " + port)
            {
                Dispose();
                throw new InvalidOperationException("no ERechnungService: " + exe);
            }
            // Set only after the service reports it is ready. The variable applies to the whole
            // process, so the library reads it too.
            Environment.SetEnvironmentVariable("ERECHNUNG_URL", "http://127.0.0.1:" + port + "/");
        }

        public void Dispose()
        {
            // Cleared so later tests in the same process do not see the service's address.
            Environment.SetEnvironmentVariable("ERECHNUNG_URL", null);
            if (!server.HasExited)
            {
                server.Kill();
            }
            server.Dispose();
        }
    }

    /// <summary>
    /// IClassFixture shares one ERechnungServer among all tests of this class.
    /// </summary>
    public class ERechnungTests : IClassFixture<ERechnungServer>
    {
        private readonly string dir = TestUtil.NewDir();

        private string Write(string name, string content)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// The number is used both as the invoice ID and in the seller name "Metallbau
        /// &lt;number&gt;", so both can be searched for in the visualization.
        /// </summary>
        private string Cii(string name, string number)
        {
            return Write(name, "<rsm:CrossIndustryInvoice xmlns:rsm='urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100'"
                + " xmlns:ram='urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100'>"
                + "<rsm:ExchangedDocument><ram:ID>" + number + "</ram:ID></rsm:ExchangedDocument><rsm:SupplyChainTradeTransaction>"
                + "<ram:ApplicableHeaderTradeAgreement><ram:SellerTradeParty><ram:Name>Metallbau " + number
                + "</ram:Name></ram:SellerTradeParty></ram:ApplicableHeaderTradeAgreement></rsm:SupplyChainTradeTransaction></rsm:CrossIndustryInvoice>");
        }

        /// <summary>
        /// The id argument is raw XML placed right after the root's start tag. An empty string
        /// gives an invoice with no ID.
        /// </summary>
        private string Ubl(string name, string id)
        {
            return Write(name, "<Invoice xmlns='urn:oasis:names:specification:ubl:schema:xsd:Invoice-2'"
                + " xmlns:cac='urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2'"
                + " xmlns:cbc='urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2'>" + id
                + "<cbc:IssueDate>2024-04-01</cbc:IssueDate><cbc:DocumentCurrencyCode>EUR</cbc:DocumentCurrencyCode>"
                + "<cac:AccountingSupplierParty><cbc:RegistrationName>Nordlicht</cbc:RegistrationName></cac:AccountingSupplierParty>"
                + "<cac:AccountingCustomerParty><cbc:Name>Stadtwerke</cbc:Name></cac:AccountingCustomerParty><cac:LegalMonetaryTotal>"
                + "<cbc:PayableAmount currencyID='EUR'>119.00</cbc:PayableAmount></cac:LegalMonetaryTotal></Invoice>");
        }

        [Fact]
        public void VisualizesAPlainCiiFileAndAPdfWithTheInvoiceAttached()
        {
            string pdf = Path.Combine(dir, "invoice.pdf");
            // Builds a PDF with the CII invoice RE-0999 attached through AddAttachmentToPdfA3,
            // whose second argument is the output path.
            VALVAREXClass.AddAttachmentToPdfA3(TestUtil.MakePdf(Path.Combine(dir, "plain.pdf"), "Rechnung"), pdf, Cii("factur-x.xml", "RE-0999"));
            // Both the plain XML and the PDF are visualized into the same output file, which each
            // pass overwrites.
            foreach (var (input, number) in new[] { (Cii("cii.xml", "RE-0815"), "RE-0815"), (pdf, "RE-0999") })
            {
                string visualized = Path.Combine(dir, "visualized.pdf");
                Assert.True(VALVAREXClass.VisualizeERechnung(input, visualized, "test-key"));
                using (var document = UglyToad.PdfPig.PdfDocument.Open(visualized))
                {
                    // Joins the words of page 1 with spaces, so a label and its value can be
                    // matched as one phrase.
                    string text = string.Join(" ", document.GetPage(1).GetWords().Select(w => w.Text));
                    Assert.Contains("Invoice number " + number, text);
                    Assert.Contains("Seller Metallbau " + number, text);
                }
            }
        }

        [Fact]
        public void ValidatesUblAndNamesTheFailedCheck()
        {
            string report = Path.Combine(dir, "report.xml");
            var xml = new XmlDocument();
            Assert.True(VALVAREXClass.ValidateERechnung(Ubl("ubl.xml", "<cbc:ID>UBL-4711</cbc:ID>"), report, "test-key"));
            xml.Load(report);
            // The report's root element carries the overall verdict in its passed attribute, and
            // each Check element is named after the check it records.
            Assert.Equal("true", xml.DocumentElement.GetAttribute("passed"));
            Assert.Equal("UBL-4711", xml.SelectSingleNode("//Check[@name='invoice number']").InnerText);

            // ValidateERechnung still answers true when the invoice fails. The verdict is read
            // from the report.
            Assert.True(VALVAREXClass.ValidateERechnung(Ubl("nonumber.xml", ""), report, "test-key"));
            xml.Load(report);
            Assert.Equal("false", xml.DocumentElement.GetAttribute("passed"));
            // Leaving out the ID fails exactly one check, the one named "invoice number".
            Assert.Equal(new[] { "invoice number" }, xml.SelectNodes("//Check[@passed='false']/@name").Cast<XmlNode>().Select(n => n.Value));
        }

        [Fact]
        public void AnEmptyKeyOrAFileThatIsNoInvoiceAnswersFalse()
        {
            string output = Path.Combine(dir, "out");
            // The three inputs are a valid CII file paired with an empty key, a PDF with no
            // invoice, and XML whose root is Order.
            string[] inputs = { Cii("cii.xml", "RE-1"), TestUtil.MakePdf(Path.Combine(dir, "letter.pdf"), "Brief"), Write("order.xml", "<Order/>") };
            foreach (string input in inputs)
            {
                // Only the first input gets the empty key. The others get a key, so they fail
                // because of their content.
                string key = input == inputs[0] ? "" : "test-key";
                Assert.False(VALVAREXClass.VisualizeERechnung(input, output, key));
                Assert.False(VALVAREXClass.ValidateERechnung(input, output, key));
            }
            // No output file may be created for any of these calls.
            Assert.False(File.Exists(output));
        }
    }
}
