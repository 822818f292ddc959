// Stand-in for the PdfiumViewer library (not served by NuGet): the PDFium C functions it calls,
// from the libpdfium.so that the bblanchon.PDFium.Linux package copies beside the program into a
// folder per architecture (x64, arm64, ...). The library is opened by its full path and each
// function is looked up in it, since Mono's DllImport does not search those folders.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace PdfiumViewer
{
    internal static class NativeMethods
    {
        private static readonly object InitLock = new object();
        private static IntPtr _library;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void InitLibraryFn();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr LoadDocumentFn(byte[] utf8Path, string password);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void HandleFn(IntPtr handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate uint GetLastErrorFn();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int CountFn(IntPtr handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int GetPageSizeFn(IntPtr document, int pageIndex, out double width, out double height);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr LoadPageFn(IntPtr document, int pageIndex);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr LoadTextPageFn(IntPtr page);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int GetTextFn(IntPtr textPage, int startIndex, int count, byte[] utf16Result);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr CreateBitmapFn(int width, int height, int format, IntPtr firstScan, int stride);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void FillRectFn(IntPtr bitmap, int left, int top, int width, int height, uint color);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void RenderPageBitmapFn(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);

        public static LoadDocumentFn FPDF_LoadDocument;
        public static HandleFn FPDF_CloseDocument;
        public static GetLastErrorFn FPDF_GetLastError;
        public static CountFn FPDF_GetPageCount;
        public static GetPageSizeFn FPDF_GetPageSizeByIndex;
        public static LoadPageFn FPDF_LoadPage;
        public static HandleFn FPDF_ClosePage;
        public static LoadTextPageFn FPDFText_LoadPage;
        public static HandleFn FPDFText_ClosePage;
        public static CountFn FPDFText_CountChars;
        public static GetTextFn FPDFText_GetText;
        // format 4 is FPDFBitmap_BGRA, the byte order of a 32bpp ARGB System.Drawing.Bitmap.
        public static CreateBitmapFn FPDFBitmap_CreateEx;
        public static FillRectFn FPDFBitmap_FillRect;
        public static HandleFn FPDFBitmap_Destroy;
        public static RenderPageBitmapFn FPDF_RenderPageBitmap;

        /// <summary>
        /// Opens the library for this process's architecture from beside this assembly, looks up
        /// the functions and initialises PDFium, once.
        /// </summary>
        public static void EnsureInitialized()
        {
            lock (InitLock)
            {
                if (_library != IntPtr.Zero) return;
                // CodeBase, not Location: a test runner may run a shadow copy of this assembly.
                var dir = Path.GetDirectoryName(new Uri(typeof(NativeMethods).Assembly.CodeBase).LocalPath);
                var path = Path.Combine(dir, ArchitectureFolder(), "libpdfium.so");
                var library = dlopen(path, RTLD_NOW);
                if (library == IntPtr.Zero)
                    throw new DllNotFoundException("Unable to load " + path + ": " + Marshal.PtrToStringAnsi(dlerror()));

                FPDF_LoadDocument = Function<LoadDocumentFn>(library, "FPDF_LoadDocument");
                FPDF_CloseDocument = Function<HandleFn>(library, "FPDF_CloseDocument");
                FPDF_GetLastError = Function<GetLastErrorFn>(library, "FPDF_GetLastError");
                FPDF_GetPageCount = Function<CountFn>(library, "FPDF_GetPageCount");
                FPDF_GetPageSizeByIndex = Function<GetPageSizeFn>(library, "FPDF_GetPageSizeByIndex");
                FPDF_LoadPage = Function<LoadPageFn>(library, "FPDF_LoadPage");
                FPDF_ClosePage = Function<HandleFn>(library, "FPDF_ClosePage");
                FPDFText_LoadPage = Function<LoadTextPageFn>(library, "FPDFText_LoadPage");
                FPDFText_ClosePage = Function<HandleFn>(library, "FPDFText_ClosePage");
                FPDFText_CountChars = Function<CountFn>(library, "FPDFText_CountChars");
                FPDFText_GetText = Function<GetTextFn>(library, "FPDFText_GetText");
                FPDFBitmap_CreateEx = Function<CreateBitmapFn>(library, "FPDFBitmap_CreateEx");
                FPDFBitmap_FillRect = Function<FillRectFn>(library, "FPDFBitmap_FillRect");
                FPDFBitmap_Destroy = Function<HandleFn>(library, "FPDFBitmap_Destroy");
                FPDF_RenderPageBitmap = Function<RenderPageBitmapFn>(library, "FPDF_RenderPageBitmap");

                Function<InitLibraryFn>(library, "FPDF_InitLibrary")();
                _library = library;
            }
        }

        private static T Function<T>(IntPtr library, string name) where T : Delegate
        {
            var address = dlsym(library, name);
            if (address == IntPtr.Zero) throw new EntryPointNotFoundException(name);
            return Marshal.GetDelegateForFunctionPointer<T>(address);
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

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlerror();
    }
}
