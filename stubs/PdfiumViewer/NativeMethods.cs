// Stand-in for the PdfiumViewer library (not served by NuGet): the PDFium C functions it calls,
// from the libpdfium.so that the bblanchon.PDFium.Linux package copies beside the program into a
// folder per architecture (x64, arm64, ...).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace PdfiumViewer
{
    internal static class NativeMethods
    {
        private const string Pdfium = "pdfium";
        private static readonly object InitLock = new object();
        private static bool _initialized;

        /// <summary>
        /// Loads the library for this process's architecture from beside this assembly, so the
        /// DllImports below bind to it, and initialises PDFium once.
        /// </summary>
        public static void EnsureInitialized()
        {
            lock (InitLock)
            {
                if (_initialized) return;
                var dir = Path.GetDirectoryName(typeof(NativeMethods).Assembly.Location) ?? AppDomain.CurrentDomain.BaseDirectory;
                var path = Path.Combine(dir, ArchitectureFolder(), "libpdfium.so");
                if (File.Exists(path) && dlopen(path, RTLD_NOW | RTLD_GLOBAL) == IntPtr.Zero)
                    throw new DllNotFoundException("Unable to load " + path + ": " + Marshal.PtrToStringAnsi(dlerror()));
                FPDF_InitLibrary();
                _initialized = true;
            }
        }

        private static string ArchitectureFolder()
        {
            switch (RuntimeInformation.ProcessArchitecture)
            {
                case Architecture.Arm64: return "arm64";
                case Architecture.Arm: return "arm";
                case Architecture.X86: return "x86";
                default: return "x64";
            }
        }

        private const int RTLD_NOW = 2;
        private const int RTLD_GLOBAL = 0x100;

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlerror();

        [DllImport(Pdfium)]
        public static extern void FPDF_InitLibrary();

        [DllImport(Pdfium)]
        public static extern IntPtr FPDF_LoadDocument(byte[] utf8Path, string password);

        [DllImport(Pdfium)]
        public static extern void FPDF_CloseDocument(IntPtr document);

        [DllImport(Pdfium)]
        public static extern uint FPDF_GetLastError();

        [DllImport(Pdfium)]
        public static extern int FPDF_GetPageCount(IntPtr document);

        [DllImport(Pdfium)]
        public static extern int FPDF_GetPageSizeByIndex(IntPtr document, int pageIndex, out double width, out double height);

        [DllImport(Pdfium)]
        public static extern IntPtr FPDF_LoadPage(IntPtr document, int pageIndex);

        [DllImport(Pdfium)]
        public static extern void FPDF_ClosePage(IntPtr page);

        [DllImport(Pdfium)]
        public static extern IntPtr FPDFText_LoadPage(IntPtr page);

        [DllImport(Pdfium)]
        public static extern void FPDFText_ClosePage(IntPtr textPage);

        [DllImport(Pdfium)]
        public static extern int FPDFText_CountChars(IntPtr textPage);

        [DllImport(Pdfium)]
        public static extern int FPDFText_GetText(IntPtr textPage, int startIndex, int count, byte[] utf16Result);

        // format 4 is FPDFBitmap_BGRA, the byte order of a 32bpp ARGB System.Drawing.Bitmap.
        [DllImport(Pdfium)]
        public static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr firstScan, int stride);

        [DllImport(Pdfium)]
        public static extern void FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);

        [DllImport(Pdfium)]
        public static extern void FPDFBitmap_Destroy(IntPtr bitmap);

        [DllImport(Pdfium)]
        public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);
    }
}
