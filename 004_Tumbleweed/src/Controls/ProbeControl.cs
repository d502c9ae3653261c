/*
 * Defines a control with no built-in appearance; its look comes from a default style keyed to its
 * own type.
 */
using System.Windows;
using System.Windows.Controls;
using Tumbleweed.Models;

namespace Tumbleweed.Controls
{
    internal class ProbeControl : Control
    {
        static ProbeControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ProbeControl), new FrameworkPropertyMetadata(typeof(ProbeControl)));
        }
    }
}
