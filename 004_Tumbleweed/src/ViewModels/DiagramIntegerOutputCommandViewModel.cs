/*
 * Integer output command element: the item name and connector types are its only overrides.
 * Connector 0 is Integer and every other index is Boolean, whether input or output.
 */
using System;

using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    internal sealed class DiagramIntegerOutputCommandViewModel : DiagramOutputCommandViewModel
    {
        public override string ItemName { get { return "IntegerOutputCommand"; } }

        public DiagramIntegerOutputCommandViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            if (index == 0)
            {
                return FunctionalElement.DataType.Integer;
            }

            return FunctionalElement.DataType.Boolean;
        }
    }
}
