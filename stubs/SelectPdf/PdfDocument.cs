// Stands in for the Select.HtmlToPdf library (namespace SelectPdf), which no registry here serves:
// the PDF that iTextSharp.LGPLv2.Core wrote for HtmlToPdf.ConvertHtmlString.
namespace SelectPdf
{
    public class PdfDocument
    {
        private byte[] _bytes;

        internal PdfDocument(byte[] bytes) => _bytes = bytes;

        // The PDF file's bytes.
        public byte[] Save() => _bytes ?? throw new System.ObjectDisposedException(nameof(PdfDocument));

        public void Close() => _bytes = null;
    }
}
