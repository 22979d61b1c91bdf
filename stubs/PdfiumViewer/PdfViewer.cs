// Stands in for PdfiumViewer (not served here): a small stand-in that renders through PDFium.
// A plain viewer: one page at a time, rendered at zoom x 96 dpi and turned in steps of 90 degrees.

using System;
using System.Drawing;
using System.Windows.Forms;

namespace PdfiumViewer
{
    /// <summary>
    /// PdfiumViewer's PdfViewer holds a toolbar, a bookmark tree and a PdfRenderer that carries the
    /// zoom and rotate methods and scrolls through all pages; this stub has none of these and keeps
    /// those methods on the control itself.
    /// </summary>
    public class PdfViewer : UserControl
    {
        private readonly Panel panel = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.Gray };
        private readonly PictureBox picture = new PictureBox { SizeMode = PictureBoxSizeMode.AutoSize };
        private PdfDocument document;
        private int page;
        private int rotation;
        private float zoom = 1;

        public PdfViewer()
        {
            panel.Controls.Add(picture);
            Controls.Add(panel);
        }

        /// <summary>Setting it shows the first page; null clears the view.</summary>
        public PdfDocument Document
        {
            get { return document; }
            set
            {
                document = value;
                page = 0;
                rotation = 0;
                zoom = 1;
                ShowPage();
            }
        }

        public void ZoomIn()
        {
            zoom *= 1.25f;
            ShowPage();
        }

        public void ZoomOut()
        {
            zoom /= 1.25f;
            ShowPage();
        }

        /// <summary>Zooms so that the whole page fits into the control.</summary>
        public void ZoomFit()
        {
            if (document == null)
            {
                return;
            }
            SizeF size = document.PageSizes[page];
            float width = rotation % 2 == 0 ? size.Width : size.Height;
            float height = rotation % 2 == 0 ? size.Height : size.Width;
            zoom = Math.Min(ClientSize.Width / width, ClientSize.Height / height) * 72 / 96;
            ShowPage();
        }

        public int GetPageCount()
        {
            return document == null ? 0 : document.PageCount;
        }

        /// <summary>Shows the page with this number (from 1).</summary>
        public void SetCurrentPage(int index)
        {
            page = Math.Max(0, Math.Min(index, GetPageCount()) - 1);
            ShowPage();
        }

        public int GetCurrentPage()
        {
            return page + 1;
        }

        public void RotateLeft()
        {
            rotation = (rotation + 3) % 4;
            ShowPage();
        }

        public void RotateRight()
        {
            rotation = (rotation + 1) % 4;
            ShowPage();
        }

        public void PrintDocument()
        {
            if (document == null)
            {
                return;
            }
            using (var dlg = new PrintDialog())
            {
                using (var pd = document.CreatePrintDocument(PdfPrintMode.CutMargin))
                {
                    dlg.AllowSomePages = true;
                    dlg.Document = pd;
                    dlg.UseEXDialog = true;
                    pd.PrinterSettings.FromPage = 1;
                    pd.PrinterSettings.ToPage = document.PageCount;
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        pd.Print();
                    }
                }
            }
        }

        public void SaveDocument()
        {
            if (document == null)
            {
                return;
            }
            using (var dlg = new SaveFileDialog { Filter = "PDF (*.pdf)|*.pdf", DefaultExt = "pdf" })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    document.Save(dlg.FileName);
                }
            }
        }

        private void ShowPage()
        {
            Image old = picture.Image;
            picture.Image = null;
            old?.Dispose();
            if (document == null || document.PageCount == 0)
            {
                return;
            }
            SizeF size = document.PageSizes[page];
            float dpi = 96 * zoom;
            Image image = document.Render(page, (int)(size.Width / 72 * dpi), (int)(size.Height / 72 * dpi), dpi, dpi, PdfRenderFlags.None);
            image.RotateFlip((RotateFlipType)rotation);
            picture.Image = image;
        }
    }
}
