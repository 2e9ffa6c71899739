/*
 * Byte-backed steps Start to End numbered 0 to 9, with Error set apart at 16.
 */
using ThyroServiceLibrary.Data;


namespace ThyroServiceLibrary.Management
{
  public enum TELEGRAM_POS_IN : byte
  {
    Start = 0,
    Reserve = 1,
    Address = 2,
    CB = 3,
    Data_Length = 4,
    Data = 5,
    Info = 6,
    CRC = 7,
    Stop = 8,
    End = 9,
    Error = 16
  };
}
