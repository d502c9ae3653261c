/*
 * One input or output of a functional element. Its Position is the point on the sheet where
 * connections attach; it follows the element when it moves or is resized. In monitoring and
 * simulation State holds the value shown next to the connector.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Tumbleweed.FunctionalElements;

namespace Tumbleweed.ViewModels
{
    internal class ConnectorViewModel : INotifyPropertyChanged
    {
        public enum ConnectorType
        {
            Input,
            Output
        }

        public enum ConnectorOrientation
        {
            None,
            Left,
            Top,
            Right,
            Bottom
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ConnectorViewModel(DiagramFunctionalElementViewModel parent, ConnectorType type, int index)
        {
            Parent = parent;
            Type = type;
            Index = index;
            dataType = parent.GetConnectorDataType(type, index);
            parent.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName is nameof(DiagramEntityViewModel.Left) or nameof(DiagramEntityViewModel.Top)
                    or nameof(DiagramEntityViewModel.Width) or nameof(DiagramEntityViewModel.Height))
                {
                    NotifyPropertyChanged(nameof(Position));
                    NotifyPropertyChanged(nameof(RelativePosition));
                }
            };
        }

        public DiagramFunctionalElementViewModel Parent { get; }

        public ConnectorType Type { get; }

        public int Index { get; }

        /// <summary>
        /// Inputs lie on the left edge and outputs on the right, one element row apart.
        /// </summary>
        public Point Position
        {
            get
            {
                double x = Type == ConnectorType.Input ? Parent.Left : Parent.Left + Parent.Width;
                double offset = Type == ConnectorType.Input ? Parent.InputConnectorOffset : Parent.OutputConnectorOffset;
                return new Point(x, Parent.Top + offset + Index * DiagramFunctionalElementViewModel.FUNCTIONAL_ELEMENT_HEIGHT);
            }
        }

        /// <summary>
        /// Position relative to the element, for the element's own template.
        /// </summary>
        public Point RelativePosition => new Point(Position.X - Parent.Left, Position.Y - Parent.Top);

        private FunctionalElement.DataType dataType;
        public FunctionalElement.DataType DataType
        {
            get => dataType;
            set { if (dataType != value) { dataType = value; NotifyPropertyChanged(); } }
        }

        private string state = string.Empty;
        public string State
        {
            get => state;
            set { if (state != value) { state = value; NotifyPropertyChanged(); } }
        }

        private bool isVisible = true;
        public bool IsVisible
        {
            get => isVisible;
            set { if (isVisible != value) { isVisible = value; NotifyPropertyChanged(); } }
        }

        public void NotifyPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
