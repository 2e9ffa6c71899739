/*
 * Firmware identifiers stored as uint. Except FWID_NONE, FWID_DEBUG and FWID_NOT_SET, they come in
 * pairs: an even value for the firmware and the next odd value for its _BL member, e.g.
 * FWID_THYRO_PX = 2 and FWID_THYRO_PX_BL = 3.
 */
namespace ThyroWCFLibrary.Model
{
    public enum FirmwareIDs : uint
    {
        /// <summary>
        /// Zero, the enum default, is FWID_NONE, while FWID_NOT_SET is the separate all-ones value
        /// uint.MaxValue.
        /// </summary>
        FWID_NONE = 0,
        //Debug-IDs
        FWID_DEBUG = 1,
        // Thyro-PX
        FWID_THYRO_PX = 2,
        FWID_THYRO_PX_BL = 3,
        // Thyro-DASM
        FWID_DASM_MODULE = 4,
        FWID_DASM_MODULE_BL = 5,
        // Thyro-IO
        FWID_IO_MODULE = 6,
        FWID_IO_MODULE_BL = 7,
        // Thyro-1A2A-2015
        FWID_THYRO_1A2A_2015 = 8,
        FWID_THYRO_1A2A_2015_BL = 9,
        // Thyro-3A-2015
        FWID_THYRO_3A_2015 = 10,
        FWID_THYRO_3A_2015_BL = 11,
        // Thyro-1A2A-Semi-2015
        FWID_THYRO_1A2A_SEMI_2015 = 12,
        FWID_THYRO_1A2A_SEMI_2015_BL = 13,
        // Thyro-DC-Elimination
        FWID_DC_ELIMINATION = 18,
        FWID_DC_ELIMINATION_BL = 19,
        // BasicBus für TBS an SPI
        FWID_BASIC_BUS_MODULE = 20,
        FWID_BASIC_BUS_MODULE_BL = 21,
        FWID_BASIC_BUS_MODULE_DASM = 22,
        FWID_BASIC_BUS_MODULE_DASM_BL = 23,
        // Thyro-PXv2
        FWID_THYRO_PXv2_C    = 24,
        FWID_THYRO_PXv2_C_BL = 25,
        FWID_THYRO_PXv2_PU    = 26,
        FWID_THYRO_PXv2_PU_BL = 27,
        FWID_THYRO_Aplus_1A2A      = 28,
        FWID_THYRO_Aplus_1A2A_BL   = 29,
        FWID_THYRO_Aplus_3A        = 30,
        FWID_THYRO_Aplus_3A_BL     = 31,
        FWID_THYRO_Aplus_LBA       = 32,
        FWID_THYRO_Aplus_LBA_BL    = 33,
        FWID_THYRO_Aplus_C30       = 34,
        FWID_THYRO_Aplus_C30_BL    = 35,
        // Not Set
        FWID_NOT_SET = 0xFFFFFFFF
    };
}
