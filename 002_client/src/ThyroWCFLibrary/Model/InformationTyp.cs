/*
 * Int codes for kinds of information message. From 0 to 7 each Add code is even and its Remove
 * code is the next odd value, e.g. AddDevice 2 and RemoveDevice 3. Several values are unassigned,
 * e.g. 9, 11 and 13.
 */
namespace ThyroWCFLibrary.Model
{
    public enum InformationTyp : int
    {
        AddPort                 = 0,
        RemovePort              = 1,

        AddDevice               = 2,
        RemoveDevice            = 3,

        AddGroupSubDevice       = 4,
        RemoveGroupSubDevice    = 5,

        AddSubDevice            = 6,
        RemoveSubDevice         = 7,

        AddGroupParamAssembly   = 8,

        AddParamAssembly        = 10,

        AddParam                = 12,

        ParamChanged            = 32,

        SendFunction            = 33,

        /// <summary>
        /// An entry code is one above its container code: 48 and 49 here, and 64 and 65 for the
        /// datalogger.
        /// </summary>
        AddActualValues         = 48,
        AddActualValuesEntry    = 49,

        AddDatalogger           = 64,
        AddDataloggerEntry      = 65,
        ClearDataloggerEntrys   = 66,

        OrderPerformed            = 80,
        SendOtherInfos            = 128,
        SubDeviceRefresh        = 240,      //ObjectLink*
        SubDeviceClearChanged   = 241,      //ObjectLink*
        DeviceRefresh           = 242,      //DeviceID*,
        DeviceUpToDate          = 243,       //DeviceID*
        CheckAlive              = 0xFFFF
    }
}
