/*
 * Byte codes for location kinds; UNKNOWN is zero, the default value.
 */
namespace ThyroWCFLibrary.Model
{
    public enum LocationType : byte
    {
        UNKNOWN = 0,
        FILE = 1,
        COM = 2,
        IP = 3,
        FILE2VIRTUAL = 4,
        VIRTUAL = 5
    }
}
