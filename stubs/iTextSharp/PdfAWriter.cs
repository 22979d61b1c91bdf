// Stands in for iTextSharp 5 members that the LGPL port (iTextSharp.LGPLv2.Core) lacks:
// PdfAWriter, PdfAConformanceLevel and ICC_Profile, as far as VALVAREXClass.AddAttachmentToPdfA3 calls them.
// PdfAWriter holds the port's PdfWriter and hands every call on to it.
using System.IO;

namespace iTextSharp.text.pdf
{
    public enum PdfAConformanceLevel
    {
        PDF_A_3B
    }

    public class ICC_Profile
    {
        internal IccProfile Profile;

        public static ICC_Profile GetInstance(byte[] data)
        {
            return new ICC_Profile { Profile = IccProfile.GetInstance(data) };
        }
    }

    public class PdfAWriter
    {
        private readonly PdfWriter writer;

        private PdfAWriter(PdfWriter writer)
        {
            this.writer = writer;
        }

        public static PdfAWriter GetInstance(Document document, Stream os, PdfAConformanceLevel conformanceLevel)
        {
            return new PdfAWriter(PdfWriter.GetInstance(document, os));
        }

        public static implicit operator PdfWriter(PdfAWriter writer)
        {
            return writer.writer;
        }

        public PdfContentByte DirectContent
        {
            get { return writer.DirectContent; }
        }

        public PdfDictionary ExtraCatalog
        {
            get { return writer.ExtraCatalog; }
        }

        public void CreateXmpMetadata()
        {
            writer.CreateXmpMetadata();
        }

        // The port marks the intent as PDF/X (/GTS_PDFX); PDF/A wants /GTS_PDFA1.
        public void SetOutputIntents(string outputConditionIdentifier, string outputCondition, string registryName, string info, ICC_Profile colorProfile)
        {
            writer.SetOutputIntents(outputConditionIdentifier, outputCondition, registryName, info, colorProfile.Profile);
            PdfArray intents = (PdfArray)writer.ExtraCatalog.Get(PdfName.Outputintents);
            ((PdfDictionary)intents[0]).Put(PdfName.S, new PdfName("GTS_PDFA1"));
        }

        public PdfImportedPage GetImportedPage(PdfReader reader, int pageNumber)
        {
            return writer.GetImportedPage(reader, pageNumber);
        }

        public void AddFileAttachment(string description, PdfFileSpecification fs)
        {
            writer.AddFileAttachment(description, fs);
        }
    }
}
