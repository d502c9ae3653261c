/*
 * The installer program: starts with MainWindow, the wizard window.
 */
using System.Windows;

namespace install
{
    public partial class App : Application
    {
    }
}
