using System;
using System.Runtime.InteropServices;

namespace UiPath.WebAppDotNetHook
{
    internal static class Win32Native
    {
        /// <summary>
        /// GetParent has no A or W variant, so ExactSpelling looks up only that name.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern IntPtr GetParent(IntPtr hWnd);
    }
}
