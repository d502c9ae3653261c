namespace ELRITOR.Model.ElritorDIN_Models.Bootloader
{
    // The outcome and the progress phases of a base-module firmware upload over the bootloader (OscillogramToComtradeConverter.cs).
    public enum ElritorDinBootloaderUploadStatus { Success, Failure, Canceled }

    public enum ElritorDinBootloaderUploadPhase { WaitingForBootloader, SendingFirmware, WaitingForDeviceAfterFlash }
}
