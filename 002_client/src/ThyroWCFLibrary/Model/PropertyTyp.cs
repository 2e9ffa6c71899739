/*
 * Byte type tags. Each signed code is 4 above the unsigned code of the same width, e.g. U16 = 1
 * and S16 = 5.
 */
namespace ThyroWCFLibrary.Model
{
    public enum PropertyTyp : byte
    {
        U8 = 0,
        U16 = 1,
        U32 = 2,
        U64 = 3,
        S8 = 4,
        S16 = 5,
        S32 = 6,
        S64 = 7,
        F32 = 8,
        F64 = 9,
        LINK_SHORT = 10,
        LINK = 11,
        CHAR_START = 12,
        CHAR_MIDDLE = 13,
        CHAR_END = 14
    };
}
