/*
 * Combinable bit flags, e.g. BootMode | Busy = 3; None, zero, means no flag is set.
 */
using System;

namespace ThyroWCFLibrary.Model
{
    [Flags]
    public enum FirmwareState
    {
        None = 0,
        BootMode = 1 << 0,
        Busy = 1 << 1,
        ErrorIdBlock = 1 << 2,
        ErrorBootBlock = 1 << 3,
        ErrorProgramBlock = 1 << 4,
        Debug = 1 << 5
    };
}
