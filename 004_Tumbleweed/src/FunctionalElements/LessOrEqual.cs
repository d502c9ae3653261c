/*
 * Comparison block for less than or equal. Only its identifier, names and operator symbol differ
 * from the ComparisonElement base.
 */
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
	[HelpTopic("blok__menshe_ili_ravno_.htm")]
	class LessOrEqual : ComparisonElement
	{
		public static string TypeNameForLibrary { get { return "Меньше или равно"; } }
		public static string TypeNameForPropertiesDialogTitle { get { return "Меньше или равно"; } }

		public override FunctionID FunctionID { get { return FunctionID.LessOrEqual; } }

		public LessOrEqual(DiagramLessOrEqualViewModel parent) : base(parent)
		{
			// This is the symbol drawn on the block in the diagram.
			FunctionSymbol = "≤";
		}
	}
}
