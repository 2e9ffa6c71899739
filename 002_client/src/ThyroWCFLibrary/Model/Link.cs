/*
 * Link holds a five-level address of byte values, from a subdevice group down through subdevice
 * instance, parameter assembly group and assembly instance to parameter ID. A value of 255 marks a
 * level as unset. A link can be built from bytes, a byte array, another Link, a LinkShort, or text
 * in either of two formats: the underscore form "a_b_c_d_e", where "x" keeps a level as it is, and
 * the resource form "L…x…x…", which carries only levels 1, 3 and 5. GetArray, GetString and
 * GetResourceString write a link back out, and GetLinkType picks the model type from the deepest
 * level that is set. Both Equals methods compare all five levels.
 */
using System;
using System.Linq;

using ThyroWCFLibrary.HelperClass;

namespace ThyroWCFLibrary.Model
{
    [Serializable]
    public class Link
    {
        #region fields

        /// <summary>
        /// Every level starts at 255, which GetString, GetResourceString and GetLinkType read as
        /// unset; a plain new Link() therefore gives "" from GetString, "L" from GetResourceString
        /// and typeof(Device) from GetLinkType.
        /// </summary>
        public byte uc1GroupSubDeviceID					= 255;
	    public byte uc2SubDeviceInstance					= 255;
	    public byte uc3GroupParamAssemblyID				= 255;
	    public byte uc4ParamAssemblyInstance				= 255;
        public byte uc5ParamID                          = 255;
        #endregion

        #region constructors

        public Link() { }
        public Link(byte ucGroup1ID) 
        {
            uc1GroupSubDeviceID = ucGroup1ID;
        }
        public Link(byte ucGroup1ID, byte ucGroup1Instance)
        {
            uc1GroupSubDeviceID = ucGroup1ID;
            uc2SubDeviceInstance = ucGroup1Instance;
        }
        public Link(byte ucGroup1ID, byte ucGroup1Instance, byte ucGroup2ID)
        {
            uc1GroupSubDeviceID = ucGroup1ID;
            uc2SubDeviceInstance = ucGroup1Instance;
            uc3GroupParamAssemblyID = ucGroup2ID;
        }
        public Link(byte ucGroup1ID, byte ucGroup1Instance, byte ucGroup2ID, byte ucGroup2Instance)
        {
            uc1GroupSubDeviceID = ucGroup1ID;
            uc2SubDeviceInstance = ucGroup1Instance;
            uc3GroupParamAssemblyID = ucGroup2ID;
            uc4ParamAssemblyInstance = ucGroup2Instance;
        }
        public Link(byte ucGroup1ID, byte ucGroup1Instance, byte ucGroup2ID, byte ucGroup2Instance, byte ucParamID)
        {
            uc1GroupSubDeviceID = ucGroup1ID;
            uc2SubDeviceInstance = ucGroup1Instance;
            uc3GroupParamAssemblyID = ucGroup2ID;
            uc4ParamAssemblyInstance = ucGroup2Instance;
            uc5ParamID = ucParamID;
        }
        /// <summary>
        /// Starts from all levels at 255 and fills only the levels the text names; see CopyString
        /// for both text formats.
        /// </summary>
        public Link(string strLink)
        {
            CopyString(strLink);
        }

        public Link(Link oLink)
        {
            CopyLink(oLink);
        }

        /// <summary>
        /// The text overrides the copied levels only where it names them: copying 1_0_2_0_3 and
        /// then applying "5" gives 5_0_2_0_3, and applying "x_x_9" gives 1_0_9_0_3.
        /// </summary>
        public Link(Link oLink, string strLink)
        {
            CopyLink(oLink);
            CopyString(strLink);
        }

        public Link(LinkShort oLinkShort)
        {
            uc1GroupSubDeviceID = oLinkShort.uc1GroupSubDeviceID;
            uc2SubDeviceInstance = oLinkShort.uc2SubDeviceInstance;
            uc3GroupParamAssemblyID = oLinkShort.uc3GroupParamAssemblyID;
            uc4ParamAssemblyInstance = oLinkShort.uc4ParamAssemblyInstance;
            uc5ParamID = oLinkShort.uc5ParamID;
        }

        #endregion

        #region private methods

        /// <summary>
        /// An empty part gives 255, so that level counts as unset. Text that Convert.ToInt16
        /// rejects, either because it is not a number or because it is outside the Int16 range, is
        /// logged and also gives 255 rather than throwing to the caller.
        /// </summary>
        private byte String2Byte(string strValue)
        {
            if (strValue.Length < 1)
            {
                return 255;
            }
            try
            {
                byte ucValue = (byte)Convert.ToInt16(strValue);
                return ucValue;
            }
            catch (Exception ex)
            {
                Helper.ConsoleWriteLine("String in not Link '" + strValue + "' " + ex.Message);
            }
            return 255;
        }

        /// <summary>
        /// A null source leaves every level as it was, so the Link(Link) constructor with null
        /// yields an all-unset link.
        /// </summary>
        private void CopyLink(Link oLink)
        {
            if (oLink == null) return;

            uc1GroupSubDeviceID = oLink.uc1GroupSubDeviceID;
            uc2SubDeviceInstance = oLink.uc2SubDeviceInstance;
            uc3GroupParamAssemblyID = oLink.uc3GroupParamAssemblyID;
            uc4ParamAssemblyInstance = oLink.uc4ParamAssemblyInstance;
            uc5ParamID = oLink.uc5ParamID;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Levels are filled from the front for as many bytes as the array holds, and at most five
        /// are used: {3, 0} sets levels 1 and 2 and leaves the other three at 255. A null or empty
        /// array leaves the link fully unset. GetArray produces this same layout.
        /// </summary>
        public Link(byte[] aucLink)
        {
            if (aucLink == null || aucLink.Length < 1) return;
            uc1GroupSubDeviceID = aucLink[0];
            if (aucLink.Length < 2) return;
            uc2SubDeviceInstance = aucLink[1];
            if (aucLink.Length < 3) return;
            uc3GroupParamAssemblyID = aucLink[2];
            if (aucLink.Length < 4) return;
            uc4ParamAssemblyInstance = aucLink[3];
            if (aucLink.Length < 5) return;
            uc5ParamID = aucLink[4];
        }

        public void CopyString(string strLink)
        {
            // Null text changes nothing. Surrounding whitespace and then surrounding double quotes
            // are stripped, so "\"3_0\"" parses like 3_0.
            if (strLink == null) return;

            strLink = strLink.Trim();
            strLink = strLink.TrimEnd(new char[] { '"' });
            strLink = strLink.TrimStart(new char[] { '"' });
            string[] astrGroupIDs;
            // Any 'L' in the text selects the resource form, and every 'L' is removed. For
            // example, "L12x4x7_abc" becomes "12x4x7_abc", is cut at the first "_" to "12x4x7",
            // and sets levels 1, 3 and 5 to 12, 4 and 7. Levels 2 and 4 keep their current values.
            if (strLink.Contains('L'))
            {
                strLink = strLink.Replace("L","");
                int nCut = strLink.IndexOf("_");
                // IndexOf gives -1 when there is no "_" and 0 when the text starts with one; in
                // both cases the whole remaining text is used.
                if (nCut < 1) nCut = strLink.Length;
                string strFilter = strLink.Substring(0, nCut);
                astrGroupIDs = strFilter.Split('x');
                if (astrGroupIDs.Count() < 1) return;
                uc1GroupSubDeviceID = String2Byte(astrGroupIDs[0]);
                if (astrGroupIDs.Count() < 2) return;
                uc3GroupParamAssemblyID = String2Byte(astrGroupIDs[1]);
                if (astrGroupIDs.Count() < 3) return;
                uc5ParamID = String2Byte(astrGroupIDs[2]);
                return;
            }
            // In the underscore form each part maps to the level at its position. "3_x_5" sets
            // level 1 to 3, keeps level 2, and sets level 3 to 5. An empty part, as in "3__5",
            // sets its level to 255. Levels beyond the last part keep their values.
            astrGroupIDs = strLink.Split('_');
            if (astrGroupIDs.Count() < 1) return;
            if (!astrGroupIDs[0].Equals("x")) uc1GroupSubDeviceID = String2Byte(astrGroupIDs[0]);
            if (astrGroupIDs.Count() < 2) return;
            if (!astrGroupIDs[1].Equals("x")) uc2SubDeviceInstance = String2Byte(astrGroupIDs[1]);
            if (astrGroupIDs.Count() < 3) return;
            if (!astrGroupIDs[2].Equals("x")) uc3GroupParamAssemblyID = String2Byte(astrGroupIDs[2]);
            if (astrGroupIDs.Count() < 4) return;
            if (!astrGroupIDs[3].Equals("x")) uc4ParamAssemblyInstance = String2Byte(astrGroupIDs[3]);
            if (astrGroupIDs.Count() < 5) return;
            if (!astrGroupIDs[4].Equals("x")) uc5ParamID = String2Byte(astrGroupIDs[4]);
        }

        public byte[] GetArray()
        {
            // Always returns five bytes in level order, with 255 for any level that is unset.
            return new byte[] { uc1GroupSubDeviceID, uc2SubDeviceInstance, uc3GroupParamAssemblyID, uc4ParamAssemblyInstance, uc5ParamID };
        }
        /// <summary>
        /// Output stops at the first unset level, so any later levels are dropped even when set:
        /// levels 3, 255, 5 give "3". Text from this method therefore parses back to the same link
        /// only when the set levels form an unbroken prefix.
        /// </summary>
        public string GetString()
        {
            string strResult = "";
            if (uc1GroupSubDeviceID == 255) return strResult;
            strResult += uc1GroupSubDeviceID;
            if (uc2SubDeviceInstance == 255) return strResult;
            strResult += "_" + uc2SubDeviceInstance;
            if (uc3GroupParamAssemblyID == 255) return strResult;
            strResult += "_" + uc3GroupParamAssemblyID;
            if (uc4ParamAssemblyInstance == 255) return strResult;
            strResult += "_" + uc4ParamAssemblyInstance;
            if (uc5ParamID == 255) return strResult;
            strResult += "_" + uc5ParamID;
            return strResult;
        }
        /// <summary>
        /// Only levels 1, 3 and 5 are written, and output stops at the first of these that is
        /// unset: levels 12, 0, 4, 0, 7 give "L12x4x7", and an all-unset link gives "L". The 'L'
        /// branch of CopyString reads this form back.
        /// </summary>
        public string GetResourceString()
        {
            string strResult = "L";
            if (uc1GroupSubDeviceID == 255) return strResult;
            strResult += uc1GroupSubDeviceID;
            if (uc3GroupParamAssemblyID == 255) return strResult;
            strResult += "x" + uc3GroupParamAssemblyID;
            if (uc5ParamID == 255) return strResult;
            strResult += "x" + uc5ParamID;
            return strResult;
        }

        /// <summary>
        /// Type of the model object the link points at
        /// </summary>
        public Type GetLinkType()
        {
            // The deepest set level decides, checked from the parameter upward. Lower levels are
            // not checked, so a link with only level 5 set still gives Param.
            if (uc5ParamID != 255) return typeof(Param);
            if (uc4ParamAssemblyInstance != 255) return typeof(ParamAssembly);
            if (uc3GroupParamAssemblyID != 255) return typeof(GroupParamAssembly);
            if (uc2SubDeviceInstance != 255) return typeof(SubDevice);
            if (uc1GroupSubDeviceID != 255) return typeof(GroupSubDevice);
            return typeof(Device);
        }

        #endregion

        #region static methods

        /// <summary>
        /// All five levels must match, and 255 counts as an ordinary value, so an unset level never
        /// equals a set one.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            Link oLink = obj as Link;
            if (oLink == null)
            {
                return false;
            }
            return (uc1GroupSubDeviceID == oLink.uc1GroupSubDeviceID)  
                && (uc2SubDeviceInstance == oLink.uc2SubDeviceInstance) 
                && (uc3GroupParamAssemblyID == oLink.uc3GroupParamAssemblyID) 
                && (uc4ParamAssemblyInstance == oLink.uc4ParamAssemblyInstance) 
                && (uc5ParamID == oLink.uc5ParamID)
                ;
        }

        public bool Equals(Link oLink)
        {
            if (oLink == null)
            {
                return false;
            }
            return (uc1GroupSubDeviceID == oLink.uc1GroupSubDeviceID) 
                && (uc2SubDeviceInstance == oLink.uc2SubDeviceInstance) 
                && (uc3GroupParamAssemblyID == oLink.uc3GroupParamAssemblyID) 
                && (uc4ParamAssemblyInstance == oLink.uc4ParamAssemblyInstance) 
                && (uc5ParamID == oLink.uc5ParamID)
                ;
        }

        /// <summary>
        /// Because + binds tighter than ^, this computes ((l1&lt;&lt;8)+(l2&lt;&lt;8)+l3+l4)^l5.
        /// For 1, 0, 2, 0, 3 that is 258^3 = 257. It uses only the fields that Equals compares, so
        /// equal links always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return 
                (uc1GroupSubDeviceID << 8) + (uc2SubDeviceInstance << 8) + uc3GroupParamAssemblyID +
                uc4ParamAssemblyInstance ^ uc5ParamID
                ;
        }

        #endregion


    }
}
