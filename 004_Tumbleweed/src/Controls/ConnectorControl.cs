/*
 * The point of an element where a wire starts or ends; its DataContext is a ConnectorViewModel.
 * Pressing the mouse on an output starts a new wire, which the canvas draws to the cursor and
 * completes over the input under the released button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tumbleweed.ViewModels;

namespace Tumbleweed.Controls
{
    internal class ConnectorControl : Control
    {
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (DataContext is ConnectorViewModel connector
                && connector.Type == ConnectorViewModel.ConnectorType.Output
                && connector.Parent.Diagram.Mode == DiagramViewModel.EditorMode.Selection)
            {
                connector.Parent.Diagram.StartNewConnection(connector);
                e.Handled = true;
            }
        }
    }
}
