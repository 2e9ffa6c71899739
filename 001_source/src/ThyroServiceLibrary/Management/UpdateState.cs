/*
 * Byte-backed enum of firmware update steps numbered 0 to 6 in order.
 */
namespace ThyroServiceLibrary.Management
{
  public enum UpdateState : byte
  {
    US_START = 0,
    US_READ_Firmware = 1,
    US_START_BOOTLOADER,
    US_ERASE_FLASH,
    US_WRITE_FIRMWARE,
    US_WRITE_BOOTBLOCK,
    US_RESET
  }
}
