/*
 * Wraps a native browser main frame, held as a raw handle, behind managed methods that load pages,
 * read the HTML and title, click or fill page elements, move the cursor, toggle content settings,
 * navigate history, and show or close the window. Each method follows the same path: it
 * reinterprets _apiInstance as a main-frame pointer, converts any string argument to a native
 * buffer, calls the matching NativeMethods entry, frees the buffer and returns the native result.
 * Strings go out as ANSI through Marshal.StringToHGlobalAnsi, except in ClickElementByText, which
 * sends a malloc'd UTF-16 copy. Deriving from MarshalByRefObject lets the instance be used by
 * reference across application domains.
 */
using System;
using System.Runtime.InteropServices;

namespace BrowserKit
{
    [Serializable]
    public partial class RobotBrowser:MarshalByRefObject,IDisposable 
    {
        /// <summary>
        /// Handle to the native main frame, shared by every method and reinterpreted as a pointer
        /// on each call. GetHtml, GetTitle, LoadFinished and the element clicks by id, class, name
        /// and text return a default when it is zero; the other methods pass the pointer to native
        /// code unchecked.
        /// </summary>
        IntPtr _apiInstance;

        private string tempStr;
        private string name;

        private string keycode;
        public RobotBrowser()
        {
        }

        private void kt()
        {
        }

        /// <summary>
        /// A zero handle returns an empty string; otherwise the native buffer from RobotGetHtml is
        /// copied into a managed string up to its terminating zero. Any exception in the try is
        /// caught and turned into null, so null means failure while empty means no frame.
        /// </summary>
        unsafe public string GetHtml()
        {
            try
            {
                Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

                if (mainFrame == null)
                {
                    return "";
                }

                return new string(NativeMethods.RobotGetHtml(mainFrame));
            }
            catch (Exception )
            {
            }

            return null;
        }

        /// <summary>
        /// Converts the URL to an ANSI buffer on the unmanaged heap, passes it to RobotSetURL and
        /// then frees it. There is no zero-handle check, and the catch only rethrows, so any
        /// failure reaches the caller unchanged.
        /// </summary>
        unsafe public void SetURL(string url)
        {
            try
            {
                Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

                // Characters outside the current ANSI code page do not survive this conversion,
                // and a null url yields a zero pointer.
                sbyte* _url = (sbyte*)Marshal.StringToHGlobalAnsi(url);

                NativeMethods.RobotSetURL(mainFrame,_url);

                Marshal.FreeHGlobal(new IntPtr(_url));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A zero handle returns false without calling native code; otherwise the result is
        /// whatever RobotClickElementById reports. The id buffer is freed only after the call
        /// returns, while native code no longer reads it.
        /// </summary>
        unsafe public bool ClickElementById(string id)
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            if (mainFrame == null)
            {
                return false;
            }

            sbyte* _id = (sbyte*)Marshal.StringToHGlobalAnsi(id);

            bool value =NativeMethods.RobotClickElementById(mainFrame, _id);

            Marshal.FreeHGlobal(new IntPtr(_id));

            return value;
        }

        /// <summary>
        /// Same pattern as ClickElementById, but matching on a class name; the single bool comes
        /// back from native code unchanged.
        /// </summary>
        unsafe public bool ClickElementsByClass(string className)
        {

            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            if (mainFrame == null)
            {
                return false;
            }

            sbyte* _className = (sbyte*)Marshal.StringToHGlobalAnsi(className);

            bool value= NativeMethods.ClickElementsByClass(mainFrame, _className);

            Marshal.FreeHGlobal(new IntPtr(_className));

            return value;


        }

        /// <summary>
        /// The caller supplies pointers to two ints that native GetCursorPosition writes into. They
        /// must stay valid for the call, for example as stack locals or fixed fields, and no handle
        /// check is made.
        /// </summary>
        unsafe public void GetCursorPosition(int* x, int* y)
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            NativeMethods.GetCursorPosition(mainFrame,x,y);
        }

        unsafe public void SetCursorPosition(int x, int y)
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            NativeMethods.SetCursorPosition(mainFrame, x, y);
        }

        /// <summary>
        /// Converts id and text to two separate ANSI buffers and frees both after the native call.
        /// With no result and no handle check, a missing element is not reported to the caller.
        /// </summary>
        unsafe public void SetElementTextById(string id, string text)
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            sbyte* _id = (sbyte*)Marshal.StringToHGlobalAnsi(id);

            sbyte* _text = (sbyte*)Marshal.StringToHGlobalAnsi(text);

            NativeMethods.SetElementTextById(mainFrame, _id,_text);

            Marshal.FreeHGlobal(new IntPtr(_id));

            Marshal.FreeHGlobal(new IntPtr(_text));
        }

        /// <summary>
        /// Same pattern as ClickElementById, matching on the element's name attribute value passed
        /// in.
        /// </summary>
        unsafe public bool ClickElementByName(string name)
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            if (mainFrame == null)
            {
                return false;
            }

            sbyte* _name = (sbyte*)Marshal.StringToHGlobalAnsi(name);

            bool value = NativeMethods.ClickElementByName(mainFrame, _name);

            Marshal.FreeHGlobal(new IntPtr(_name));

            return value;
        }


        unsafe public bool ClickElementByText(string text)
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            if (mainFrame == null)
            {
                return false;
            }

            // The wide-character buffer needs one extra slot for the terminator. For
            // "abc", _len is 4 and the buffer is 4 * sizeof(char) = 8 bytes, enough for three
            // UTF-16 units plus the closing zero.
            int _len = (text == null ? 0 : text.Length) + 1;

            // For a null text, _len is 1 and null + "\0" is "\0", so the buffer holds only the
            // terminator. The buffer comes from the native malloc so that the native free below
            // releases it.
            char* _text = (char*)NativeMethods.malloc((uint)(_len * sizeof(char)));

            // The UTF-16 text is copied as it is, because ClickElementByText takes a wide string
            // while the other element calls take ANSI: no ANSI copy, which would lose characters.
            (text + "\0").CopyTo(new Span<char>(_text, _len));

            bool value = NativeMethods.ClickElementByText(mainFrame, _text);

            // The buffer is released only after the native call has returned, because the
            // native side reads it during the call.
            NativeMethods.free(_text);

            return value;
        }


        /// <summary>
        /// Passes the coordinates straight to native code without a handle check and returns its
        /// bool unchanged.
        /// </summary>
        unsafe public bool ClickElementByPoint(int x,int y)
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            return NativeMethods.ClickElementByPoint(mainFrame, x, y);
        }

        /// <summary>
        /// Makes no handle check before calling native Click, unlike the element-matching clicks
        /// above.
        /// </summary>
        unsafe public bool Click()
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            return NativeMethods.Click(mainFrame);
        }

        /// <summary>
        /// A zero handle gives an empty string. Unlike GetHtml there is no catch, so exceptions
        /// reach the caller.
        /// </summary>
        unsafe public string GetTitle()
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            if (mainFrame == null)
            {
                return "";
            }
 
            return new string(NativeMethods.GetTitle(mainFrame));

        }

        /// <summary>
        /// This method and the four SetEnable methods after it forward a flag straight to the
        /// native frame with no handle check and no result, so a rejected setting is not reported.
        /// </summary>
        unsafe public void SetEnableScript(bool val)
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            NativeMethods.SetEnableScript(mainFrame, val);
        }

        unsafe public void SetEnableImage(bool val)
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            NativeMethods.SetEnableImage(mainFrame, val);
        }

        unsafe public void SetEnableCSS(bool val)
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            NativeMethods.SetEnableCSS(mainFrame, val);
        }

        unsafe public void SetEnableDefaultToolTip(bool val)
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            NativeMethods.SetEnableDefaultToolTip(mainFrame, val);
        }

        unsafe public void SetEnableBackForward(bool val)
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            NativeMethods.SetEnableBackForward(mainFrame, val);
        }

        /// <summary>
        /// This method and the next two share the SetURL pattern without its try: ANSI buffer,
        /// native call, free, no handle check.
        /// </summary>
        unsafe public void SetUserAgent(string userAgent)
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            sbyte* _userAgent = (sbyte*)Marshal.StringToHGlobalAnsi(userAgent);

            NativeMethods.SetUserAgent(mainFrame, _userAgent);

            Marshal.FreeHGlobal(new IntPtr(_userAgent));
        }

        unsafe public void SetEnableImageUrl(string str)
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            sbyte* _url = (sbyte*)Marshal.StringToHGlobalAnsi(str);

            NativeMethods.SetEnableImageUrl(mainFrame, _url);

            Marshal.FreeHGlobal(new IntPtr(_url));
        }

        unsafe public void SetSoftInfo(string info)
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            sbyte* _info = (sbyte*)Marshal.StringToHGlobalAnsi(info);

            NativeMethods.SetSoftInfo(mainFrame,_info);

            Marshal.FreeHGlobal(new IntPtr(_info));
        }

        /// <summary>
        /// The value is passed through as-is, so zero or negative seconds reach native code
        /// unchanged.
        /// </summary>
        unsafe public void SetPageTimeoutSeconds(int seconds)
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            NativeMethods.SetPageTimeoutSeconds(mainFrame, seconds);
        }

        /// <summary>
        /// A zero handle reports false, the same as an unfinished load, so a caller polling this
        /// cannot tell the two apart.
        /// </summary>
        unsafe public bool LoadFinished()
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            if (mainFrame == null)
            {
                return false;
            }

            return NativeMethods.LoadFinished(mainFrame);
        }

        /// <summary>
        /// Forwards the flag to RobotSetStadu unchanged, with no handle check.
        /// </summary>
        unsafe public void DisplayStadu(bool std)
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            NativeMethods.RobotSetStadu(mainFrame,std);
        }

        /// <summary>
        /// Calls native Close on the frame. DeleteFrame below issues the same call, so the two have
        /// the same effect here.
        /// </summary>
        unsafe public void Close()
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            NativeMethods.Close(mainFrame);
        }

        /// <summary>
        /// count is cast to uint unchecked, so a negative count such as -1 arrives as 4294967295.
        /// </summary>
        unsafe public bool CanGoBack(int count)
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            return NativeMethods.CanGoBack(mainFrame, (uint)count);
        }

        /// <summary>
        /// Returns the native result of stepping back, with no handle check.
        /// </summary>
        unsafe public bool GoBack()
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            return NativeMethods.GoBack(mainFrame);
        }

        /// <summary>
        /// The same unchecked cast as CanGoBack applies: -1 becomes 4294967295.
        /// </summary>
        unsafe public bool CanGoForward(int count)
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            return NativeMethods.CanGoForward(mainFrame, (uint)count);
        }

        unsafe public bool GoForward()
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            return NativeMethods.GoForward(mainFrame);
        }

        /// <summary>
        /// Refresh and CancelLoad forward to native code with no handle check and no result.
        /// </summary>
        unsafe public void Refresh()
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            NativeMethods.Refresh(mainFrame);
        }

        unsafe public void CancelLoad()
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            NativeMethods.CancelLoad(mainFrame);
        }

        /// <summary>
        /// Issues native Close, exactly as Close does, rather than a separate delete call.
        /// </summary>
        unsafe public void DeleteFrame()
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            NativeMethods.Close(mainFrame);
        }

        /// <summary>
        /// Forwards to native OnFinalMessage with no handle check.
        /// </summary>
        unsafe public void OnFinalMessage()
        {

            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            NativeMethods.OnFinalMessage(mainFrame);
        }


        /// <summary>
        /// Only forwards the url to RobotInit, so any setup order the frame needs is the one
        /// RobotInit imposes.
        /// </summary>
        public void InitializeWorkingSpace(string url)
        {

            RobotInit(url);
        }

        /// <summary>
        /// Fetches the frame's window handle through WindowImplBase_getHWND on each call, then
        /// passes it to Win32 ShowWindow with 5 in the show branch and 0 in the hide branch.
        /// </summary>
        unsafe public void ShowWindow(bool show)
        {
            Sylatro.Interface.Core.MainFrame* mainFrame = (Sylatro.Interface.Core.MainFrame*)(_apiInstance.ToPointer());

            if (show)
            {
                NativeMethods.ShowWindow(NativeMethods.WindowImplBase_getHWND(mainFrame), 5);
            }
            else
            {
                NativeMethods.ShowWindow(NativeMethods.WindowImplBase_getHWND(mainFrame), 0);
            }
        }


        /// <summary>
        /// Empty in this class, so disposal does not close the native frame; Close or DeleteFrame
        /// must be called for that. Subclasses can override it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
        // 摘要:
        //     执行与释放或重置非托管资源关联的应用程序定义的任务。
        public void Dispose()
        {
            // Routes to the virtual overload with disposing set to true, then suppresses
            // finalization for this instance.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
