/*
 * Int codes for other information kinds; None is zero, the default.
 */
namespace ThyroWCFLibrary.Model
{
    public enum InfoOtherTyp : int
    {
        None = 0,
        AddFirmware = 1,
        UpdateFirmware = 2,
    }
}
