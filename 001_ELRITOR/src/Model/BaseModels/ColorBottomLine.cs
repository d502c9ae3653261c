/*
 * Status colour of a bottom-line message: success, warning or error.
 */
namespace ELRITOR.Model.BaseModels;

public enum ColorBottomLine
{
	Success,
	Warning,
	Error
}
