/*
 * Names special property units by fixed byte codes; the codes skip values, so 15 to 18 and 20 to
 * 27 have no name.
 */
namespace ThyroWCFLibrary.Model
{
    public enum SpecialPropertyUnit : byte
    {
        ON_OFF = 13,
        BITFIELD = 14,
        COMBO = 19,
        INFO_SELECTION = 28,
        LINK_PUSH_P = 29,
        LINK_PUSH_P_AI = 30,
        LINK_PUSH_P_AVSEL = 31,
        LINK_PUSH_P_AVSEL_AI = 32,
        LINK_PULL_P = 33,
        LINK_PULL_AV = 34,
        LINK_PULL_P_AV = 35,
        LINK_INFO = 36,
    }
}
