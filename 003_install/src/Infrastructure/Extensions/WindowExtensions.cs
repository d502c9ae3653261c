/*
 * The window messages and system commands the window behaviors send, and SendMessage on a WPF
 * window, which hands the message to the window's handle through user32.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace install.Infrastructure.Extensions
{
    internal enum WM
    {
        SYSCOMMAND = 0x0112,
    }

    internal enum SC
    {
        KEYMENU = 0xF100,
    }

    internal static class WindowExtensions
    {
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public static IntPtr SendMessage(this Window window, WM msg, SC wParam, IntPtr lParam) =>
            SendMessage(new WindowInteropHelper(window).Handle, (int)msg, (IntPtr)(int)wParam, lParam);
    }
}
