/*
 * Named single-bit masks over a 64-bit property value, each made by shifting 1UL left: the BO00 to
 * BO07 masks cover bits 0 to 7, and the BO20 to BO22 masks cover bits 20 to 22.
 */
namespace ThyroWCFLibrary.Model
{
    /// <summary>
    /// Bit masks of the parameter property
    /// </summary>
    public static class Bit
    {
        public const ulong BO00 = 1UL << 0;
        public const ulong BO01 = 1UL << 1;
        public const ulong BO02 = 1UL << 2;
        public const ulong BO03 = 1UL << 3;
        public const ulong BO04 = 1UL << 4;
        public const ulong BO05 = 1UL << 5;
        public const ulong BO06 = 1UL << 6;
        public const ulong BO07 = 1UL << 7;
        public const ulong BO20 = 1UL << 20;
        public const ulong BO21 = 1UL << 21;
        public const ulong BO22 = 1UL << 22;
    }
}
