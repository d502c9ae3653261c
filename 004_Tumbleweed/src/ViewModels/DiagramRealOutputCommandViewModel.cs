/*
 * Real output command element: only the item name and connector types are overridden. Connector 0
 * is Real and every other index is Boolean, whatever the connector kind.
 */
using System;

using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    internal sealed class DiagramRealOutputCommandViewModel : DiagramOutputCommandViewModel
    {
        public override string ItemName { get { return "RealOutputCommand"; } }

        public DiagramRealOutputCommandViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            if (index == 0)
            {
                return FunctionalElement.DataType.Real;
            }

            return FunctionalElement.DataType.Boolean;
        }
    }
}
