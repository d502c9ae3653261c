using System;
using System.Runtime.InteropServices;

namespace ELRITOR.View
{
    /// <summary>
    /// Структура курсора мыши (координаты по Х и У), общая для страниц настроек сервера 61850
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct Win32Point
    {
        public Int32 x;
        public Int32 y;
    };
}
