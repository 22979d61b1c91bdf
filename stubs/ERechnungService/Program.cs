// Stand-in for the e-invoice service at https://erechnung.example, which can't be reached from here.
// Run: mono ERechnungService.exe PORT, then point VALVAREX at it with ERECHNUNG_URL=http://127.0.0.1:PORT/
// POST the invoice XML (CII or UBL) with an x-api-key header. Without an action the answer is the invoice as a PDF,
// with ?action=validate an XML report of the checks; both as base64 text. Every answer comes from the posted XML.

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace ERechnungService
{
    internal sealed class Invoice
    {
        public string Type, Number, Date, Currency, Seller, Buyer, Net, Tax, Total;
        public List<string[]> Lines = new List<string[]>();
    }

    internal static class Program
    {
        private const string UblNamespace = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";

        private static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("listening on " + port);
            Console.Out.Flush();

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Reply(context, 500, ex.Message);
                }
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            if (request.HttpMethod != "POST")
            {
                Reply(context, 405, "POST the invoice XML");
                return;
            }

            if (string.IsNullOrWhiteSpace(request.Headers["x-api-key"]))
            {
                Reply(context, 401, "x-api-key missing");
                return;
            }

            string xml;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                xml = reader.ReadToEnd();
            }

            XmlDocument doc = new XmlDocument();
            string parseError = null;
            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException ex)
            {
                doc = null;
                parseError = ex.Message;
            }

            Invoice invoice = doc == null ? null : Read(doc);
            if (request.QueryString["action"] == "validate")
            {
                Reply(context, 200, Convert.ToBase64String(Report(invoice, parseError)));
            }
            else if (invoice == null)
            {
                Reply(context, 400, parseError ?? "not a CII or UBL invoice");
            }
            else
            {
                Reply(context, 200, Convert.ToBase64String(Visualize(invoice)));
            }
        }

        private static void Reply(HttpListenerContext context, int status, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        // "//A/B" becomes "//*[local-name()='A']/*[local-name()='B']": the prefixes of CII and UBL vary.
        private static string Text(XmlNode node, string path)
        {
            XmlNode found = node.SelectSingleNode(Regex.Replace(path, @"\w+", "*[local-name()='$0']"));
            return found == null ? "" : Regex.Replace(found.InnerText, @"\s+", " ").Trim();
        }

        private static string First(XmlNode node, params string[] paths)
        {
            foreach (string path in paths)
            {
                string text = Text(node, path);
                if (text.Length > 0)
                {
                    return text;
                }
            }
            return "";
        }

        private static Invoice Read(XmlDocument doc)
        {
            XmlElement root = doc.DocumentElement;
            var invoice = new Invoice();
            if (root.LocalName == "CrossIndustryInvoice")
            {
                invoice.Type = "CII";
                invoice.Number = Text(doc, "//ExchangedDocument/ID");
                invoice.Date = Text(doc, "//ExchangedDocument/IssueDateTime");
                invoice.Currency = Text(doc, "//InvoiceCurrencyCode");
                invoice.Seller = Text(doc, "//SellerTradeParty/Name");
                invoice.Buyer = Text(doc, "//BuyerTradeParty/Name");
                invoice.Net = Text(doc, "//SpecifiedTradeSettlementHeaderMonetarySummation/TaxBasisTotalAmount");
                invoice.Tax = Text(doc, "//SpecifiedTradeSettlementHeaderMonetarySummation/TaxTotalAmount");
                invoice.Total = Text(doc, "//SpecifiedTradeSettlementHeaderMonetarySummation/GrandTotalAmount");
                foreach (XmlNode line in root.SelectNodes("//*[local-name()='IncludedSupplyChainTradeLineItem']"))
                {
                    invoice.Lines.Add(new[] { Text(line, "SpecifiedTradeProduct/Name"), Text(line, ".//BilledQuantity"),
                        Text(line, ".//LineTotalAmount") });
                }
            }
            else if (root.NamespaceURI == UblNamespace)
            {
                invoice.Type = "UBL";
                invoice.Number = Text(doc, "/*/ID");
                invoice.Date = Text(doc, "/*/IssueDate");
                invoice.Currency = Text(doc, "/*/DocumentCurrencyCode");
                invoice.Seller = First(doc, "//AccountingSupplierParty//RegistrationName", "//AccountingSupplierParty//Name");
                invoice.Buyer = First(doc, "//AccountingCustomerParty//RegistrationName", "//AccountingCustomerParty//Name");
                invoice.Net = Text(doc, "//LegalMonetaryTotal/TaxExclusiveAmount");
                invoice.Tax = Text(doc, "/*/TaxTotal/TaxAmount");
                invoice.Total = Text(doc, "//LegalMonetaryTotal/PayableAmount");
                foreach (XmlNode line in root.SelectNodes("/*/*[local-name()='InvoiceLine']"))
                {
                    invoice.Lines.Add(new[] { Text(line, "Item/Name"), Text(line, "InvoicedQuantity"),
                        Text(line, "LineExtensionAmount") });
                }
            }
            else
            {
                return null;
            }
            return invoice;
        }

        private static byte[] Report(Invoice invoice, string parseError)
        {
            var checks = new List<XElement>();
            bool all = true;
            Action<string, bool, string> check = (name, passed, value) =>
            {
                all &= passed;
                checks.Add(new XElement("Check", new XAttribute("name", name), new XAttribute("passed", passed), value ?? ""));
            };

            Invoice read = invoice ?? new Invoice();
            check("well-formed", parseError == null, parseError);
            check("CII or UBL", invoice != null, read.Type);
            string[] names = { "invoice number", "issue date", "currency", "seller", "buyer", "total present" };
            string[] values = { read.Number, read.Date, read.Currency, read.Seller, read.Buyer, read.Total };
            for (int i = 0; i < names.Length; i++)
            {
                check(names[i], !string.IsNullOrEmpty(values[i]), values[i]);
            }

            var report = new XElement("ValidationReport", new XAttribute("passed", all), checks);
            return Encoding.UTF8.GetBytes(report.ToString());
        }

        // PdfPig writes the standard 14 fonts with StandardEncoding only: umlauts are spelt out, other letters become '?'
        private static string Plain(string text)
        {
            var plain = new StringBuilder();
            foreach (char c in text)
            {
                int i = "\u00e4\u00f6\u00fc\u00c4\u00d6\u00dc\u00df\u20ac".IndexOf(c);
                plain.Append(i >= 0 ? new[] { "ae", "oe", "ue", "Ae", "Oe", "Ue", "ss", "EUR" }[i] : c >= ' ' && c <= '~' ? c.ToString() : "?");
            }
            return plain.ToString();
        }

        private static byte[] Visualize(Invoice invoice)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            var bold = builder.AddStandard14Font(Standard14Font.HelveticaBold);
            PdfPageBuilder page = builder.AddPage(PageSize.A4);
            double y = 780;

            Action<double, string, PdfDocumentBuilder.AddedFont, int> write = (x, text, f, size) =>
            {
                page.AddText(Plain(text), size, new PdfPoint(x, y), f);
            };
            Action<string, string> field = (label, value) =>
            {
                write(60, label, bold, 11);
                write(170, value, font, 11);
                y -= 18;
            };

            write(60, "Invoice (" + invoice.Type + ")", bold, 18);
            y -= 36;
            field("Invoice number", invoice.Number);
            field("Issue date", invoice.Date);
            field("Currency", invoice.Currency);
            field("Seller", invoice.Seller);
            field("Buyer", invoice.Buyer);
            y -= 18;

            write(60, "Item", bold, 11);
            write(380, "Quantity", bold, 11);
            write(470, "Line total", bold, 11);
            y -= 18;
            foreach (string[] line in invoice.Lines)
            {
                if (y < 120)
                {
                    page = builder.AddPage(PageSize.A4);
                    y = 780;
                }
                write(60, line[0], font, 10);
                write(380, line[1], font, 10);
                write(470, line[2], font, 10);
                y -= 15;
            }
            y -= 18;

            field("Net", invoice.Net);
            field("Tax", invoice.Tax);
            field("Total", invoice.Total + " " + invoice.Currency);
            return builder.Build();
        }
    }
}
