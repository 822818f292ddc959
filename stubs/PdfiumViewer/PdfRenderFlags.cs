// Stand-in for the PdfiumViewer library (not served by NuGet): only the render flag the program uses.
using System;

namespace PdfiumViewer
{
    [Flags]
    public enum PdfRenderFlags
    {
        None = 0,
        // PDFium's FPDF_ANNOT: draw annotations too.
        Annotations = 0x01
    }
}
