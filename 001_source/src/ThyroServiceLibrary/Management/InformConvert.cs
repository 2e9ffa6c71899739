/*
 * Maps data objects (devices, sub-devices, firmware, parameter groups and parameters) onto their
 * Info counterparts field by field. Every Convert method returns null for null input. Byte arrays
 * are copied into new arrays rather than shared, and FC lists are reduced to bytes. The members
 * are protected, so only derived classes call them.
 */
using ThyroServiceLibrary.Data;
using ThyroServiceLibrary.Management.Model;
using ThyroServiceLibrary.HelperClass;

namespace ThyroServiceLibrary.Management
{
    class InformConvert
    {
        /// <summary>
        /// The device number is copied and the FC list becomes a byte array; a null array in the
        /// source stays null.
        /// </summary>
        protected InfoDevice ConvertDevice(Device oDataIn)
        {
            InfoDevice oDataDest = new InfoDevice();

            if (null == oDataIn) return null;

            oDataDest.aucDeviceNumber = ConvertDeviceNumber(oDataIn.aucDeviceNumber);
            oDataDest.aucFC = ConvertArrayFC(oDataIn.aoFC);
            return oDataDest;
        }

        /// <summary>
        /// Flattens a firmware record into ten strings of an AddFirmware entry. Index 0 holds the
        /// ID, 1–6 the address/length pairs of the ID, boot and program blocks, and 7 the state as
        /// a number. Indexes 8 and 9 hold the two timestamps in Helper.DateTimeToString format,
        /// which Helper.StringToDateTime reads back. aucData stays null.
        /// </summary>
        protected InfoOther ConvertFirmware(Firmware oDataIn)
        {
            InfoOther oDataDest = new InfoOther();

            if (null == oDataIn) return null;

            oDataDest.m_unInfoOtherTyp = (uint)InfoOtherTyp.AddFirmware;
            oDataDest.astrData = new string[10];
            oDataDest.aucData = null;
            oDataDest.astrData[0] = oDataIn.unFirmwareID.ToString("");
            oDataDest.astrData[1] = oDataIn.ulIDBlockAdr.ToString("");
            oDataDest.astrData[2] = oDataIn.unIDBlockLength.ToString("");
            oDataDest.astrData[3] = oDataIn.ulBootBlockAdr.ToString("");
            oDataDest.astrData[4] = oDataIn.unBootBlockLength.ToString("");
            oDataDest.astrData[5] = oDataIn.ulProgramBlockAdr.ToString("");
            oDataDest.astrData[6] = oDataIn.unProgramBlockLength.ToString("");
            oDataDest.astrData[7] = ((uint)oDataIn.oFirmwareState).ToString("");
            oDataDest.astrData[8] = Helper.DateTimeToString(oDataIn.oDateTime);
            oDataDest.astrData[9] = Helper.DateTimeToString(oDataIn.oDateTimeBL);

            return oDataDest;
        }

        protected InfoGroupSubDevice ConvertGroupSubDevice(GroupSubDevice oDataIn)
        {
            InfoGroupSubDevice oDataDest =
                new InfoGroupSubDevice();

            if (null == oDataIn) return null;

            oDataDest.ucGroupSubDeviceID = oDataIn.ucGroupSubDeviceID;
            oDataDest.strGroupSubDeviceName = oDataIn.strGroupSubDeviceName;

            return oDataDest;
        }

        /// <summary>
        /// Same device number and FC copying as ConvertDevice, plus the instance number and both
        /// names.
        /// </summary>
        protected InfoSubDevice ConvertSubDevice(SubDevice oDataIn)
        {
            InfoSubDevice oDataDest = new InfoSubDevice();

            if (null == oDataIn) return null;

            oDataDest.ucInstance = oDataIn.ucInstance;
            oDataDest.aucDeviceNumber = ConvertDeviceNumber(oDataIn.aucDeviceNumber);
            oDataDest.aucFC = ConvertArrayFC(oDataIn.aoFC);
            oDataDest.strInstanceName = oDataIn.strInstanceName;
            oDataDest.strConnectionName = oDataIn.strConnectionName;

            return oDataDest;

        }

        protected InfoGroupParamAssembly ConvertGroupParamAssembly(GroupParamAssembly oDataIn)
        {
            InfoGroupParamAssembly oDataDest = 
                new InfoGroupParamAssembly();

            if (null == oDataIn) return null;

            oDataDest.ucGroupParamAssemblyID = oDataIn.ucGroupParamAssemblyID;
            oDataDest.strGroupParamAssemblyName = oDataIn.strGroupParamAssemblyName;
            
            return oDataDest;
        }

        protected InfoParamAssembly ConvertParamAssembly(ParamAssembly oDataIn)
        {
            InfoParamAssembly oDataDest = 
                new InfoParamAssembly();

            if (null == oDataIn) return null;

            oDataDest.ucInstance = oDataIn.ucInstance;
            oDataDest.strInstanceName = oDataIn.strInstanceName;

            return oDataDest;
        }

        /// <summary>
        /// oProperty must be set on the input; only its ulProperty word is carried over.
        /// </summary>
        protected InfoParam ConvertParam(Param oDataIn)
        {
            InfoParam oDataDest =
                new InfoParam();

            if (null == oDataIn) return null;

            oDataDest.ucParamID = oDataIn.ucParamID;
            oDataDest.strSymbol = oDataIn.strSymbol; 
            
             oDataDest.ulProperty = oDataIn.oProperty.ulProperty;
            oDataDest.ulDefault = oDataIn.ulDefault;
            oDataDest.ulMin = oDataIn.ulMin;
            oDataDest.ulMax = oDataIn.ulMax;
            oDataDest.ulValue = oDataIn.ulValue;

            oDataDest.bChanged = oDataIn.bChanged; 

            return oDataDest;
        }

        /* ***************************************************
         * 
         * Helper
         * 
         * ***************************************************/

        private byte[] ConvertDeviceNumber(byte[] aucIn)
        {

            if (null == aucIn)
            {
                return null;
            }

            // Copies into a new array of the same length, so later changes to the Info object do
            // not reach the source.
            byte[] aucOut = new byte[aucIn.Length];
            for (int nI = 0; nI < aucIn.Length; nI++)
            {
                aucOut[nI] = aucIn[nI];
            }
            return aucOut;
        }

        /// <summary>
        /// Each FC is cast to byte in order; an empty input gives an empty array.
        /// </summary>
        private byte[] ConvertArrayFC(FC[] oIn)
        {
            if (null == oIn)
            {
                return null;
            }

            byte[] aucOut = new byte[oIn.Length];
            for (int nI = 0; nI < oIn.Length; nI++)
            {
                aucOut[nI] = (byte)oIn[nI];
            }
            return aucOut;
        }
    }

}
