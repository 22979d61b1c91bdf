// Stands in for PdfiumViewer (not served here): a small stand-in that renders through PDFium.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;

namespace PdfiumViewer
{
    /// <summary>
    /// PdfiumViewer's PdfPrintMode also has AdjustMargin; this stub knows only CutMargin.
    /// </summary>
    public enum PdfPrintMode
    {
        CutMargin
    }

    /// <summary>
    /// PdfiumViewer's PdfRenderFlags has more members, Annotations among them; here Render always
    /// adds the 0x01 bit, so annotations are drawn whatever flags say, while PdfiumViewer draws
    /// them only when Annotations is set.
    /// </summary>
    [Flags]
    public enum PdfRenderFlags
    {
        None = 0,
        LcdText = 0x02
    }

    public class PdfDocument : IDisposable
    {
        // PDFium reads the document from this buffer as long as it is open, so the file itself stays free.
        private readonly byte[] data;
        private GCHandle pin;
        private IntPtr doc;

        private PdfDocument(byte[] data, string password)
        {
            lock (Pdfium.Lock)
            {
                this.data = data;
                pin = GCHandle.Alloc(data, GCHandleType.Pinned);
                doc = Pdfium.FPDF_LoadMemDocument(pin.AddrOfPinnedObject(), data.Length, password);
                if (doc == IntPtr.Zero)
                {
                    pin.Free();
                    throw new PdfException((PdfError)Pdfium.FPDF_GetLastError());
                }
                PageCount = Pdfium.FPDF_GetPageCount(doc);
                PageSizes = new List<SizeF>();
                for (int i = 0; i < PageCount; i++)
                {
                    Pdfium.FPDF_GetPageSizeByIndex(doc, i, out double width, out double height);
                    PageSizes.Add(new SizeF((float)width, (float)height));
                }
            }
        }

        public static PdfDocument Load(string path)
        {
            return Load(path, null);
        }

        public static PdfDocument Load(string path, string password)
        {
            return new PdfDocument(File.ReadAllBytes(path), password);
        }

        public static PdfDocument Load(Stream stream)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            return new PdfDocument(memory.ToArray(), null);
        }

        public int PageCount { get; private set; }

        /// <summary>Each page's size in points.</summary>
        public IList<SizeF> PageSizes { get; private set; }

        public Image Render(int page, int width, int height, float dpiX, float dpiY, PdfRenderFlags flags)
        {
            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            bitmap.SetResolution(dpiX, dpiY);
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, bitmap.PixelFormat);
            lock (Pdfium.Lock)
            {
                IntPtr pdfPage = Pdfium.FPDF_LoadPage(doc, page);
                IntPtr pdfBitmap = Pdfium.FPDFBitmap_CreateEx(width, height, 4, bits.Scan0, bits.Stride);
                Pdfium.FPDFBitmap_FillRect(pdfBitmap, 0, 0, width, height, 0xFFFFFFFF);
                // 0x01: with annotations (form fields)
                Pdfium.FPDF_RenderPageBitmap(pdfBitmap, pdfPage, 0, 0, width, height, 0, (int)flags | 0x01);
                Pdfium.FPDFBitmap_Destroy(pdfBitmap);
                Pdfium.FPDF_ClosePage(pdfPage);
            }
            bitmap.UnlockBits(bits);
            return bitmap;
        }

        /// <summary>Prints the pages chosen in PrinterSettings, each fit to the paper.</summary>
        public PrintDocument CreatePrintDocument(PdfPrintMode printMode)
        {
            var printDocument = new PrintDocument();
            int page = 0;
            int last = 0;
            printDocument.BeginPrint += (s, e) =>
            {
                PrinterSettings settings = printDocument.PrinterSettings;
                bool some = settings.PrintRange == PrintRange.SomePages;
                page = some ? settings.FromPage - 1 : 0;
                last = some ? Math.Min(settings.ToPage, PageCount) - 1 : PageCount - 1;
            };
            printDocument.PrintPage += (s, e) =>
            {
                SizeF size = PageSizes[page];
                // CutMargin: the page fills the paper; what lies in the printer's hard margins is cut.
                RectangleF paper = e.PageBounds;
                float scale = Math.Min(paper.Width / size.Width, paper.Height / size.Height);
                using (Image image = Render(page, (int)(size.Width / 72 * 150), (int)(size.Height / 72 * 150), 150, 150, PdfRenderFlags.None))
                {
                    e.Graphics.DrawImage(image, -e.PageSettings.HardMarginX, -e.PageSettings.HardMarginY, size.Width * scale, size.Height * scale);
                }
                page++;
                e.HasMorePages = page <= last;
            };
            return printDocument;
        }

        /// <summary>Writes an unencrypted copy to path (which may be the file this was loaded from).</summary>
        public void RemovePassword(string path)
        {
            var output = new MemoryStream();
            var buffer = new byte[65536];
            var write = new Pdfium.FileWrite
            {
                Version = 1,
                Write = (self, block, size) =>
                {
                    int count = (int)size;
                    if (buffer.Length < count)
                    {
                        buffer = new byte[count];
                    }
                    Marshal.Copy(block, buffer, 0, count);
                    output.Write(buffer, 0, count);
                    return 1;
                }
            };
            lock (Pdfium.Lock)
            {
                // 3: FPDF_REMOVE_SECURITY
                if (Pdfium.FPDF_SaveAsCopy(doc, ref write, 3) == 0)
                {
                    throw new PdfException((PdfError)Pdfium.FPDF_GetLastError());
                }
            }
            File.WriteAllBytes(path, output.ToArray());
        }

        /// <summary>
        /// Internal here, where PdfiumViewer's Save is public; this one writes the loaded bytes
        /// back unchanged.
        /// </summary>
        internal void Save(string path)
        {
            File.WriteAllBytes(path, data);
        }

        public void Dispose()
        {
            lock (Pdfium.Lock)
            {
                if (doc != IntPtr.Zero)
                {
                    Pdfium.FPDF_CloseDocument(doc);
                    doc = IntPtr.Zero;
                    pin.Free();
                }
            }
        }
    }
}
