/*
 * Holds result and mode codes for dialogs. Progress results use zero for success and negative
 * numbers for cancel and failure, and dialog choices use -1 for cancel.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELRITOR.Dialogs
{
    #region: Enums
    public enum EditModulesMode { Analog = 0, Discrete = 1 }
    public enum ProgressWindowErrorCode
    {
        Success = 0,   //Успех
        Canceled = - 1, //Отменено
        Failure =  - 2 //Ошибка
    }
    public enum DialogResultCode
    {
        Cancel =-1,
        ChooseFromPC = 0,
        NewFile = 1
    }
    #endregion
}
