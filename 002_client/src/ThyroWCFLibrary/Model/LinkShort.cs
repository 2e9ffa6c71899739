/*
 * Splits a 32-bit link value into its five link bytes and turns it into text by building a Link
 * from itself. The two four-bit fields map 0xF to 255, so "not set" reads the same as in the
 * full-byte fields.
 */
using System;

namespace ThyroWCFLibrary.Model
{
    /// <summary>
    /// Link in the 32 bits of a LINK_SHORT parameter:
    /// bits 31-24 GroupSubDeviceID, 23-20 SubDeviceInstance, 19-12 GroupParamAssemblyID, 11-8 ParamAssemblyInstance, 7-0 ParamID.
    /// 255 (0xF in the four bit fields) = not set.
    /// </summary>
    [Serializable]
    public class LinkShort
    {
        #region fields

        public byte uc1GroupSubDeviceID = 255;
        public byte uc2SubDeviceInstance = 255;
        public byte uc3GroupParamAssemblyID = 255;
        public byte uc4ParamAssemblyInstance = 255;
        public byte uc5ParamID = 255;
        #endregion

        #region constructors

        public LinkShort(UInt32 unLinkShort)
        {
            // Example: 0x01234567 gives GroupSubDeviceID 0x01, SubDeviceInstance 2,
            // GroupParamAssemblyID 0x34, ParamAssemblyInstance 5 and ParamID 0x67. The byte casts
            // keep only the low eight bits of each shifted value.
            uc1GroupSubDeviceID = (byte)(unLinkShort >> 24);
            uc2SubDeviceInstance = Nibble(unLinkShort >> 20);
            uc3GroupParamAssemblyID = (byte)(unLinkShort >> 12);
            uc4ParamAssemblyInstance = Nibble(unLinkShort >> 8);
            uc5ParamID = (byte)unLinkShort;
        }

        public LinkShort(LinkShort oLinkShort)
        {
            uc1GroupSubDeviceID = oLinkShort.uc1GroupSubDeviceID;
            uc2SubDeviceInstance = oLinkShort.uc2SubDeviceInstance;
            uc3GroupParamAssemblyID = oLinkShort.uc3GroupParamAssemblyID;
            uc4ParamAssemblyInstance = oLinkShort.uc4ParamAssemblyInstance;
            uc5ParamID = oLinkShort.uc5ParamID;
        }

        #endregion

        #region methods

        private static byte Nibble(UInt32 unValue)
        {
            // Keeps the low four bits and maps 0xF to 255; for example, 0x12F gives 255 and 0x125
            // gives 5.
            return ((unValue & 0x0F) == 0x0F) ? (byte)255 : (byte)(unValue & 0x0F);
        }

        public string GetResourceString()
        {
            return new Link(this).GetResourceString();
        }

        public override string ToString()
        {
            return new Link(this).GetString();
        }

        #endregion
    }
}
