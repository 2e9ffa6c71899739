/*
 * Int result codes for the library's operations and for the server replies that ConnectionChannel
 * casts into this type. A member without an explicit value takes the previous value plus one, so
 * each block counts up from its first assigned number. OK is zero, and Helper.IsError treats only
 * OK and ParameterNotChanged as success.
 */
using System;
using System.Linq;

namespace ThyroWCFLibrary.Model
{
    /// <summary>
    /// The base type is int, so a server integer that matches no member still casts and keeps its
    /// number without a name.
    /// </summary>
    public enum ReturnCode : int
    {
        OK = 0,
        FC = 1,
        Link = 2,
        Data = 3,
        Datalogger = 4,
        ParamID = 5,
        DataLength = 6,
        WriteNotPossibleJet = 7,
        DeviceIDNotSet = 8,

        //Returncodes from Ipcheck
        CHANGED_PARAM = 0x0021,
        CHANGED_STRUCT = 0x0022,

        BOOTLOADER_IDNotSet = 0x0040,
        /// <summary>
        /// These take 0x41 to 0x44, following BOOTLOADER_IDNotSet = 0x40.
        /// </summary>
        BOOTLOADER_BlockAdrError,
        BOOTLOADER_BlockSizeExceed,
        BOOTLOADER_FlashIsDifferent,
        BOOTLOADER_VersionUnknown,

        CommandNotStarted = 224,

        CommandStarted = 240,
        /// <summary>
        /// 241, one above CommandStarted.
        /// </summary>
        CommandRunning,

        ERROR = 255,
        UNKNOWN = 256,

        ComPort_IsOpen = 0x1000,
        /// <summary>
        /// These take 0x1001 to 0x1005, following ComPort_IsOpen.
        /// </summary>
        ComPort_WasOpen,
        ComPort_CantOpen,
        ComPort_NotExist,
        ComPort_NotOpen,
        ComPort_DeviceIsNotFromLANNEREL,

        Telegram_NoStart = 0x1100,
        /// <summary>
        /// These take 0x1101 to 0x1105.
        /// </summary>
        Telegram_Length,
        Telegram_CRC,
        Telegram_WrongCB,
        Telegram_NoStop,
        Telegram_Error,

        InformationTypInvalid = 0x2000,
        InformationObjectInvalid = 0x2001,
        InformationLinkInvalid = 0x2002,
        InformationPortNameInvalid = 0x2003,

        Unknown_Location = 0x3000,
        Unknown_File = 0x3001,
        Unknown_Port = 0x3002,
        Unknown_Device = 0x3003,
        Unknown_GroupSubDevice = 0x3004,
        Unknown_SubDevice = 0x3005,
        Unknown_GroupParamAssembly = 0x3006,
        Unknown_ParamAssembly = 0x3007,
        Unknown_Param = 0x3008,
        Unknown_Object = 0x3009,

        ParameterIsMissing = 0x3100,
        ParameterIsIncorrect = 0x3101,
        /// <summary>
        /// Helper.IsError does not count this as an error, although it sits in the 0x31xx block
        /// next to error codes.
        /// </summary>
        ParameterNotChanged = 0x3102,

        
        OrderDataLength = 0x3200,
        OrderState = 0x3201,
        OrderLocation = 0x3202,
        Unknown_Order = 0x3203,

        FirmwareError = 0x3800,
        FirmwareException = 0x3801,
        FirmwareFileNotFound = 0x3802,
        FirmwareIDWrong = 0x3803,

        FirmwareLineNoColon = 0x3810,
        FirmwareLineToManyColon = 0x3811,
        FirmwareLineWrongChar = 0x3812,
        FirmwareLineCRC = 0x3813,
        FirmwareLineTyp = 0x3814,
        FirmwareLineAddress = 0x3815,
        FirmwareLineLength = 0x3816,

        FirmwareTransferError = 0x3820,
        FirmwareTransferDataLength = 0x3821,


        FirmwareCRCException = 0x3830,
        FirmwareCRCBootBlock = 0x3831,
        FirmwareCRCBootFirmware = 0x3832,
        FirmwareCRCFileTransfer = 0x3833,

        FirmwareUpdateClear = 0x3840,
        /// <summary>
        /// These take 0x3841 to 0x3845.
        /// </summary>
        FirmwareUpdateIsInit,
        FirmwareUpdateIsRunning,
        FirmwareUpdateIsEraseFlash,
        FirmwareUpdateIsProgrammingFlash,
        FirmwareUpdateIsDone,

        FileCanSwitchToVirtual = 0x3900,

        DisconnectFromServer = 0x4000,
        TypeFileIsOpen = 0x4001,
        TypeFileCantOpen = 0x4002,

        Exception = 0x4100,
        /// <summary>
        /// These take 0x4101 to 0x4107, so this whole block, like DisconnectFromServer at 0x4000,
        /// lies below OkErrorOffset.
        /// </summary>
        FaultException,
        SecurityAccessDeniedException,
        CommunicationObjectAbortedException,
        ObjectDisposedException,
        ConnectAbort,
        InvalidOperationException,
        IOException,

        OkErrorOffset = 0x41FF, // codes from here on are local results, no connection faults

        NotPosibleWithPort = 0x4200,
        NotPosibleWithFile = 0x4201,

        FileIsOpen = 0x4300,
        FileIsNotOpen = 0x4301,
        FileAccessDenied = 0x4303,
        FileCantClose = 0x4304,

        NotSame_GroupSubDeviceID = 0x4400,
        NotExist_ParamDevice = 0x4401,
        NotSame_ParamDevice = 0x4402,
        NotExist_Hardware = 0x4403,
        NotSame_Hardware = 0x4404,
        ParamPW_Different = 0x4405,
        NotSame_Type = 0x4406,
        NotSame_ObjectType = 0x4407,
        ObjectType_NotPermittet = 0x4408,

        UserAbort = 0x4500,

        IOSignalNotExist = 0x5000,
        /// <summary>
        /// These take 0x5001 to 0x5004.
        /// </summary>
        IOSignalNoMeasureInterface,
        IOSignalErrorMeasureInterface,
        IOSignalStatusError,
        IOSignalRestoreParam,

        IOSignalOnlyMaster = 0x5010,
        
        IOSignalToHiRel = 0x5020,
        IOSignalToHiAbs = 0x5021,
        IOSignalToHiRelStart = 0x5022,
        IOSignalToHiAbsStart = 0x5023,
        IOSignalToHiRelEnd = 0x5024,
        IOSignalToHiAbsEnd = 0x5025,

        /// <summary>
        /// The highest block, 0x8000 to 0x8005.
        /// </summary>
        COM_Exeption = 0x8000,
        COM_noModelAccess = 0x8001,
        COM_noAlignment = 0x8002,
        COM_ValueNull = 0x8003,
        COM_ValueType = 0x8004,
        COM_ValueString = 0x8005
    };
}
