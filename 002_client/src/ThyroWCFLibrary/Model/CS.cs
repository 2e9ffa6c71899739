/*
 * Byte command codes with consecutive values 0x00 to 0x0D. COMMAND_NONE takes 0xFF, the largest
 * byte value, well outside that range.
 */
namespace ThyroWCFLibrary.Model
{
    public enum CS : byte
    {
        COMMAND_SAVE_CUSTOMER           = 0x00,
        COMMAND_LOAD_CUSTOMER           = 0x01,
        COMMAND_QUIT                    = 0x02,
        COMMAND_RESET                   = 0x03,
        COMMAND_REGULATOR_OFF           = 0x04,
        COMMAND_REGULATOR_ON            = 0x05,
        COMMAND_DELETE_OPERATING_HOUR   = 0x06,
        COMMAND_DELETE_ENERGIE_COUNTER  = 0x07,
        COMMAND_SAVE_FACTORY            = 0x08,
        COMMAND_LOAD_FACTORY            = 0x09,
        COMMAND_DELETE_DL               = 0x0A,
        COMMAND_LOAD_DEFAULT            = 0x0B,
        COMMAND_START_BOOTLOADER        = 0x0C,
        COMMAND_START_HW_TEST           = 0x0D,

        COMMAND_NONE                    = 0xFF
    }
}
