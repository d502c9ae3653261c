/*
 * Immutable pair of a progress-window error code and its message text, both set in the
 * constructor.
 */
namespace ELRITOR.Dialogs
{
    public class ProgressWindowError
    {
        public ProgressWindowError(ProgressWindowErrorCode error, string errorStr)
        {
            Error = error;
            ErrorStr = errorStr;
        }

        public ProgressWindowErrorCode Error { get;  }
        public string ErrorStr { get;  }
    }

    
}
