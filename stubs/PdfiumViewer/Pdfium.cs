// Stands in for PdfiumViewer (not served here): a small stand-in that renders through PDFium (bblanchon.PDFium.Linux).
// The P/Invoke calls into libpdfium.so; PdfiumViewer.dll.config maps "pdfium" to x64/ or arm64/ beside this assembly.

using System;
using System.Runtime.InteropServices;

namespace PdfiumViewer
{
    internal static class Pdfium
    {
        public static readonly object Lock = new object();

        static Pdfium()
        {
            FPDF_InitLibrary();
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int WriteBlock(IntPtr self, IntPtr data, UIntPtr size);

        [StructLayout(LayoutKind.Sequential)]
        public struct FileWrite
        {
            public int Version;
            public WriteBlock Write;
        }

        [DllImport("pdfium")]
        private static extern void FPDF_InitLibrary();

        [DllImport("pdfium")]
        public static extern IntPtr FPDF_LoadMemDocument(IntPtr data, int size, string password);

        [DllImport("pdfium")]
        public static extern void FPDF_CloseDocument(IntPtr doc);

        [DllImport("pdfium")]
        public static extern ulong FPDF_GetLastError();

        [DllImport("pdfium")]
        public static extern int FPDF_GetPageCount(IntPtr doc);

        [DllImport("pdfium")]
        public static extern int FPDF_GetPageSizeByIndex(IntPtr doc, int index, out double width, out double height);

        [DllImport("pdfium")]
        public static extern IntPtr FPDF_LoadPage(IntPtr doc, int index);

        [DllImport("pdfium")]
        public static extern void FPDF_ClosePage(IntPtr page);

        [DllImport("pdfium")]
        public static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr scan0, int stride);

        [DllImport("pdfium")]
        public static extern int FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, ulong color);

        [DllImport("pdfium")]
        public static extern void FPDFBitmap_Destroy(IntPtr bitmap);

        [DllImport("pdfium")]
        public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int x, int y, int width, int height, int rotate, int flags);

        [DllImport("pdfium")]
        public static extern int FPDF_SaveAsCopy(IntPtr doc, ref FileWrite write, ulong flags);
    }
}
