using ELRITOR.Helpers;
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;

namespace ELRITOR.Control
{
    /// <summary>
    /// Text box for an IPv4 address kept as a configuration uint (first octet in the low byte).
    /// The typed text is taken when the box loses focus; text that is no IPv4 address is replaced
    /// by the address held before.
    /// </summary>
    public class IpTextBox : TextBox
    {
        public static readonly DependencyProperty AddressProperty =
            DependencyProperty.Register(nameof(Address), typeof(uint), typeof(IpTextBox),
                new FrameworkPropertyMetadata(0u, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnAddressChanged));

        public uint Address
        {
            get => (uint)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public IpTextBox()
        {
            Text = IpValidator.FormatIpv4(0);
        }

        private static void OnAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IpTextBox)d).Text = IpValidator.FormatIpv4((uint)e.NewValue);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            if (IPAddress.TryParse(Text.Trim(), out IPAddress ip) && ip.AddressFamily == AddressFamily.InterNetwork)
                Address = BitConverter.ToUInt32(ip.GetAddressBytes(), 0);
            Text = IpValidator.FormatIpv4(Address);
            base.OnLostFocus(e);
        }
    }
}
