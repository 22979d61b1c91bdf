// Stands in for iTextSharp 5 members that the LGPL port (iTextSharp.LGPLv2.Core) lacks:
// parser.PdfTextExtractor.GetTextFromPage and parser.LocationTextExtractionStrategy, as VALVAREXClass.GetPdfText
// calls them. The port has no text extraction, so PdfPig reads the reader's file and the words are put in
// reading order: lines by baseline from the top, words in a line from the left.
using System;
using System.Collections.Generic;
using System.Linq;
using UglyToad.PdfPig.Content;

namespace iTextSharp.text.pdf.parser
{
    public class LocationTextExtractionStrategy
    {
    }

    public static class PdfTextExtractor
    {
        public static string GetTextFromPage(PdfReader reader, int pageNumber, LocationTextExtractionStrategy strategy)
        {
            RandomAccessFileOrArray file = reader.SafeFile;
            file.ReOpen();
            byte[] bytes = new byte[file.Length];
            file.Seek(0);
            file.ReadFully(bytes);
            file.Close();

            using (UglyToad.PdfPig.PdfDocument document = UglyToad.PdfPig.PdfDocument.Open(bytes))
            {
                var lines = new List<List<Word>>();
                foreach (Word word in document.GetPage(pageNumber).GetWords().OrderByDescending(w => w.Letters[0].StartBaseLine.Y))
                {
                    double y = word.Letters[0].StartBaseLine.Y;
                    List<Word> line = lines.LastOrDefault();
                    if (line == null || Math.Abs(line[0].Letters[0].StartBaseLine.Y - y) > Math.Max(1, line[0].BoundingBox.Height / 2))
                    {
                        line = new List<Word>();
                        lines.Add(line);
                    }
                    line.Add(word);
                }

                return string.Join("\n", lines.Select(l => string.Join(" ", l.OrderBy(w => w.BoundingBox.Left).Select(w => w.Text))));
            }
        }
    }
}
