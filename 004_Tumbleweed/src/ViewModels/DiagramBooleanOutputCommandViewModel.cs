/*
 * Boolean output command element: it overrides only its item name and reports Boolean for every
 * connector, whatever the connector kind or index.
 */
using System;

using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    internal sealed class DiagramBooleanOutputCommandViewModel : DiagramOutputCommandViewModel
    {
        public override string ItemName { get { return "BooleanOutputCommand"; } }

        public DiagramBooleanOutputCommandViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            return FunctionalElement.DataType.Boolean;
        }
    }
}
