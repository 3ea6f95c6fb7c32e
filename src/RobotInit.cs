using System;
using System.Runtime.InteropServices;

namespace BrowserKit
{
    public partial class RobotBrowser
    {
        /// <summary>
        /// Creates the native frame, which starts loading url, and keeps its address in _apiInstance.
        /// </summary>
        unsafe private void RobotInit(string url)
        {
            sbyte* _url = (sbyte*)Marshal.StringToHGlobalAnsi(url);

            _apiInstance = new IntPtr(NativeMethods.RobotInit(_url));

            Marshal.FreeHGlobal(new IntPtr(_url));
        }
    }
}
