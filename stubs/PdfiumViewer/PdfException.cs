// Stands in for PdfiumViewer (not served here): a small stand-in that renders through PDFium.

using System;

namespace PdfiumViewer
{
    /// <summary>PDFium's error codes (FPDF_ERR_*).</summary>
    public enum PdfError
    {
        Success = 0,
        Unknown = 1,
        CannotOpenFile = 2,
        InvalidFormat = 3,
        PasswordProtected = 4,
        UnsupportedSecurityScheme = 5,
        PageNotFound = 6
    }

    public class PdfException : Exception
    {
        public PdfException(PdfError error)
            : base("PDFium: " + error)
        {
            Error = error;
        }

        public PdfError Error { get; private set; }
    }
}
