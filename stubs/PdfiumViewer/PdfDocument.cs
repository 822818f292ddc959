// Stand-in for the PdfiumViewer library (not served by NuGet): a PDF opened with PDFium, with only
// the members the program calls (Load, PageSizes, GetPdfText, Render, Dispose).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace PdfiumViewer
{
    public class PdfDocument : IDisposable
    {
        private IntPtr _document;

        private PdfDocument(IntPtr document)
        {
            _document = document;
            var sizes = new List<SizeF>();
            var count = NativeMethods.FPDF_GetPageCount(document);
            for (var i = 0; i < count; i++)
            {
                NativeMethods.FPDF_GetPageSizeByIndex(document, i, out var width, out var height);
                sizes.Add(new SizeF((float)width, (float)height));
            }
            PageSizes = sizes.AsReadOnly();
        }

        /// <summary>Page sizes in points (1/72 inch), one per page.</summary>
        public IList<SizeF> PageSizes { get; }

        public static PdfDocument Load(string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("PDF file not found.", path);
            NativeMethods.EnsureInitialized();
            var utf8Path = Encoding.UTF8.GetBytes(path + "\0");
            var document = NativeMethods.FPDF_LoadDocument(utf8Path, null);
            if (document == IntPtr.Zero)
                throw new IOException("PDFium could not open '" + path + "' (error " + NativeMethods.FPDF_GetLastError() + ").");
            return new PdfDocument(document);
        }

        /// <summary>The page's text as PDFium extracts it; empty for a page without text.</summary>
        public string GetPdfText(int page)
        {
            var pageHandle = LoadPage(page);
            try
            {
                var textPage = NativeMethods.FPDFText_LoadPage(pageHandle);
                if (textPage == IntPtr.Zero) return string.Empty;
                try
                {
                    var count = NativeMethods.FPDFText_CountChars(textPage);
                    if (count <= 0) return string.Empty;
                    // UTF-16 code units plus the terminator PDFium writes.
                    var buffer = new byte[(count + 1) * 2];
                    var written = NativeMethods.FPDFText_GetText(textPage, 0, count, buffer);
                    return Encoding.Unicode.GetString(buffer, 0, Math.Max(0, written - 1) * 2);
                }
                finally
                {
                    NativeMethods.FPDFText_ClosePage(textPage);
                }
            }
            finally
            {
                NativeMethods.FPDF_ClosePage(pageHandle);
            }
        }

        /// <summary>
        /// Renders the page on white into a bitmap of width x height pixels, stretched to fill it.
        /// The dpi values are kept as the bitmap's resolution.
        /// </summary>
        public Image Render(int page, int width, int height, float dpiX, float dpiY, PdfRenderFlags flags)
        {
            var pageHandle = LoadPage(page);
            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            try
            {
                bitmap.SetResolution(dpiX, dpiY);
                var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                try
                {
                    var pdfBitmap = NativeMethods.FPDFBitmap_CreateEx(width, height, 4, data.Scan0, data.Stride);
                    if (pdfBitmap == IntPtr.Zero) throw new OutOfMemoryException("PDFium could not create a " + width + "x" + height + " bitmap.");
                    try
                    {
                        NativeMethods.FPDFBitmap_FillRect(pdfBitmap, 0, 0, width, height, 0xFFFFFFFF);
                        NativeMethods.FPDF_RenderPageBitmap(pdfBitmap, pageHandle, 0, 0, width, height, 0, (int)flags);
                    }
                    finally
                    {
                        NativeMethods.FPDFBitmap_Destroy(pdfBitmap);
                    }
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }
                return bitmap;
            }
            catch
            {
                bitmap.Dispose();
                throw;
            }
            finally
            {
                NativeMethods.FPDF_ClosePage(pageHandle);
            }
        }

        private IntPtr LoadPage(int page)
        {
            if (_document == IntPtr.Zero) throw new ObjectDisposedException(nameof(PdfDocument));
            if (page < 0 || page >= PageSizes.Count) throw new ArgumentOutOfRangeException(nameof(page));
            var pageHandle = NativeMethods.FPDF_LoadPage(_document, page);
            if (pageHandle == IntPtr.Zero) throw new IOException("PDFium could not load page " + page + ".");
            return pageHandle;
        }

        public void Dispose()
        {
            if (_document != IntPtr.Zero)
            {
                NativeMethods.FPDF_CloseDocument(_document);
                _document = IntPtr.Zero;
            }
        }
    }
}
