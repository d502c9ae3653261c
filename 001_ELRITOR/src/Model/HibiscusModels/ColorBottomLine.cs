namespace ELRITOR.Model.HibiscusModels;

public enum ColorBottomLine
{
	Success,
	Warning,
	Error
}
