/*
 * Each static class here wraps one user-account or security sub-function of the device's custom
 * Modbus function. It builds the request payload, calls ModbusClient.ExecuteUserFunction with the
 * matching MB_SubFunctions code, and either returns the raw reply or decodes it into a model
 * object. Func_0x35_0x3B turns names and passwords into bytes. Where a request carries two
 * strings, the first string's bytes come first and the second's follow directly. Replies are
 * decoded only when the call returns NO_ERROR, so on any other code a decoded out object stays as
 * freshly constructed. The classes share no state and can be called in any order.
 */
using ModbusLib;
using System;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41;
using static ELRITOR.Model.HibiscusModels.DeviceModel;
using System.Windows;
using System.Collections.ObjectModel;

namespace ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes
{
    internal static class Func_0x36

    {
        /// <summary>
        /// Sends the user name followed by the password, both encoded with StringToBytes119, so the
        /// payload length is the sum of the two encoded lengths; the reply goes back untouched in
        /// data.
        /// </summary>
        internal static MB_ErrorCodes SetPasswordForRemoteControl(ModbusClient modbus, string nameUser,string pass, out byte[] data)
        {

            byte[] bytesName = Func_0x35_0x3B.StringToBytes119(nameUser);
            byte[] bytesPass = Func_0x35_0x3B.StringToBytes119(pass);
            byte[] bytes = new byte[bytesName.Length + bytesPass.Length];

            Array.Copy(bytesName,bytes, bytesName.Length);
            // The name occupies the array from index 0, so the password is copied in starting at
            // the name's length, with no gap between the two.
            Array.Copy(bytesPass,0, bytes, bytesName.Length, bytesPass.Length);

            return modbus.ExecuteUserFunction(MB_SubFunctions.MBUF65_SC_SET_PASSWORD_FOR_CONTROL_PANEL, bytes, out data);

        }

    }

    internal static class Func_0x37

    {
        /// <summary>
        /// Opens a session. Here the password goes through StringToBytesPass119 rather than
        /// StringToBytes119, and a successful non-null reply is decoded into answerForEnterPass.
        /// </summary>
        internal static MB_ErrorCodes EnterPasswordForSession(ModbusClient modbus, string nameUser, string pass, out AnswerForEnterPass answerForEnterPass)
        {
            answerForEnterPass = new AnswerForEnterPass();
            byte[] byteName = Func_0x35_0x3B.StringToBytes119(nameUser);
            byte[] bytesPass = Func_0x35_0x3B.StringToBytesPass119(pass);
            byte[] bytes = new byte[byteName.Length + bytesPass.Length];

            Array.Copy(byteName, bytes, byteName.Length);
            Array.Copy(bytesPass, 0, bytes, byteName.Length, bytesPass.Length);

            MB_ErrorCodes errorCodes = modbus.ExecuteUserFunction(MB_SubFunctions.MB_OPENING_COMMUNICATION_SESSION, bytes, out byte[] data);

            // Both conditions must hold before decoding; on an error code or a null reply the
            // caller gets an empty AnswerForEnterPass along with the code.
            if (errorCodes == MB_ErrorCodes.NO_ERROR && data != null)
            {
                answerForEnterPass.FromByteArray(data);
            }

            return errorCodes;

        }

    }

    internal static class Func_0x01

    {
        /// <summary>
        /// Uses the same name-then-password layout as the session request, with the password
        /// encoded by StringToBytesPass119, sent under the Kiwi sub-function; the reply is returned
        /// raw.
        /// </summary>
        internal static MB_ErrorCodes SetPasswordForKiwi(ModbusClient modbus, string nameUser, string pass, out byte[] data)
        {

            byte[] bytesName = Func_0x35_0x3B.StringToBytes119(nameUser);
            byte[] bytesPass = Func_0x35_0x3B.StringToBytesPass119(pass);
            byte[] bytes = new byte[bytesName.Length + bytesPass.Length];

            Array.Copy(bytesName, bytes, bytesName.Length);
            Array.Copy(bytesPass, 0, bytes, bytesName.Length, bytesPass.Length);

            return modbus.ExecuteUserFunction(MB_SubFunctions.MBUF65_SC_SET_PASSWORD_FOR_KIWI, bytes, out data);

        }

    }

    internal static class Func_0x38

    {
        internal static MB_ErrorCodes SetCodeAccess(ModbusClient modbus, byte code, string  nameUser, out byte[] data)
        {

            byte[] bytesName = Func_0x35_0x3B.StringToBytes119(nameUser);

            // The payload is one access-level byte followed by the encoded name, so the name
            // starts at index 1.
            byte[] bytes = new byte[1+ bytesName.Length];
            bytes[0] = code;
            Array.Copy(bytesName, 0, bytes, 1, bytesName.Length);

            return modbus.ExecuteUserFunction(MB_SubFunctions.MBUF65_SC_ASSIGN_ACCESS_LEVEL_TO_USER_ACCOUNT, bytes, out data);

        }

    }


    //GetCurrentUserData
    internal static class Func_0x39

    {
        internal static MB_ErrorCodes ReadCurrentUserData(ModbusClient modbus, out UserData0x41 userData)
        {
            userData = new UserData0x41();
            // The request carries an empty payload; only the sub-function code selects what is
            // read.
            MB_ErrorCodes errorCodes = modbus.ExecuteUserFunction(MB_SubFunctions.MBUF65_SC_GET_CURRENT_USER_ACCOUNT, new byte[] {}, out byte[] data);
            if (errorCodes == MB_ErrorCodes.NO_ERROR)
            {
                // Decoded only on NO_ERROR; other codes leave userData as a default instance.
                userData.FromByteArray(data);
            }

            return errorCodes;
        }

    }

    //GetParametersUser
    internal static class Func_0x3A

    {
        /// <summary>
        /// Reads one account's data when nameUser is non-empty, or a list of records when it is
        /// empty, returning both cases as a collection.
        /// </summary>
        internal static MB_ErrorCodes ReadUserData(ModbusClient modbus, string nameUser, out ObservableCollection<UserData0x41> userDataList)
        {
            userDataList = new ObservableCollection<UserData0x41>();
            byte[] bytesName = Func_0x35_0x3B.StringToBytes119(nameUser);
            MB_ErrorCodes errorCodes = modbus.ExecuteUserFunction(MB_SubFunctions.MBUF65_SC_GET_USER_ACCOUNT_INFO, bytesName, out byte[] data);
            if (errorCodes == MB_ErrorCodes.NO_ERROR)
            {
                // A non-empty name means the reply holds a single record, decoded from its start.
                if (nameUser != "")
                {
                    
                    UserData0x41 userData = new UserData0x41();
                    userData.FromByteArray(data);
                    userDataList.Add(userData);

                }
                else
                {
                    // An empty name means the reply packs records back to back. FromByteArray with
                    // a ref offset reads one record and moves offset past it, and the loop stops
                    // once offset reaches the reply length, so the loop ends only if each call
                    // advances offset.
                    int offset = 0;
                    while (offset < data.Length)
                    {
                        UserData0x41 userData = new UserData0x41();
                        userData.FromByteArray(data, ref offset);
                        userDataList.Add(userData);
                    }

                }
                

            }

            return errorCodes;
        }

    }

    //ChangeNameUser
    internal static class Func_0x3D
    {
        /// <summary>
        /// The payload is the old name's encoded bytes followed directly by the new name's bytes;
        /// the reply is returned raw.
        /// </summary>
        internal static MB_ErrorCodes ChangeNameUser(ModbusClient modbus, string pastNameUser, string newNameUser, out byte[] data)
        {

            byte[] bytesName = Func_0x35_0x3B.StringToBytes119(pastNameUser);
            byte[] bytesNewName = Func_0x35_0x3B.StringToBytes119(newNameUser);

           
            byte[] bytes = new byte[bytesName.Length + bytesNewName.Length];

            Array.Copy(bytesName, bytes, bytesName.Length);
            Array.Copy(bytesNewName, 0, bytes, bytesName.Length, bytesNewName.Length);

            return modbus.ExecuteUserFunction(MB_SubFunctions.MBUF65_SC_CHANGE_USERNAME, bytes, out data);
        }
    }



    internal static class Func_0x3B
    {
        internal static  MB_ErrorCodes SetSecuritySettings(ModbusClient modbus, InformationSecurity informationSecurity)
        {
          
            byte[] bytes = informationSecurity.ToByteArray();
            // The payload is whatever InformationSecurity.ToByteArray produces; the reply bytes
            // are dropped and only the code reaches the caller.
            MB_ErrorCodes errorCodes = modbus.ExecuteUserFunction(MB_SubFunctions.SECURITY_SETTINGS_WRITING, bytes, out byte[] data);
 
            return errorCodes;
           
        }
    }
    internal static class Func_0x3C
    {
        internal static MB_ErrorCodes GetSecuritySettings(ModbusClient modbus, out InformationSecurity informationSecurity)
        {
            informationSecurity = new InformationSecurity();
            // Sends an empty request; on NO_ERROR the reply is decoded into a fresh
            // InformationSecurity, the same type Func_0x3B serialises for writing.
            MB_ErrorCodes errorCodes = modbus.ExecuteUserFunction(MB_SubFunctions.SECURITY_SETTINGS_READING, new byte[] {}, out byte[] data);
            if (errorCodes == MB_ErrorCodes.NO_ERROR)
            {

               
                informationSecurity.FromByteArray(data);

            }

            return errorCodes;
        }
    }
}
