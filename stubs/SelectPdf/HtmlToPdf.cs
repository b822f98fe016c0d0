// Stands in for the Select.HtmlToPdf library (namespace SelectPdf), which no registry here serves:
// only what the IXVATO API calls, handing the HTML-to-PDF work to iTextSharp.LGPLv2.Core.
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.util;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;

namespace SelectPdf
{
    public enum PdfPageOrientation { Portrait, Landscape }

    public class HtmlToPdfOptions
    {
        public PdfPageOrientation PdfPageOrientation { get; set; }
        public int MarginLeft { get; set; } // margins in points
        public int MarginRight { get; set; }
        public int MarginTop { get; set; }
        public int MarginBottom { get; set; }
    }

    public class HtmlToPdf
    {
        public HtmlToPdfOptions Options { get; } = new HtmlToPdfOptions();

        // Lays the HTML out on A4 pages (turned for Landscape) within the margins of Options.
        public PdfDocument ConvertHtmlString(string html)
        {
            using var output = new MemoryStream();
            var document = new Document(Options.PdfPageOrientation == PdfPageOrientation.Landscape ? PageSize.A4.Rotate() : PageSize.A4,
                                        Options.MarginLeft, Options.MarginRight, Options.MarginTop, Options.MarginBottom);
            var writer = PdfWriter.GetInstance(document, output);
            document.Open();
            writer.PageEmpty = false; // an HTML with no visible content still gives one blank page
            var style = new StyleSheet(); // browser-like headings; the worker alone prints an <h1> in 6pt
            for (var k = 1; k <= 6; k++) { style.LoadTagStyle("h" + k, "size", new[] { 24, 18, 14, 12, 10, 8 }[k - 1] + "pt"); style.LoadTagStyle("h" + k, "b", "b"); }
            style.LoadTagStyle("th", "b", "b");
            var worker = new HtmlWorker(document) { Style = style, InterfaceProps = new NullValueDictionary<string, object> { ["img_provider"] = new Images() } };
            // The worker would print the text inside <head>, <style> and <script>: leave those out.
            worker.Parse(new StringReader(Regex.Replace(html ?? "", @"<(head|style|script)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase)));
            document.Close();
            return new PdfDocument(output.ToArray());
        }

        // Loads an <img> from a file, URL or data: URI; one that cannot be loaded becomes a blank pixel instead of failing the page.
        private sealed class Images : IImageProvider
        {
            public Image GetImage(string src, INullValueDictionary<string, string> h, ChainedProperties cprops, IDocListener doc)
            {
                try { return src.StartsWith("data:", StringComparison.OrdinalIgnoreCase) ? Image.GetInstance(Convert.FromBase64String(src.Substring(src.IndexOf(',') + 1))) : Image.GetInstance(src); }
                catch (Exception) { return Image.GetInstance(1, 1, 1, 8, new byte[] { 255 }); }
            }
        }
    }
}
