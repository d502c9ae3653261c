/*
 * What the shared dialogs (login, backups, security settings) ask of a device family's model.
 * The family DeviceModels implement it.
 */
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using ModbusLib;
using System;
using System.Collections.ObjectModel;

namespace ELRITOR.Model.BaseModels
{
    /// <summary>
    /// Six members return MB_ErrorCodes; ReadUserData, EnterPasswordForSession, ReadFile and
    /// GetFullListOfBackUps hand results back through out parameters.
    /// </summary>
    public interface IDeviceModel
    {
        MB_ErrorCodes ReadUserData(string name, out ObservableCollection<UserData0x41> userDataList);
        int GetAccessLevelCurrent();
        bool GetStateDebug();
        MB_ErrorCodes EnterPasswordForSession(string nameUser, string passUser, out AnswerForEnterPass answer);
        MB_ErrorCodes GetAccessLevel();
        void SaveLastInputAuth(string username, string password);
        MB_ErrorCodes ReadFile(string pathFile, out byte[] file, Action<uint, uint> updateProgress, Func<bool> checkCancel);
        MB_ErrorCodes GetFullListOfBackUps(out ObservableCollection<BackUpConfig> backUpConfigs);
        MB_ErrorCodes SetSecuritySettings(InformationSecurity informationSecurity);
        /// <summary>
        /// Callers that omit res get ColorBottomLine.Success.
        /// </summary>
        void SendMessageToBottomLine(string str, bool isDefault, ColorBottomLine res = ColorBottomLine.Success);
    }
}
