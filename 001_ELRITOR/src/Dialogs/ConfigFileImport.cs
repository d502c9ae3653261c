/*
 * Checks that loaded configuration bytes are of the expected kind, and shows the detector's
 * mismatch message when they are not.
 */
namespace ELRITOR.Dialogs
{
    public static class ConfigFileImport
    {
        public static bool IsAccepted(
            byte[] data,
            DeviceConfiguration.ConfigFileKind expected)
        {
            var detected = DeviceConfiguration.ConfigFileKindDetector.Detect(data);

            if (detected == expected)
                return true;

            // Callers get false only after the user has seen the message, so they only need to
            // stop.
            ErrorModalDialog.ShowErrorMessage(
                DeviceConfiguration.ConfigFileKindDetector.MismatchMessage(
                    expected,
                    detected));
            return false;
        }
    }
}
