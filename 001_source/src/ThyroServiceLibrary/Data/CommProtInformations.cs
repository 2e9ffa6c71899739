/*
 * Defines the data records and code tables the service exchanges. DataContract classes describe
 * devices, subdevices, groups, parameter assemblies, parameters and their values. Enums cover
 * property types and units, function codes, change-state flags, order codes, return codes and
 * information types. The classes hold only public fields and have no behavior or shared state, so
 * each is a plain carrier that DataContractSerializer writes member by member. Parameter values,
 * defaults and limits all travel as ulong.
 */
using System;
using System.Runtime.Serialization;



namespace ThyroServiceLibrary.Data
{
  /// <summary>
  /// DataMember has no Name here, so the serialized member name is the field name itself. Renaming
  /// any field in these classes changes the contract seen by clients.
  /// </summary>
  [DataContract]
  public class InfoDevice
  {
    [DataMember]
    public byte[] aucDeviceNumber;
    [DataMember]
    public byte[] aucFC;
  }

  [DataContract]
  public class InfoGroupSubDevice
  {
    [DataMember]
    public byte ucGroupSubDeviceID;
    [DataMember]
    public string strGroupSubDeviceName; // = Group name
  }

  /// <summary>
  /// Carries the same device number and FC arrays as InfoDevice, plus an instance byte and the
  /// names that place the subdevice under a port.
  /// </summary>
  [DataContract]
  public class InfoSubDevice
  {
    [DataMember]
    public byte ucInstance;
    [DataMember]
    public byte[] aucDeviceNumber;
    [DataMember]
    public byte[] aucFC;
    [DataMember]
    public string strInstanceName; // = Subdevice name
    [DataMember]
    public string strConnectionName; // = Port name of the port the subdevice is connected to
  }

  [DataContract]
  public class InfoGroupParamAssembly
  {
    [DataMember]
    public byte ucGroupParamAssemblyID;
    [DataMember]
    public string strGroupParamAssemblyName;
  }

  [DataContract]
  public class InfoParamAssembly
  {
    [DataMember]
    public byte ucInstance;
    [DataMember]
    public string strInstanceName;
  }

  /// <summary>
  /// Default, minimum, maximum and current value all share the ulong type, and bChanged is carried
  /// next to them.
  /// </summary>
  [DataContract]
  public class InfoParam
  {
    [DataMember]
    public byte ucParamID;
    [DataMember]
    public string strSymbol;
    [DataMember]
    public ulong ulProperty;
    [DataMember]
    public ulong ulDefault;
    [DataMember]
    public ulong ulMin;
    [DataMember]
    public ulong ulMax;
    [DataMember]
    public ulong ulValue;
    [DataMember]
    public bool bChanged;
  }

  /// <summary>
  /// A single timestamped value update, without the symbol, limits and property of InfoParam.
  /// </summary>
  [DataContract]
  public class InfoParamValue
  {
    [DataMember]
    public DateTime oDateTime; // = UTC time always
    [DataMember]
    public ulong ulValue;
    [DataMember]
    public bool bChanged;
  }

  /// <summary>
  /// ucFC is a plain byte rather than the FC enum, so any byte value passes through serialization
  /// unchecked.
  /// </summary>
  [DataContract]
  public class InfoSendFunction
  {
    [DataMember]
    public DateTime oDateTime; // = UTC time always
    [DataMember]
    public byte ucFC;
  }

  /// <summary>
  /// This is a jagged array: each entry is its own byte array, so entries can differ in length.
  /// </summary>
  [DataContract]
  public class InfoParamLinkList
  {
    [DataMember]
    public byte[][] aucValue;
  }

  /// <summary>
  /// One timestamp applies to every value in aulValue.
  /// </summary>
  [DataContract]
  public class InfoParamValueList
  {
    [DataMember]
    public DateTime oDateTime; // = UTC time always
    [DataMember]
    public ulong[] aulValue;
  }

  /// <summary>
  /// Both the type and the return code are stored as UInt32, not as the InfoOtherTyp and ReturnCode
  /// enums. Callers cast to and from those enums.
  /// </summary>
  [DataContract]
  public class InfoOther
  {
    [DataMember]
    public UInt32 m_unInfoOtherTyp; //  0 = none,
    // > 0 see InfoOtherTyp
    [DataMember]
    public UInt32 m_unReturnCode;
    [DataMember]
    public byte[] aucData; // for int data 
    [DataMember]
    public String[] astrData; // for String data
  }

  public enum InfoOtherTyp
  {
    None = 0,
    AddFirmware = 1,
    UpdateFirmware = 2,
  }

  /// <summary>
  /// Members after U8 count up by one implicitly, so F32 is 8, LINK is 11 and CHAR_END is 14.
  /// Inserting a member shifts every later value.
  /// </summary>
  public enum PropertyTyp : byte
  {
    U8 = 0,
    U16,
    U32,
    U64,
    S8,
    S16,
    S32,
    S64,
    F32,
    F64,
    LINK_SHORT,
    LINK,
    CHAR_START,
    CHAR_MIDDLE,
    CHAR_END
  }

  /// <summary>
  /// The trailing number comments match the implicit values only as long as new members are
  /// appended at the end.
  /// </summary>
  public enum PropertyUnit : byte
  {
    VOLTAGE_V = 0,     //  0
    CURRENT_MA,        //  1
    CURRENT_A,         //  2
    POWER_W,           //  3
    ENERGIE_WS,        //  4
    TIME_MS,           //  5
    TIME_S,            //  6
    TIME_H,            //  7
    TIME_US,           //  8
    TIME_PERIODS,      //  9
    DEGREE_EL,         // 10
    DEGREE_TEMP,       // 11
    PERCENT,           // 12
    ON_OFF,            // 13
    BITFIELD,          // 14
    NUMBER,            // 15
    RESISTANCE_OHM,    // 16
    UNDEFINED,         // 17
    FREQUENCY,         // 18
    COMBO,             // 19
    DEGREE_EL_PER_PER, // 20
    TIME_UTC,          // 21
    BITS15_PERCENT,    // 22
    BITS15,            // 23
    MAC,               // 24
    STRING,            // 25
    IP,                // 26
    ENERGIE_KWH,       // 27
    INFO_SELECTION,    // 28

    LINK_PUSH_P,       // 29
    LINK_PUSH_P_AI,    // 30
    LINK_PUSH_P_AVSEL, // 31
    LINK_PUSH_P_AVSEL_AI, // 32
    LINK_PULL_P,       // 33
    LINK_PULL_AV,      // 34
    LINK_PULL_P_AV,    // 35
    LINK_INFO          // 36
  }

  /// <summary>
  /// Codes are grouped by high nibble: 0x0_ reads, 0x1_ writes, 0x2_ change state, 0x3_ DASM, 0x4_
  /// bootloader, 0x5_ link lists, 0x7E/0x7F command sequences, and 0x8_ device commands such as
  /// save, load, reset and regulator on/off.
  /// </summary>
  public enum FC : byte
  {
    READ_FUNCTION_CODES = 0x00,
    READ_DEVICE_NUMBER = 0x01,
    READ_STRUCTURE = 0x02,
    READ_PAR_STRUCTURE = 0x03,
    READ_PAR_VALUE_ALL = 0x04,
    READ_PAR_VALUE_ONE = 0x05,
    READ_DL_VALUE = 0x07,
    READ_PATH_NAME = 0x08,

    WRITE_PAR_VALUE_ALL = 0x10,
    WRITE_PAR_VALUE_ONE = 0x11,

    READ_CHANGE_STATE = 0x20,
    DELETE_CHANGE_STATE = 0x21,

    DASM_INTERN_UP = 0x30,
    DASM_INTERN_DOWN = 0x31,
    DASM_BUS_UP = 0x32,
    DASM_BUS_DOWN = 0x33,

    BOOTLOADER_READ_STATE = 0x40,
    BOOTLOADER_READ_ID = 0x41,
    BOOTLOADER_READ_FLASH_STRUCT = 0x42,
    BOOTLOADER_READ_FLASH = 0x43,
    BOOTLOADER_WRITE_FLASH = 0x44,
    BOOTLOADER_ERASE_FLASH = 0x45,
    BOOTLOADER_RESET = 0x46,
    BOOTLOADER_CHANGE_IDS = 0x47,
    BOOTLOADER_READ_VERSION = 0x48,

    LINK_LIST_CHECK = 0x50,
    LINK_LIST_READ_WRITE = 0x51,

    COMMAND_SEQUENCE = 0x7E,
    READ_COMMAND_STATUS = 0x7F,

    SAVE_CUSTOMER = 0x80,
    LOAD_CUSTOMER = 0x81,
    QUIT = 0x82,
    RESET = 0x83,
    REGULATOR_OFF = 0x84,
    REGULATOR_ON = 0x85,
    DELETE_OPERATING_HOUR = 0x86,
    DELETE_ENERGIE_COUNTER = 0x87,
    SAVE_FACTORY = 0x88,
    LOAD_FACTORY = 0x89,
    DELETE_DL = 0x8A,
    LOAD_DEFAULT = 0x8B,
    START_BOOTLOADER = 0x8C,
    START_HW_TEST = 0x8D
  }

  /// <summary>
  /// Bits combine, e.g. Struct | Param = 3. ClearChanged sits at bit 8 (0x100), apart from the low
  /// state bits, and does not fit in a byte.
  /// </summary>
  [Flags]
  public enum ChangeState
  {
    None = 0,
    Struct = (1 << 0),
    Param = (1 << 1),
    DataLogger = (1 << 2),
    MinMax = (1 << 3),
    ClearChanged = (1 << 8)
  }

  /// <summary>
  /// Implicit numbering runs from CheckAlive 0 to VirtualClose 12, so the explicit StartBootloader
  /// = 13 and CommandSequence = 14 continue the sequence. A member added after VirtualClose would
  /// share 13 with StartBootloader.
  /// </summary>
  public enum OrderCode : byte
  {
    CheckAlive = 0,
    OneTelegramm,
    ContinuousTelegramm,
    CheckIPAddress,
    SetVersion,

    UpdateClear,
    UpdateFilePart,
    UpdateStart,
    UpdateCheckDone,

    ChangeFwIds,

    VirtualCanOpen,
    VirtualOpen,
    VirtualClose,

    StartBootloader = 13,
    CommandSequence = 14
  }

  /// <summary>
  /// Values up to 0xFF form a low range ending in ERROR, and UNKNOWN is 0x100. From 0x1000 up,
  /// areas are grouped by prefix: COM port 0x10xx, telegram 0x11xx, information 0x20xx, unknown
  /// objects 0x30xx, parameters 0x31xx, orders 0x32xx, firmware 0x38xx and the virtual file 0x39xx.
  /// </summary>
  public enum ReturnCode
  {
    OK = 0x00000000,
    FC = 0x00000001,
    Link = 0x00000002,
    Data = 0x00000003,
    Datalogger = 0x00000004,
    ParamID = 0x00000005,
    DataLength = 0x00000006,
    WriteNotPossibleJet = 0x00000007,
    DeviceIDNotSet = 0x00000008,

    CHANGED_PARAM = 0x21,
    CHANGED_STRUCT = 0x22,

    BOOTLOADER_IDNotSet = 0x40,
    BOOTLOADER_BlockAdrError = 0x41,
    BOOTLOADER_BlockSizeExceed = 0x42,
    BOOTLOADER_FlashIsDifferent = 0x43,
    BOOTLOADER_VersionUnknown = 0x44,

    CommandNotStarted = 0xE0,
    CommandStarted = 0xF0,
    CommandRunning = 0xF1,

    ERROR = 0xFF,
    UNKNOWN = 0x0100,

    ComPort_IsOpen = 0x00001000,
    ComPort_WasOpen = 0x00001001,
    ComPort_CantOpen = 0x00001002,
    ComPort_NotExist = 0x00001003,
    ComPort_NotOpen = 0x00001004,
    ComPort_DeviceIsNotFromLANNEREL = 0x00001005,

    Telegram_NoStart = 0x00001100,
    Telegram_Length = 0x00001101,
    Telegram_CRC = 0x00001102,
    Telegram_WrongCB = 0x00001103,
    Telegram_NoStop = 0x00001104,
    Telegram_Error = 0x00001105,

    InformationTypInvalid = 0x00002000,
    InformationObjectInvalid = 0x00002001,
    InformationLinkInvalid = 0x00002002,
    InformationPortNameInvalid = 0x00002003,
    InformationDataInvalid = 0x00002004,

    Unknown_Location = 0x00003000,
    Unknown_File = 0x00003001,
    Unknown_Port = 0x00003002,
    Unknown_Device = 0x00003003,
    Unknown_GroupSubDevice = 0x00003004,
    Unknown_SubDevice = 0x00003005,
    Unknown_GroupParamAssembly = 0x00003006,
    Unknown_ParamAssembly = 0x00003007,
    Unknown_Param = 0x00003008,
    Unknown_Object = 0x00003009,

    ParameterIsMissing = 0x00003100,
    ParameterIsIncorrect = 0x00003101,
    ParameterNotChanged = 0x00003102,

    OrderDataLength = 0x00003200,
    OrderState = 0x00003201,
    OrderLocation = 0x00003202,
    Unknown_Order = 0x00003203,

    FirmwareError = 0x00003800,
    FirmwareException = 0x00003801,
    FirmwareFileNotFound = 0x00003802,
    FirmwareIDWrong = 0x00003803,

    FirmwareLineNoColon = 0x00003810,
    FirmwareLineToManyColon = 0x00003811,
    FirmwareLineWrongChar = 0x00003812,
    FirmwareLineCRC = 0x00003813,
    FirmwareLineTyp = 0x00003814,
    FirmwareLineAddress = 0x00003815,
    FirmwareLineLength = 0x00003816,
    FirmwareTransferError = 0x00003820,
    FirmwareTransferDataLength = 0x00003821,

    FirmwareCRCException = 0x00003830,
    FirmwareCRCBootBlock = 0x00003831,
    FirmwareCRCBootFirmware = 0x00003832,
    FirmwareCRCFileTransfer = 0x00003833,

    FirmwareUpdateClear = 0x00003840,
    FirmwareUpdateIsInit = 0x00003841,
    FirmwareUpdateIsRunning = 0x00003842,
    FirmwareUpdateIsEraseFlash = 0x00003843,
    FirmwareUpdateIsProgrammingFlash = 0x00003844,
    FirmwareUpdateIsDone = 0x00003845,

    FileCanSwitchToVirtual = 0x00003900
  }

  /// <summary>
  /// CheckAlive uses 0xFFFF, far above all other values, which stay at 0x00F3 or below.
  /// </summary>
  public enum InformationTyp
  {
    AddPort = 0x0000,
    RemovePort = 0x0001,
    AddDevice = 0x0002,
    RemoveDevice = 0x0003,
    AddGroupSubDevice = 0x0004,
    RemoveGroupSubDevice = 0x0005,
    AddSubDevice = 0x0006,
    RemoveSubDevice = 0x0007,
    AddGroupParamAssembly = 0x0008,
    AddParamAssembly = 0x000A,
    AddParam = 0x000C,
    ParamChanged = 0x0020,
    SendFunction = 0x0021,
    AddActualValues = 0x0030,
    AddActualValuesEntry = 0x0031,
    AddDatalogger = 0x0040,
    AddDataloggerEntry = 0x0041,
    ClearDataloggerEntrys = 0x0042,
    OrderPerformed = 0x0050,

    SendOtherInfos = 0x0080,

    SubDeviceRefresh = 0x00F0,
    SubDeviceClearChanged = 0x00F1,
    DeviceRefresh = 0x00F2,
    DeviceUpToDate = 0x00F3,

    CheckAlive = 0xFFFF
  }
}
