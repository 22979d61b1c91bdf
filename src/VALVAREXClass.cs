#define Compression
#define IPdfiumViewer

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

using AxAcroPDFLib;

using UPDF = UglyToad.PdfPig;
using Pdf = UglyToad.PdfPig.PdfDocument;
using Cont = UglyToad.PdfPig.Content;
using Acro = UglyToad.PdfPig.AcroForms;

using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Drawing;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Net;
using System.Runtime.InteropServices;
using VALVAREX.GUI;

#if IPdfiumViewer
using PdfiumViewer;
using PdfDocument = PdfiumViewer.PdfDocument;
#endif

namespace VALVAREX
{
    public class VALVAREXClass
    {
        private static void Log(string txt)
        {
            DateTime dt = DateTime.Now;
            string dat = "yyyy-MM-dd HH:mm:ss";
            string text = string.Format("{0} {2}: Length {1}", dt.ToString(dat), currentContent.Length, txt);
            File.AppendAllLines("LogPDFDll.txt", new string[] { text });
        }

        public static bool DoEncrypt(string pathPDFFile, string ownerPassword, string userPassword)
        {
            if (string.IsNullOrEmpty(ownerPassword) || string.IsNullOrEmpty(userPassword))
            {
                return true;
            }

            string fileTmp = null;
            try
            {
                fileTmp = pathPDFFile + ".enc";
                using (Stream input = new FileStream(pathPDFFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (Stream output = new FileStream(fileTmp, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        iTextSharp.text.pdf.PdfEncryptor.Encrypt(new iTextSharp.text.pdf.PdfReader(input), output, true, userPassword, ownerPassword, iTextSharp.text.pdf.PdfWriter.ALLOW_PRINTING
                            | iTextSharp.text.pdf.PdfWriter.ALLOW_SCREENREADERS);
                    }
                }

                File.Copy(fileTmp, pathPDFFile, true);

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            finally
            {
                if (!string.IsNullOrEmpty(fileTmp))
                {
                    File.Delete(fileTmp);
                }
            }
        }

        public static void CombineMultiplePDFs(List<string> fileNames, string outFile, string userPassword, string ownerPassword)
        {
            // decrypt copies, so that the source files keep their passwords
            var decryptedFiles = new List<string>();
            try
            {
                foreach (var fileName in fileNames)
                {
                    decryptedFiles.Add(Path.GetTempFileName());
                    File.Copy(fileName, decryptedFiles.Last(), true);
                    DoDecrypt(decryptedFiles.Last(), ownerPassword, userPassword);
                }

                var fileBytes = UPDF.Writer.PdfMerger.Merge(decryptedFiles.ToArray());


                File.WriteAllBytes(outFile, fileBytes);
            }
            finally
            {
                decryptedFiles.ForEach(File.Delete);
            }

            DoEncrypt(outFile, ownerPassword, userPassword);
        }

        public static bool MergeMultiplePDFs(string pipedfileNames, string outFile, string userPassword, string ownerPassword)
        {
            bool bTemp = false;
            string fTemp = null;

            try
            {
                var fileNames = pipedfileNames.Split('|');

                for (int i = 0; i < fileNames.Length; i++)
                {
                    if (fileNames[i] == ".")
                    {
                        bTemp = true;
                        fileNames[i] = outFile;
                    }
                }
                fTemp = bTemp ? Path.GetDirectoryName(outFile) + @"\tmp-" + Path.GetFileName(outFile) : outFile;
                CombineMultiplePDFs(new List<String>(fileNames), fTemp, userPassword, ownerPassword);

                if (bTemp)
                {
                    File.Copy(fTemp, outFile, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("PDFs verknüpfen fehlgeschlagen!\n" + ex.Message);
                return false;
            }
            finally
            {
                if (bTemp && !string.IsNullOrEmpty(fTemp))
                {
                    File.Delete(fTemp);
                }
            }
        }

        public static bool ToPDF(string pathFile, string pathPDFFile, string ownerPassword, string userPassword, bool append)
        {
            try
            {
                string tempOut = null;
                FileStream pdfStream = null;
                bool bPDFandAttach = Path.GetExtension(pathFile).Equals(".PDF", StringComparison.CurrentCultureIgnoreCase);
                iTextSharp.text.Rectangle size = null;

                try
                {
                    if (!bPDFandAttach)
                    {
                        string dest = pathPDFFile;
                        if (append)
                        {
                            dest = tempOut = Path.GetDirectoryName(pathPDFFile) + @"\tmp-" + Path.GetFileName(pathPDFFile);
                        }


                        using (Bitmap bitmap = new Bitmap(pathFile))
                        {
                            size = new iTextSharp.text.Rectangle(0, 0, bitmap.Width, bitmap.Height);
                        }

                        Document document = new Document(size, 0, 0, 0, 0);
                        pdfStream = new FileStream(dest, FileMode.Create);
                        PdfWriter writer = PdfWriter.GetInstance(document, pdfStream);
                        if (writer == null)
                        {
                            return false;
                        }

                        if (!append && (!string.IsNullOrEmpty(userPassword) || !string.IsNullOrEmpty(ownerPassword)))
                        {
                            writer.SetEncryption(PdfWriter.ENCRYPTION_AES_128, userPassword, ownerPassword, iTextSharp.text.pdf.PdfWriter.ALLOW_PRINTING
                                    | iTextSharp.text.pdf.PdfWriter.ALLOW_SCREENREADERS);
                        }
                        document.Open();
                        var image = iTextSharp.text.Image.GetInstance(pathFile);
                        document.NewPage();
                        document.Add(image);
                        document.Close();
                        writer.Close();
                        pdfStream.Close();
                    }
                    else if (append)
                    {
                        tempOut = pathFile;
                    }
                    else
                    {
                        File.Copy(pathFile, pathPDFFile);
                    }

                    if (append)
                    {
                        string tempFile = null;
                        try
                        {
                            tempFile = Path.GetDirectoryName(pathPDFFile) + "\\out-" + Path.GetFileName(pathPDFFile);
                            CombineMultiplePDFs(new List<string>() { pathPDFFile, tempOut }, tempFile, userPassword, ownerPassword);

                            File.Delete(pathPDFFile);
                            File.Copy(tempFile, pathPDFFile);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("PDFs verknüpfen fehlgeschlagen!\n" + ex.Message);
                            return false;
                        }
                        finally
                        {
                            if (!string.IsNullOrEmpty(tempFile))
                            {
                                File.Delete(tempFile);
                            }
                        }
                    }

                    return true;
                }
                catch (DocumentException dex)
                {
                    MessageBox.Show(dex.Message);
                }
                catch (IOException ioex)
                {
                    MessageBox.Show(ioex.Message);
                }
                finally
                {
                    pdfStream?.Close();
                    if (append && !bPDFandAttach && !string.IsNullOrEmpty(tempOut))
                    {
                        File.Delete(tempOut);
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        public static bool EncryptPDF(string pathPDFFile, string ownerPassword, string userPassword)
        {
            return DoEncrypt(pathPDFFile, ownerPassword, userPassword);
        }

        private static string ListAttachmentFilesCP(string pathPDFFile, int codepage)
        {
            string attachmentFiles = string.Empty;
            if (!File.Exists(pathPDFFile))
            {
                MessageBox.Show(string.Concat("Datei ", pathPDFFile, " nicht gefunden!"));
                return attachmentFiles;
            }

            try
            {
                using (Pdf pdfDocument = Pdf.Open(pathPDFFile))
                {
                    if (pdfDocument.Advanced.TryGetEmbeddedFiles(out IReadOnlyList<Cont.EmbeddedFile> embeddedFiles) && embeddedFiles.Count > 0)
                    {
                        Encoding encoding = null;
                        if (codepage >= 0)
                        {
                            encoding = Encoding.GetEncoding(codepage);
                        }
                        string del = string.Empty;
                        foreach (Cont.EmbeddedFile file in embeddedFiles)
                        {
                            if (encoding != null)
                            {
                                var bytes = Encoding.UTF8.GetBytes(file.Name);
                                attachmentFiles += del + (encoding.GetString(bytes));
                            }
                            else
                            {
                                attachmentFiles += del + (file.Name);
                            }
                            del = "\t";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return attachmentFiles;
        }

        public static string ListAttachmentFilesCodepage(string pathPDFFile, int codepage)
        {
            return ListAttachmentFilesCP(pathPDFFile, codepage);
        }


        public static string ListAttachmentFiles(string pathPDFFile)
        {
            return ListAttachmentFilesCP(pathPDFFile, Encoding.BigEndianUnicode.CodePage);
        }

        public static bool DoDecrypt(string file, string OwnerPassword, string UserPassword)
        {
            if (string.IsNullOrEmpty(OwnerPassword) || string.IsNullOrEmpty(UserPassword))
            {
                return true;
            }

            var parsingOptions = new UPDF.ParsingOptions()
            {
                Passwords = new List<string> { OwnerPassword, UserPassword }
            };

            try
            {
                byte[] returnByte = null;

                using (var builder = new UPDF.Writer.PdfDocumentBuilder())
                {
                    using (Pdf doc = UPDF.PdfDocument.Open(file, parsingOptions))
                    {
                        for (int i = 1; i <= doc.NumberOfPages; i++)
                        {
                            builder.AddPage(doc, i);
                        }
                    }
                    returnByte = builder.Build();
                }
                File.WriteAllBytes(file, returnByte);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        public static bool GetAttachmentContent(string pathPDFFile, string filename, StringBuilder result, ref IntPtr resLength)
        {
            int codepage = Encoding.BigEndianUnicode.CodePage;

            if (result == null && resLength.ToInt32() < 0)
            {
                // Ansi
                codepage = -resLength.ToInt32();
                resLength = new IntPtr(0);
            }

            if (resLength.ToInt32() > 0 && !string.IsNullOrEmpty(currentContent))
            {
                result.Append(currentContent.Substring(0, resLength.ToInt32() - 1));
                currentContent = string.Empty;
                currentContentLength = 0;
                return true;
            }



            if (!File.Exists(pathPDFFile))
            {
                MessageBox.Show(string.Concat("Datei ", pathPDFFile, " nicht gefunden!"));
                return false;
            }

            try
            {
                using (Pdf pdfDocument = Pdf.Open(pathPDFFile))
                {
                    if (pdfDocument.Advanced.TryGetEmbeddedFiles(out IReadOnlyList<Cont.EmbeddedFile> embeddedFiles) && embeddedFiles.Count > 0)
                    {
                        Encoding encodingInput = System.Text.Encoding.GetEncoding(codepage);

                        foreach (Cont.EmbeddedFile file in embeddedFiles)
                        {
                            bool bFilefound = file.Name.CompareTo(filename) == 0;
                            if (!bFilefound)
                            {
                                var bname = Encoding.UTF8.GetBytes(file.Name);
                                bFilefound = encodingInput.GetString(bname).CompareTo(filename) == 0;
                            }
                            if (bFilefound)
                            {
                                byte[] bytes = file.Bytes.ToArray();

                                currentContent = Encoding.UTF8.GetString(bytes);

                                currentContentLength = currentContent.Length;

                                if (resLength.ToInt32() == 0)
                                {
                                    resLength = new IntPtr(currentContent.Length + 1);
                                }
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        public static bool GetContent(StringBuilder result, int length)
        {
            if (currentContentLength == length - 1)
            {
                result.Append(currentContent);
                currentContent = string.Empty;
                currentContentLength = 0;
                return true;
            }

            return false;
        }

        private static string currentContent = string.Empty;
        private static int currentContentLength = 0;

        static int errorHlp = -999;

        private static bool XMLInvoice(string xml, out string art)
        {
            try
            {
                errorHlp = -400;
                XmlDocument xmlDocument = new XmlDocument();

                errorHlp = -404;
                xmlDocument.LoadXml(xml);

                errorHlp = -408;
                // Get the document element
                XmlElement root = xmlDocument.DocumentElement;

                if (root.LocalName == "CrossIndustryDocument")
                {
                    art = "CrossIndustryDocument";
                    return true;
                }

                if (root.LocalName == "CrossIndustryInvoice")
                {
                    art = "CrossIndustryInvoice";
                    return true;
                }

                if (root.NamespaceURI == "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2")
                {
                    art = "UBLInvoice";
                    return true;
                }

                art = string.Empty;
                errorHlp = 0;
            }
            catch
            {
                art = string.Empty;
            }

            return false;
        }

        public static bool TestERechnung(string pathFile, StringBuilder result, ref IntPtr resLength)
        {
            if (!File.Exists(pathFile))
            {
                resLength = new IntPtr(-1);
                return false;
            }

            if (resLength.ToInt32() > 0 && !string.IsNullOrEmpty(currentContent))
            {
                result.Append(currentContent.Substring(0, resLength.ToInt32() - 1));
                currentContent = string.Empty;
                currentContentLength = 0;
                return true;
            }

            int err = -5;

            if (Path.GetExtension(pathFile).ToLower() == ".pdf")
            {
                try
                {
                    using (Pdf pdfDocument = Pdf.Open(pathFile))
                    {
                        err = -100;
                        if (pdfDocument.Advanced.TryGetEmbeddedFiles(out IReadOnlyList<Cont.EmbeddedFile> embeddedFiles) && embeddedFiles.Count > 0)
                        {
                            err = -102;
                            foreach (Cont.EmbeddedFile file in embeddedFiles)
                            {
                                err = -104;
                                string content = Encoding.UTF8.GetString(file.Bytes.ToArray());
                                int posOfXML = content.IndexOf('<');
                                if (posOfXML > 0)
                                {
                                    content = content.Substring(posOfXML, content.Length - posOfXML);
                                }

                                if (CheckXMLIsERechnung(ref resLength, content))
                                {
                                    return true;
                                }
                                err = errorHlp;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }


            if (err == -5)
            {
                try
                {
                    err = -200;
                    string content = File.ReadAllText(pathFile, Encoding.UTF8);

                    if (CheckXMLIsERechnung(ref resLength, content))
                    {
                        return true;
                    }
                    err = errorHlp;
                }
                catch
                {
                }
            }

            resLength = new IntPtr(err);
            return false;
        }


        public static bool IsERechnung(string pathFile, StringBuilder result, ref IntPtr resLength)
        {
            return TestERechnung(pathFile, result, ref resLength);
        }

        private static bool CheckXMLIsERechnung(ref IntPtr resLength, string content)
        {
            errorHlp = -300;
            if (XMLInvoice(content, out string art))
            {
                currentContent = art + "|" + content;
                currentContentLength = currentContent.Length;
                resLength = new IntPtr(currentContentLength + 1);
                return true;
            }

            currentContent = string.Empty;
            currentContentLength = 0;
            return false;
        }

        public static bool ERechnungService(string pathFile, string pathOutputFile, string apiKey, bool validate)
        {
            IntPtr resLength = new IntPtr(-1);
            if (TestERechnung(pathFile, null, ref resLength))
            {
                // read current content
                StringBuilder result = new StringBuilder();
                if (TestERechnung(pathFile, result, ref resLength))
                {
                    string[] tokens = result.ToString().Split('|');
                    int count = tokens.Count();
                    if (count < 2)
                    {
                        return false;
                    }

                    var invoiceData = "";
                    for (var i = 1; i < tokens.Count(); i++)
                    {
                        var del = i > 1 ? "|" : "";
                        invoiceData += del + tokens[i];
                    }

                    if (invoiceData.Length == 0)
                    {
                        return false;
                    }

                    var url = Environment.GetEnvironmentVariable("ERECHNUNG_URL") ?? "https://erechnung.example";
                    if (validate)
                    {
                        url += "?action=validate";
                    }

                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

                    Cursor.Current = Cursors.WaitCursor;

                    using (var httpClient = new HttpClient())
                    {
                        var stringContent = new ByteArrayContent(Encoding.UTF8.GetBytes(invoiceData));

                        httpClient.DefaultRequestHeaders.Accept.Clear();
                        httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/pdf"));
                        stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                        stringContent.Headers.Add("x-api-key", apiKey);

                        HttpResponseMessage response = httpClient.PostAsync(url, stringContent).Result;

                        if (response.IsSuccessStatusCode)
                        {
                            byte[] responseData = Convert.FromBase64String(response.Content.ReadAsStringAsync().Result);
                            File.WriteAllBytes(pathOutputFile, responseData);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public static bool VisualizeERechnung(string pathFile, string pathVisualizedPdf, string apiKey)
        {
            return ERechnungService(pathFile, pathVisualizedPdf, apiKey, false);
        }

        public static bool ValidateERechnung(string pathFile, string pathXMLReport, string apiKey)
        {
            return ERechnungService(pathFile, pathXMLReport, apiKey, true);
        }

        public static int AddAttachment(string pathPDFFileIn, string pathPDFFileOut, string embeddedFile, string gsDir)
        {
            if (!File.Exists(pathPDFFileIn))
            {
                MessageBox.Show(string.Concat("Datei ", pathPDFFileIn, " nicht gefunden!"));
                return -1;
            }

            string gswin = gsDir + @"\gswin32c.exe";

            if (!File.Exists(gswin))
            {
                MessageBox.Show(string.Concat(gswin, " nicht gefunden!"));
                return -2;
            }

            try
            {
                string fileOut = Path.GetDirectoryName(pathPDFFileOut) + "\\temp.pdf";
                if (File.Exists(fileOut))
                {
                    File.Delete(fileOut);
                }
                string parameters = "-dPDFA=3 -sColorConversionStrategy=RGB -sDEVICE=pdfwrite -dPDFACompatibilityPolicy=1 -dPDFSETTINGS=/default -dAutoRotatePages=/All "
                    + "-sMyFileToEmbed=\"" + embeddedFile + "\" -sMyMimeType=text/xml -sMyFileName=\"factur-x.xml\" "
                    + "-dNOPAUSE -dBATCH -dQUIET -o \"" + fileOut + "\" PDFA_def_attach.ps \"" + pathPDFFileIn + "\"";

                ProcessStartInfo gswinStartInfo = new ProcessStartInfo
                {
                    FileName = gswin,
                    Arguments = parameters,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = gsDir
                };

                try
                {
                    using (Process proc = new Process { StartInfo = gswinStartInfo })
                    {
                        proc.Start();
                        var errorOutput = proc.StandardError.ReadToEndAsync();
                        proc.StandardOutput.ReadToEnd();
                        errorOutput.Wait();
                        proc.WaitForExit();
                        if (AddMetaData(pathPDFFileOut, fileOut))
                        {
                            return proc.ExitCode;
                        }
                        return -5;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return -3;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return -4;
        }

        public static void AddAttachmentToPdfA3(string inputPdfPath, string outputPdfPath, string attachmentPath)
        {
            // Creation of the output document
            using (System.IO.FileStream os = new System.IO.FileStream(outputPdfPath, FileMode.Create))
            {
                using (Document document = new Document())
                {
                    PdfAWriter writer = PdfAWriter.GetInstance(document, os, PdfAConformanceLevel.PDF_A_3B);
                    document.Open();

                    // XMP Metadata
                    writer.CreateXmpMetadata();

                    byte[] iccProfileData;
                    using (Stream iccStream = typeof(VALVAREXClass).Assembly.GetManifestResourceStream("VALVAREX.sRGB.icc"))
                    {
                        if (iccStream == null)
                        {
                            throw new FileNotFoundException("Die Ressource 'sRGB.icc' wurde nicht gefunden.");
                        }

                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            iccStream.CopyTo(memoryStream);
                            iccProfileData = memoryStream.ToArray();
                        }
                    }

                    // Laden des ICC-Profils
                    ICC_Profile icc = ICC_Profile.GetInstance(iccProfileData);
                    writer.SetOutputIntents("Custom", "", "http://www.color.org", "sRGB IEC61966-2.1", icc);

                    // Einlesen des vorhandenen PDF-Dokuments
                    PdfReader reader = new PdfReader(inputPdfPath);

                    // Direktes Anhängen des bestehenden PDF-Inhalts, um Konvertierung in PDF/A-3 zu erreichen
                    PdfContentByte cb = writer.DirectContent;


                    for (int pageNumber = 1; pageNumber <= reader.NumberOfPages; pageNumber++)
                    {
                        document.NewPage();
                        PdfImportedPage importedPage = writer.GetImportedPage(reader, pageNumber);
                        cb.AddTemplate(importedPage, 0, 0);
                    }

                    // Einbetten der XML-Datei in das PDF/A-3-Dokument
                    PdfFileSpecification fs = PdfFileSpecification.FileEmbedded(
                        writer,
                        attachmentPath,
                        System.IO.Path.GetFileName(attachmentPath),
                        null,
                        false,
                        "text/xml",
                        null);

                    fs.Put(new PdfName("AFRelationship"), new PdfName("Data"));
                    writer.AddFileAttachment(System.IO.Path.GetFileName(attachmentPath), fs);

                    PdfArray afArray = new PdfArray();
                    afArray.Add(fs.Reference);
                    writer.ExtraCatalog.Put(new PdfName("AF"), afArray);

                    document.Close();
                    reader.Close();
                }
            }

            // Embedd Meta Data by Factur-X specification
            AddMetaData(outputPdfPath);
        }

        private static bool AddMetaData(string pathPDFFileOut)
        {
            string outfile = Path.GetTempFileName();

            try
            {
                File.Copy(pathPDFFileOut, outfile, true);

                return AddMetaData(pathPDFFileOut, outfile);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            finally
            {
                if (File.Exists(outfile))
                {
                    File.Delete(outfile);
                }
            }
        }

        private static bool AddMetaData(string pathPDFFileOut, string fileTemp)
        {
            // Read precombined PDF and add metadata
            using (FileStream inputStream = new FileStream(fileTemp, FileMode.Open, FileAccess.Read))
            {
                using (FileStream outputStream = new FileStream(pathPDFFileOut, FileMode.Create, FileAccess.Write))
                {
                    // Read the PDF file
                    PdfReader pdfReader = new PdfReader(inputStream);
                    PdfStamper pdfStamper = new PdfStamper(pdfReader, outputStream);


                    string createDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");


                    // Add Metadata
                    string xmpMetadata = @"<rdf:RDF xmlns:rdf=""http://www.w3.org/1999/02/22-rdf-syntax-ns#"">
      <rdf:Description xmlns:xmp=""http://ns.adobe.com/xap/1.0/""
                       rdf:about=""""
                       xmp:CreateDate=""" + createDate + @"""
                       xmp:CreatorTool=""LANRAVAN PDF""
                       xmp:ModifyDate=""" + createDate + @"""/>
      <rdf:Description xmlns:pdf=""http://ns.adobe.com/pdf/1.3/""
                       pdf:Producer=""LANRAVAN AG""
                       rdf:about=""""/>
      <rdf:Description xmlns:pdfaid=""http://www.aiim.org/pdfa/ns/id/""
                       pdfaid:conformance=""B""
                       pdfaid:part=""3""
                       rdf:about=""""/>
      <rdf:Description xmlns:fx=""urn:factur-x:pdfa:CrossIndustryDocument:invoice:1p0#""
                       rdf:about="""">
         <fx:DocumentType>INVOICE</fx:DocumentType>
         <fx:DocumentFileName>factur-x.xml</fx:DocumentFileName>
         <fx:Version>1.0</fx:Version>
         <fx:ConformanceLevel>EN 16931</fx:ConformanceLevel>
      </rdf:Description>
      <rdf:Description xmlns:pdfaExtension=""http://www.aiim.org/pdfa/ns/extension/""
                       xmlns:pdfaField=""http://www.aiim.org/pdfa/ns/field#""
                       xmlns:pdfaProperty=""http://www.aiim.org/pdfa/ns/property#""
                       xmlns:pdfaSchema=""http://www.aiim.org/pdfa/ns/schema#""
                       xmlns:pdfaType=""http://www.aiim.org/pdfa/ns/type#""
                       rdf:about="""">
         <pdfaExtension:schemas>
            <rdf:Bag>
               <rdf:li rdf:parseType=""Resource"">
                  <pdfaSchema:schema>Factur-X PDFA Extension Schema</pdfaSchema:schema>
                  <pdfaSchema:namespaceURI>urn:factur-x:pdfa:CrossIndustryDocument:invoice:1p0#</pdfaSchema:namespaceURI>
                  <pdfaSchema:prefix>fx</pdfaSchema:prefix>
                  <pdfaSchema:property>
                     <rdf:Seq>
                        <rdf:li rdf:parseType=""Resource"">
                           <pdfaProperty:name>DocumentFileName</pdfaProperty:name>
                           <pdfaProperty:valueType>Text</pdfaProperty:valueType>
                           <pdfaProperty:category>external</pdfaProperty:category>
                           <pdfaProperty:description>name of the embedded XML invoice file</pdfaProperty:description>
                        </rdf:li>
                        <rdf:li rdf:parseType=""Resource"">
                           <pdfaProperty:name>DocumentType</pdfaProperty:name>
                           <pdfaProperty:valueType>Text</pdfaProperty:valueType>
                           <pdfaProperty:category>external</pdfaProperty:category>
                           <pdfaProperty:description>INVOICE</pdfaProperty:description>
                        </rdf:li>
                        <rdf:li rdf:parseType=""Resource"">
                           <pdfaProperty:name>Version</pdfaProperty:name>
                           <pdfaProperty:valueType>Text</pdfaProperty:valueType>
                           <pdfaProperty:category>external</pdfaProperty:category>
                           <pdfaProperty:description>The actual version of the ZUGFeRD data</pdfaProperty:description>
                        </rdf:li>
                        <rdf:li rdf:parseType=""Resource"">
                           <pdfaProperty:name>ConformanceLevel</pdfaProperty:name>
                           <pdfaProperty:valueType>Text</pdfaProperty:valueType>
                           <pdfaProperty:category>external</pdfaProperty:category>
                           <pdfaProperty:description>The conformance level of the ZUGFeRD data</pdfaProperty:description>
                        </rdf:li>
                     </rdf:Seq>
                  </pdfaSchema:property>
               </rdf:li>
            </rdf:Bag>
         </pdfaExtension:schemas>
      </rdf:Description>
   </rdf:RDF>";
                    pdfStamper.XmpMetadata = Encoding.UTF8.GetBytes(xmpMetadata);

                    pdfStamper.Close();
                    pdfReader.Close();
                }
            }

            return true;
        }



        public Boolean? IsAdobePDFControl;
        private AxAcroPDF adobePDF;
        private PdfViewer chromiumPDF;

        private System.Drawing.Graphics m_hAcrobatGraphics;


        public VALVAREXClass()
        {
            m_hAcrobatGraphics = null;
        }

        public void Destroy()
        {
            if (!IsAdobePDFControl.HasValue)
            {
                return;
            }

            if (adobePDF != null)
            {
                if (m_hAcrobatGraphics != null)
                {
                    m_hAcrobatGraphics.Dispose();
                }
                try
                {
                    adobePDF.Dispose();
                }
                catch (Exception ex)
                {
                }
                this.adobePDF = null;
            }

            if (chromiumPDF != null)
            {
                chromiumPDF.Dispose();
                chromiumPDF = null;
            }
        }

        private AxAcroPDF CreateAdobePDFObject()
        {
            // adobePDF
            this.IsAdobePDFControl = true;
            this.adobePDF = new AxAcroPDF();
            ((System.ComponentModel.ISupportInitialize)(this.adobePDF)).BeginInit();
            this.adobePDF.Dock = System.Windows.Forms.DockStyle.Fill;
            this.adobePDF.Enabled = true;
            this.adobePDF.Location = new System.Drawing.Point(0, 0);
            this.adobePDF.Name = "adobePDF";
            this.adobePDF.OcxState = Resource.OcxState;
            this.adobePDF.Size = new System.Drawing.Size(600, 397);
            this.adobePDF.TabIndex = 0;
            ((System.ComponentModel.ISupportInitialize)(this.adobePDF)).EndInit();

            return this.adobePDF;
        }

        private PdfViewer CreateChromiumPDFObject()
        {
            IsAdobePDFControl = false;
            this.chromiumPDF = new PdfViewer
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Enabled = true,
                Location = new System.Drawing.Point(0, 0),
                Name = "chromiumPDF",
                Size = new System.Drawing.Size(600, 397),
                TabIndex = 0
            };

            return this.chromiumPDF;
        }

        public static void FillPDFwithValues(string pdfSource, string pdfOutput, string FieldsValue, string password)
        {
            Dictionary<string, string> fieldValues = new Dictionary<string, string>();

            var fv = FieldsValue.Split(new[] { "m=" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var it in fv)
            {
                var elem = it.Split('|');
                var key = elem[0].Trim();
                var val = elem[1].Trim();

                if (!fieldValues.ContainsKey(key))
                {
                    fieldValues.Add(key, val);
                }
                else
                {
                    Console.WriteLine("field " + key + " bereits belegt!");
                }
            }

            if (!File.Exists(pdfSource))
            {
                Console.WriteLine("File not found: {0}", pdfSource);
                return;
            }

            PdfReader pdfReader;
            if (!string.IsNullOrWhiteSpace(password))
            {
                ASCIIEncoding encode = new ASCIIEncoding();
                pdfReader = new PdfReader(pdfSource, encode.GetBytes(password));
            }
            else
            {
                pdfReader = new PdfReader(pdfSource);
            }
            string output = pdfOutput;
            if (string.IsNullOrWhiteSpace(output))
            {
                output = pdfSource.ToLower().Replace(".pdf", ".filled.pdf");
            }
            FileStream outputStream = new FileStream(output, FileMode.Create);
            PdfStamper pdfStamper = new PdfStamper(pdfReader, outputStream);

            AcroFields fields = pdfStamper.AcroFields;

            foreach (KeyValuePair<string, string> kvp in fieldValues)
            {
                fields.SetField(kvp.Key, kvp.Value);
            }

            pdfStamper.FormFlattening = false;
            pdfStamper.Close();
            outputStream.Close();
            pdfReader.Close();
        }

        public static void RotatePDF(string pdfSource, string pdfOutput, int rotationAngle)
        {
            if (!File.Exists(pdfSource))
            {
                Console.WriteLine("File not found: {0}", pdfSource);
                return;
            }

            byte[] returnByte = null;

            using (var builder = new UglyToad.PdfPig.Writer.PdfDocumentBuilder())
            {
                using (UglyToad.PdfPig.PdfDocument doc = UglyToad.PdfPig.PdfDocument.Open(pdfSource, null))
                {
                    foreach (Cont.Page page in doc.GetPages())
                    {
                        int newangle = (page.Rotation.Value + rotationAngle) % 360;
                        Cont.PageRotationDegrees newrotation = new Cont.PageRotationDegrees(newangle);
                        builder.AddPage(doc, page.Number).SetRotation(newrotation);
                    }
                }
                returnByte = builder.Build();
            }

            File.WriteAllBytes(pdfOutput, returnByte);
        }

        public static void PrintPDF(string pdf, string passwordPDF)
        {
            if (!File.Exists(pdf))
            {
                Console.WriteLine("File not found: {0}", pdf);
                return;
            }

            using (PdfDocument doc = PdfDocument.Load(pdf, passwordPDF))
            using (PrintDialog dlg = new PrintDialog())
            {
                using (System.Drawing.Printing.PrintDocument pd = doc.CreatePrintDocument(PdfPrintMode.CutMargin))
                {
                    dlg.AllowSomePages = true;
                    dlg.Document = pd;
                    dlg.UseEXDialog = true;
                    dlg.Document.PrinterSettings.FromPage = 1;
                    dlg.Document.PrinterSettings.ToPage = doc.PageCount;

                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        try
                        {
                            if (dlg.Document.PrinterSettings.FromPage <= doc.PageCount)
                            {
                                dlg.Document.Print();
                            }
                            return;
                        }
                        catch { return; }
                    }
                }
            }
        }


        public void LoadPDFDocument(string filename)
        {
            if (!IsAdobePDFControl.HasValue)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(filename))
            {
                // clear file name
                try
                {
                    if (IsAdobePDFControl.Value)
                    {
                        adobePDF.src = null;
                    }
                    else if (chromiumPDF.Document != null)
                    {
                        chromiumPDF.Document.Dispose();
                        chromiumPDF.Document = null;
                    }
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                try
                {
                    if (IsAdobePDFControl.Value)
                    {
                        if (m_hAcrobatGraphics != null)
                        {
                            m_hAcrobatGraphics.Dispose();
                        }
                        m_hAcrobatGraphics = adobePDF.CreateGraphics();
                        adobePDF.LoadFile(filename);
                    }
                    else
                    {
                        string passwordPDF = null;

                        if (chromiumPDF.Document != null)
                        {
                            chromiumPDF.Document.Dispose();
                            chromiumPDF.Document = null;
                        }

                        while (true)
                        {
                            try
                            {
                                chromiumPDF.Document = PdfDocument.Load(filename, passwordPDF);
                                break;
                            }
                            catch (PdfiumViewer.PdfException pdfEx)
                            {
                                if (pdfEx.Error == PdfError.InvalidFormat)
                                {
                                    MessageBox.Show("Die PDF-Datei scheint defekt oder kein PDF-Dokument zu sein.\nEine Anzeige der Datei ist daher leider nicht möglich.", "Datei ist defekt oder keine PDF-Datei"
                                    , MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }

                                if (pdfEx.Error == PdfError.PasswordProtected)
                                {
                                    PasswordAbfrage dlg = new PasswordAbfrage();

                                    if (dlg.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(dlg.Passwort))
                                    {
                                        passwordPDF = dlg.Passwort;
                                        continue;
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        public void PrintPDFDocument()
        {
            if (!IsAdobePDFControl.HasValue)
            {
                return;
            }

            if (IsAdobePDFControl.Value)
            {
                adobePDF.printWithDialog();
            }
            else
            {
                chromiumPDF.PrintDocument();
            }
        }

        public static bool RemovePDFPasswordAndCheckCorruption(string filePDF, string tempDirectory)
        {
            try
            {
                using (PdfDocument doc = PdfDocument.Load(filePDF))
                {
                }
            }
            catch (PdfiumViewer.PdfException pdfEx)
            {
                if (pdfEx.Error == PdfError.InvalidFormat)
                {
                    // corrupt file -> no further action neccessary 
                    return false;
                }

                if (pdfEx.Error == PdfError.PasswordProtected)
                {
                    // ask for password string
                    PasswordAbfrage dlg = new PasswordAbfrage();
                    if (dlg.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(dlg.Passwort))
                    {
                        try
                        {
                            using (PdfDocument doc = PdfDocument.Load(filePDF, dlg.Passwort))
                            {
                                doc.RemovePassword(filePDF);
                            }
                        }
                        catch (Exception ex)
                        {
                            // wrong password was given
                            return false;
                        }
                    }
                    else
                    {
                        // no password given
                        return false;
                    }
                }
            }

            // all well
            return true;
        }

        public void SavePDFDocument()
        {
            if (!IsAdobePDFControl.HasValue)
            {
                return;
            }

            if (!IsAdobePDFControl.Value)
            {
                chromiumPDF.SaveDocument();
            }
        }

        public Control GetPDFControl()
        {
            if (adobePDF != null)
            {
                return adobePDF;
            }
            else if (chromiumPDF != null)
            {
                return chromiumPDF;
            }
            return null;
        }

        public void CreatePDFControl(bool adobeControl)
        {
            if (adobeControl)
            {
                adobePDF = CreateAdobePDFObject();
            }
            else
            {
                chromiumPDF = CreateChromiumPDFObject();
            }
        }

        public void ZoomIn()
        {
            if (!IsAdobePDFControl.HasValue)
            {
                return;
            }

            if (!IsAdobePDFControl.Value)
            {
                chromiumPDF.ZoomIn();
            }
        }

        public void ZoomOut()
        {
            if (!IsAdobePDFControl.HasValue)
            {
                return;
            }

            if (!IsAdobePDFControl.Value)
            {
                chromiumPDF.ZoomOut();
            }
        }

        public void ZoomFit()
        {
            if (!IsAdobePDFControl.HasValue)
            {
                return;
            }

            if (!IsAdobePDFControl.Value)
            {
                chromiumPDF.ZoomFit();
            }
        }

        public int GetPageCount()
        {
            if (!IsAdobePDFControl.HasValue)
            {
                return 1;
            }

            if (!IsAdobePDFControl.Value)
            {
                return chromiumPDF.GetPageCount();
            }

            return 1;
        }

        public void SetCurrentPage(int index)
        {
            if (!IsAdobePDFControl.HasValue)
            {
                return;
            }

            if (!IsAdobePDFControl.Value)
            {
                chromiumPDF.SetCurrentPage(index);
            }
        }

        public int GetCurrentPage()
        {
            if (!IsAdobePDFControl.HasValue)
            {
                return 1;
            }

            if (!IsAdobePDFControl.Value)
            {
                return chromiumPDF.GetCurrentPage();
            }

            return 1;
        }

        public void RotateLeft()
        {
            if (!IsAdobePDFControl.HasValue)
            {
                return;
            }

            if (!IsAdobePDFControl.Value)
            {
                chromiumPDF.RotateLeft();
            }
        }

        public void RotateRight()
        {
            if (!IsAdobePDFControl.HasValue)
            {
                return;
            }

            if (!IsAdobePDFControl.Value)
            {
                chromiumPDF.RotateRight();
            }
        }

        public static int GetPageCountFromFile(string pdfFile)
        {
            int pageCount = 0;

            using (var fileStream = File.OpenRead(pdfFile))
            {
                using (var doc = PdfDocument.Load(fileStream))
                {
                    pageCount = doc.PageCount;
                }
            }

            return pageCount;
        }

        public static void GetPDFFieldValues(string pdf, string password)
        {
            using (UPDF.PdfDocument pdfDocument = UPDF.PdfDocument.Open(pdf, new UPDF.ParsingOptions { Password = password }))
            {
                // Überprüfen, ob das Dokument Formularfelder enthält
                if (pdfDocument.TryGetForm(out Acro.AcroForm acroForm))
                {
                    foreach (var field in acroForm.Fields)
                    {
                        GetFields(field);
                    }

                }
                else
                {
                    Console.WriteLine("Das Dokument enthält keine Formularfelder.");
                }

            }
        }

        private static void GetFields(Acro.Fields.AcroFieldBase fieldBase)
        {
            if (fieldBase.FieldType == Acro.Fields.AcroFieldType.Text)
            {
                var pair = Acro.AcroFormExtensions.GetFieldValue(fieldBase);
                string name = pair.Key;
                string value = pair.Value;
                Console.WriteLine($"{name}: {value}");
                return;
            }

            var children = Acro.AcroFormExtensions.GetFields(fieldBase);
            foreach(var child in children.Where(c => c != fieldBase))
            {
                GetFields(child);
            }
        }

        public static void SetPDFBackground(string existingPdfPath, string backgroundImagePath)
        {
            // Lese das existierende PDF-Dokument ein
            PdfReader reader = new PdfReader(existingPdfPath);

            // Erstelle einen temporären Ausgabedateipfad und lösche die vorhandene Datei
            string tempOutputPath = existingPdfPath + ".back.pdf";
            if (File.Exists(tempOutputPath))
            {
                File.Delete(tempOutputPath);
            }

            // Öffne den FileStream für die Ausgabe
            using (FileStream fileStream = new FileStream(tempOutputPath, FileMode.Create, FileAccess.Write))
            {
                // Erstelle einen PdfStamper zum Bearbeiten des PDF-Dokuments
                PdfStamper stamper = new PdfStamper(reader, fileStream);

                // Anzahl der Seiten im PDF
                int numberOfPages = reader.NumberOfPages;



                // Erstelle ein Bild-Objekt aus dem angegebenen Bildpfad
                iTextSharp.text.Image backgroundImage = iTextSharp.text.Image.GetInstance(backgroundImagePath);

                // Für jede Seite im PDF
                for (int i = 1; i <= numberOfPages; i++)
                {
                    // Hole die Größe der PDF-Seite zusammen mit Rotation
                    iTextSharp.text.Rectangle pageSize = reader.GetPageSizeWithRotation(i);

                    // Positioniere und skaliere das Bild
                    backgroundImage.SetAbsolutePosition(0, 0);
                    backgroundImage.ScaleAbsolute(pageSize.Width, pageSize.Height);

                    // Füge das Bild als Unter-Inhalt ein (hinter dem vorhandenen Inhalt)
                    PdfContentByte under = stamper.GetUnderContent(i);
                    under.AddImage(backgroundImage);
                }

                // Schließe den PdfStamper
                stamper.Close();
            }

            // Schließe den PdfReader
            reader.Close();

            // Ersetze das Originaldokument mit dem bearbeiteten Dokument
            File.Copy(tempOutputPath, existingPdfPath, true);
            File.Delete(tempOutputPath);
        }

        public static bool SetPDFBackgroundText(string existingPdfPath, string watermarkText)
        {
            try
            {
                // Lese das existierende PDF-Dokument ein
                PdfReader reader = new PdfReader(existingPdfPath);

                // Erstelle einen temporären Ausgabedateipfad und lösche die vorhandene Datei
                string tempOutputPath = existingPdfPath + ".watermark.pdf";
                if (File.Exists(tempOutputPath))
                {
                    File.Delete(tempOutputPath);
                }

                // Öffne den FileStream für die Ausgabe
                using (FileStream fileStream = new FileStream(tempOutputPath, FileMode.Create, FileAccess.Write))
                {
                    // Erstelle einen PdfStamper zum Bearbeiten des PDF-Dokuments
                    PdfStamper stamper = new PdfStamper(reader, fileStream);

                    // Anzahl der Seiten im PDF
                    int numberOfPages = reader.NumberOfPages;

                    // Wasserzeichenparameter
                    // Opazität des Wasserzeichens
                    PdfGState graphicsState = new PdfGState
                    {
                        FillOpacity = 0.3f // Opazität des Wasserzeichens
                    };

                    // Schriftart erstellen
                    BaseFont baseFont = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, false);

                    // Für jede Seite im PDF
                    for (int i = 1; i <= numberOfPages; i++)
                    {
                        // Hole die Größe der PDF-Seite zusammen mit Rotation
                        iTextSharp.text.Rectangle pageSize = reader.GetPageSizeWithRotation(i);

                        // Berechne die Mitte der Seite
                        float xPosition = pageSize.Width / 2;
                        float yPosition = pageSize.Height / 2;

                        // Hole die Content-Ebene für die Anwendung des Wasserzeichens
                        PdfContentByte overContent = stamper.GetOverContent(i);

                        // Sichern des Zustands der Content-Ebene
                        overContent.SaveState();

                        // Transparenz setzen
                        overContent.SetGState(graphicsState);

                        // Schriftart und Schriftgröße festlegen
                        overContent.BeginText();
                        overContent.SetFontAndSize(baseFont, 60);

                        // Schriftart- und Füllfarbe
                        overContent.SetColorFill(BaseColor.LightGray);

                        // Winkel der Schrift (in Grad)
                        float angle = 45; // angle of the diagonal watermark

                        // Zeichne den Text schräg über die Mitte der Seite
                        overContent.ShowTextAligned(Element.ALIGN_CENTER, watermarkText, xPosition, yPosition, angle);

                        // Textzeichnung beenden
                        overContent.EndText();

                        // Zustand wiederherstellen
                        overContent.RestoreState();
                    }

                    // Schließe den PdfStamper
                    stamper.Close();
                }

                // Schließe den PdfReader
                reader.Close();

                // Ersetze das Originaldokument mit dem bearbeiteten Dokument
                File.Copy(tempOutputPath, existingPdfPath, true);
                File.Delete(tempOutputPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Fehler beim Hinzufügen des Wasserzeichens"
                        , MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        public static bool PDF2Image(string pdfFileIn, string imageFileOutPrefix, string imageExtension, int iPageOnlyIndex = -1)
        {
            try
            {
                using (var document = PdfDocument.Load(pdfFileIn))
                {
                    // Höhere DPI verbessern die Bildqualität, Standard ist 150
                    int dotsPerInch = 150;

                    for (int pageIndex = 0; pageIndex < document.PageCount; pageIndex++)
                    {
                        if (iPageOnlyIndex < 0 || pageIndex == iPageOnlyIndex)
                        {
                            // Größe der Seite anpassen, um den Aufwand zu verringern
                            var pageSize = document.PageSizes[pageIndex];
                            var width = (int)(pageSize.Width / 72 * dotsPerInch);
                            var height = (int)(pageSize.Height / 72 * dotsPerInch);

                            string imagePath = imageFileOutPrefix + pageIndex.ToString() + "." + imageExtension;

                            // Sicherstellen, dass das Bild und der Render-Kontext ordnungsgemäß verwaltet werden
                            Bitmap finalImage = null;
                            try
                            {
                                using (var image = document.Render(pageIndex, width, height, dotsPerInch, dotsPerInch, PdfRenderFlags.LcdText))
                                {
                                    finalImage = new Bitmap(image);
                                }

                                finalImage.Save(imagePath, imageExtension.ToLower() == "png" ? System.Drawing.Imaging.ImageFormat.Png : System.Drawing.Imaging.ImageFormat.Jpeg);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message, "Fehler beim Umwandeln der PDF"
                                    , MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }
                            finally
                            {
                                finalImage?.Dispose();
                            }
                        }
                    }
                }
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();

                return true;
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message, "Fehler beim Umwandeln der PDF"
                        , MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        public static bool PDF2JPG(string pdfFileIn, string jpgFileOutPrefix, [Optional, DefaultParameterValue(-1)] int iPageOnlyIndex)
        {
            return PDF2Image(pdfFileIn, jpgFileOutPrefix, "jpg", iPageOnlyIndex);
        }

        public static bool PDF2PNG(string pdfFileIn, string pngFileOutPrefix, [Optional, DefaultParameterValue(-1)] int iPageOnlyIndex)
        {
            return PDF2Image(pdfFileIn, pngFileOutPrefix, "png", iPageOnlyIndex);
        }

        public static int GetPageCount(string pdfFile)
        {
            try
            {
                using (var document = PdfDocument.Load(pdfFile))
                {
                    return document.PageCount;
                }
            }
            catch (Exception ex)
            {
            }
            return 0;
        }



        /// <summary>
        /// Adds a Bookmark to the document
        /// </summary>
        /// <param name="existingPdfPath">the existing PDF file path</param>
        public static void SetPdfBookmarks(string existingPdfPath, string bookmarkTitlesPiped)
        {
            string bookmarkedPdfPath = null;
            var bookmarkTitles = bookmarkTitlesPiped.Split('|').ToList();


            try
            {
                bookmarkedPdfPath = existingPdfPath + ".bookmarks.pdf";

                if (File.Exists(bookmarkedPdfPath))
                {
                    File.Delete(bookmarkedPdfPath);
                }

                using (var pdfReader = new iTextSharp.text.pdf.PdfReader(existingPdfPath))
                {
                    if (pdfReader == null)
                    {
                        return;
                    }

                    using (var fileStream = new FileStream(bookmarkedPdfPath, FileMode.Create, FileAccess.Write))
                    {
                        if (fileStream == null)
                        {
                            return;
                        }

                        using (var stamper = new iTextSharp.text.pdf.PdfStamper(pdfReader, fileStream))
                        {
                            if (stamper == null)
                            {
                                throw new ArgumentException("stamper is null");
                            }

                            // Creates a new outline list. 
                            int count = bookmarkTitles.Count;

                            List<System.util.INullValueDictionary<string, Object>> outlinesList = new List<System.util.INullValueDictionary<string, Object>>(count / 2 + 1);

                            for (int i = 0; i < count; i += 2)
                            {
                                var outline = new System.util.NullValueDictionary<string, Object>
                                {
                                    { "Title", bookmarkTitles[i] },
                                    { "Action", "GoTo" },
                                    { "Page", bookmarkTitles[i + 1]+" Fit" }
                                };
                                outlinesList.Add(outline);
                            }

                            // Add the outlines to the first PdfStamper. This method will override previous outlines (if any). 
                            stamper.Outlines = outlinesList;

                            stamper.Close();
                        }
                    }

                    pdfReader.Close();
                }

                File.Copy(bookmarkedPdfPath, existingPdfPath, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            if (!string.IsNullOrEmpty(bookmarkedPdfPath) && File.Exists(bookmarkedPdfPath))
            {
                File.Delete(bookmarkedPdfPath);
            }
        }

        public static string GetPdfText(string pdfPath)
        {
            StringBuilder sb = new StringBuilder();

            using (PdfReader reader = new PdfReader(pdfPath))
            {
                int cPages = reader.NumberOfPages;
                for (int page = 1; page <= cPages; page++)
                {
                    string text = iTextSharp.text.pdf.parser.PdfTextExtractor.GetTextFromPage(reader, page, new iTextSharp.text.pdf.parser.LocationTextExtractionStrategy());
                    sb.AppendLine(text);
                }
            }

            var pdfText = sb.ToString().Replace("\r", "").Replace("\n", "\r\n").Trim();
            if(string.IsNullOrEmpty(pdfText))
            {
                return "9";
            }

            return pdfText;
        }
    }
}
