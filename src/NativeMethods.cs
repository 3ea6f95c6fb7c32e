/*
 * Declares the P/Invoke entry points into the RobotCore native library and user32, plus malloc and
 * free helpers over Marshal's HGlobal allocator. RobotInit returns the MainFrame pointer that
 * every other RobotCore call takes as its first argument. Strings are passed in as 8-bit sbyte*
 * buffers. The exception is ClickElementByText, which, like the HTML and title results, uses
 * 16-bit char* text.
 */
using System;
using System.Runtime.InteropServices;
using Sylatro.Interface.Core;

namespace BrowserKit
{
    /// <summary>
    /// The calls into the native browser core ("RobotCore") and Windows' user32, as shared/native-api.md
    /// fixes them. malloc and free are written here on Marshal.
    /// </summary>
    unsafe static class NativeMethods
    {
        /// <summary>
        /// The name has no extension, so the runtime's library probing adds the platform's file
        /// name form when it resolves each import.
        /// </summary>
        const string Core = "RobotCore";

        /// <summary>
        /// RobotBrowser.RobotInit stores this pointer as an IntPtr in _apiInstance.
        /// </summary>
        [DllImport(Core)] public static extern MainFrame* RobotInit(sbyte* url);
        [DllImport(Core)] public static extern void RobotSetURL(MainFrame* frame, sbyte* url);
        /// <summary>
        /// With no MarshalAs attribute, each bool result or argument here is marshalled as a 4-byte
        /// Win32 BOOL.
        /// </summary>
        [DllImport(Core)] public static extern bool LoadFinished(MainFrame* frame);
        [DllImport(Core)] public static extern void CancelLoad(MainFrame* frame);
        [DllImport(Core)] public static extern void Refresh(MainFrame* frame);
        [DllImport(Core)] public static extern bool CanGoBack(MainFrame* frame, uint count);
        [DllImport(Core)] public static extern bool CanGoForward(MainFrame* frame, uint count);
        [DllImport(Core)] public static extern bool GoBack(MainFrame* frame);
        [DllImport(Core)] public static extern bool GoForward(MainFrame* frame);
        /// <summary>
        /// The result points at 16-bit characters, as C# char is, so it is read as UTF-16 and not
        /// as ANSI.
        /// </summary>
        [DllImport(Core)] public static extern char* RobotGetHtml(MainFrame* frame);
        [DllImport(Core)] public static extern char* GetTitle(MainFrame* frame);
        [DllImport(Core)] public static extern bool RobotClickElementById(MainFrame* frame, sbyte* id);
        [DllImport(Core)] public static extern bool ClickElementByName(MainFrame* frame, sbyte* name);
        [DllImport(Core)] public static extern bool ClickElementsByClass(MainFrame* frame, sbyte* className);
        /// <summary>
        /// Unlike the id, name and class lookups, this passes the text to match as 16-bit
        /// characters.
        /// </summary>
        [DllImport(Core)] public static extern bool ClickElementByText(MainFrame* frame, char* text);
        [DllImport(Core)] public static extern void SetElementTextById(MainFrame* frame, sbyte* id, sbyte* text);
        [DllImport(Core)] public static extern void SetCursorPosition(MainFrame* frame, int x, int y);
        /// <summary>
        /// Writes the position through the two pointers, so the caller supplies the addresses of
        /// its own ints.
        /// </summary>
        [DllImport(Core)] public static extern void GetCursorPosition(MainFrame* frame, int* x, int* y);
        [DllImport(Core)] public static extern bool ClickElementByPoint(MainFrame* frame, int x, int y);
        [DllImport(Core)] public static extern bool Click(MainFrame* frame);
        [DllImport(Core)] public static extern void SetEnableScript(MainFrame* frame, bool val);
        [DllImport(Core)] public static extern void SetEnableImage(MainFrame* frame, bool val);
        [DllImport(Core)] public static extern void SetEnableCSS(MainFrame* frame, bool val);
        [DllImport(Core)] public static extern void SetEnableDefaultToolTip(MainFrame* frame, bool val);
        [DllImport(Core)] public static extern void SetEnableBackForward(MainFrame* frame, bool val);
        [DllImport(Core)] public static extern void SetUserAgent(MainFrame* frame, sbyte* agent);
        [DllImport(Core)] public static extern void SetEnableImageUrl(MainFrame* frame, sbyte* url);
        [DllImport(Core)] public static extern void SetSoftInfo(MainFrame* frame, sbyte* info);
        [DllImport(Core)] public static extern void SetPageTimeoutSeconds(MainFrame* frame, int seconds);
        [DllImport(Core)] public static extern void RobotSetStadu(MainFrame* frame, bool std);
        [DllImport(Core)] public static extern IntPtr WindowImplBase_getHWND(MainFrame* frame);
        [DllImport(Core)] public static extern void Close(MainFrame* frame);
        [DllImport(Core)] public static extern void OnFinalMessage(MainFrame* frame);
        [DllImport("user32")] public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Allocates with Marshal.AllocHGlobal, so the block must be released with free below and
        /// not by another allocator.
        /// </summary>
        public static void* malloc(uint size)
        {
            return Marshal.AllocHGlobal((int)size).ToPointer();
        }

        public static void free(void* p)
        {
            // This also fits buffers from Marshal.StringToHGlobalAnsi, because those come from the
            // same HGlobal allocator.
            Marshal.FreeHGlobal(new IntPtr(p));
        }
    }
}
