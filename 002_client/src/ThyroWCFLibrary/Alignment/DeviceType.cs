/*
 * Integer device-type codes; UNKNOWN is zero, the default value of the enum.
 */
namespace ThyroWCFLibrary.Alignment
{
    public enum DeviceType : int
    {
        UNKNOWN = 0,
        THYRO_AX_L1 = 1,
        THYRO_AX_L2 = 2,
        THYRO_AX_L3 = 3,
    }
}
