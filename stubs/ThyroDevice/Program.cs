// STAND-IN: this program is not the Thyro power controller. It stands in for the device, which
// can't be had here, so that the service library's code can run: a plain Thyro with one group of
// sub-devices, answering the telegrams of 001_source (framing as stated in Telegram.cs) from the
// small device it holds and storing what is written.
//   ThyroDevice.exe [--group g] [address ...] TCP 8552 and UDP 8552 ("Thyro-Request" -> "Thyro-Response"), default group 1
//                                            at 127.0.0.1; group 0 is the Thyro-AX power unit that the client's alignment calibrates
//   ThyroDevice.exe --stdio [group [version]] telegrams over standard input/output (virtual device)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ThyroDevice
{
    internal class Param
    {
        public byte ucID;
        public string strSymbol;
        public uint unProperty;
        public uint unDefault, unMin, unMax, unValue;
        public bool bCanWrite { get { return (unProperty & 0x08) != 0; } }

        public Param(byte ucID, string strSymbol, uint unProperty, uint unDefault, uint unMin, uint unMax)
        {
            this.ucID = ucID;
            this.strSymbol = strSymbol;
            this.unProperty = unProperty;
            this.unDefault = unValue = unDefault;
            this.unMin = unMin;
            this.unMax = unMax;
        }
    }

    internal class ParamAssembly
    {
        public byte ucGroupID, ucInstance;
        public string strGroupName, strName;
        public List<Param> listParam = new List<Param>();
    }

    /// <summary>The device: one group of sub-devices with one sub-device, its parameters, data logger and bootloader.
    /// Group 0 also has the calibration assemblies of the client's Cal_G0_AX and inputs that measure an alignment rig.</summary>
    internal class Device
    {
        // property bits as the service reads them: flags, type << 8, unit << 13
        private const uint W = 0x0A, R = 0x02, AV = 0x12, PW = 0x4A;
        private const uint U32 = 2 << 8, S32 = 6 << 8, F32 = 8 << 8, U8 = 0, CS = 12 << 8, CM = 13 << 8, CE = 14 << 8;
        private const uint VOLT = 0 << 13, AMP = 2 << 13, WATT = 3 << 13, PCT = 12 << 13, NUM = 15 << 13, UTC = 21u << 13, STR = 25u << 13, HOUR = 7 << 13, KWH = 27u << 13, BITS = 14 << 13, TEMP = 11 << 13;

        public const byte FLASH_ID = 0x00, FLASH_BOOT = 0x10, FLASH_PROGRAM = 0x20; // block addresses in 0x100 steps
        public readonly byte ucGroup;
        private readonly object m_oLock = new object();
        private readonly List<ParamAssembly> m_listPA = new List<ParamAssembly>();
        private readonly Dictionary<Param, uint> m_dictCustomer = new Dictionary<Param, uint>(), m_dictFactory = new Dictionary<Param, uint>();
        private readonly List<uint[]> m_listLog = new List<uint[]>();
        private uint m_unNextEntry = 0;
        private byte m_ucChangeDevice = 0, m_ucChangeSub = 0;
        private bool m_bRegulator = true, m_bHwTest = false, m_bError = false;
        private DateTime m_oRtcSet = DateTime.UtcNow;
        private DateTime m_oOperatingSince = DateTime.UtcNow; // OPHOURS counts one "hour" per 2 s from here, so that a clear reads 0 for 2 s whenever it comes
        private uint m_unRtcBase;
        private byte[] m_aucCommand = null;
        private int m_nCommandPolls = 0;
        // bootloader
        private bool m_bBootMode = false;
        private uint[] m_aunIds = new uint[] { 0x00010001 };
        public readonly byte[] aucFlash = new byte[0x10000];

        public Device(byte ucGroup, byte ucVersion)
        {
            this.ucGroup = ucGroup;
            m_unRtcBase = (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            Add(0, "Type", 0, "Identification", new Param(0, "TYPE", R | U32 | NUM, ucGroup, 0, 0xFFFFFFFF), new Param(1, "VERSION", R | U32 | NUM, ucVersion, 0, 255));
            Add(1, "Settings", 0, "Control", new Param(0, "SETPOINT", W | F32 | PCT, F(50), F(0), F(100)), new Param(1, "MODE", W | U32 | NUM, 1, 0, 3),
                new Param(2, "SERVICE", PW | U32 | NUM, 0, 0, 1000), new Param(3, "LIMIT", W | U32 | NUM, 100, 10, 200), new Param(4, "LTYPE", R | U8 | NUM, 0, 0, 2),
                new Param(5, "RTC", W | U32 | UTC, 0, 0, 0xFFFFFFFF), new Param(6, "NAME", W | CS | STR, S("Thyr"), 0, 0xFFFFFFFF),
                new Param(7, "NAME", W | CM | STR, S("o-AX"), 0, 0xFFFFFFFF), new Param(8, "NAME", W | CE | STR, S(" L1"), 0, 0xFFFFFFFF));
            Add(2, "Actual values", 0, "Measure", new Param(0, "U", AV | F32 | VOLT, 0, 0, 0), new Param(1, "I", AV | F32 | AMP, 0, 0, 0),
                new Param(2, "P", AV | F32 | WATT, 0, 0, 0), new Param(3, "STATUS", AV | U32 | BITS, 0, 0, 0), new Param(4, "OPHOURS", AV | U32 | HOUR, 0, 0, 0),
                new Param(5, "ENERGY", AV | U32 | KWH, 0, 0, 0));
            Add(0xC0, "Data logger", 0, "Log", new Param(0, "ENTRY", AV | U32 | NUM, 0, 0, 0xFFFFFFFF), new Param(1, "U", AV | F32 | VOLT, 0, 0, 0), new Param(2, "I", AV | F32 | AMP, 0, 0, 0));
            if (ucGroup == 0)
            {
                AddCalibration();
            }
            foreach (Param oParam in AllParams())
            {
                m_dictFactory[oParam] = m_dictCustomer[oParam] = oParam.unValue;
            }
            // boot block: length, CRC, boot mode, date yyyy mm dd, time hh mm ss cs
            WriteFlash(FLASH_BOOT << 8, new byte[] { 0, 0, 0, 0x40, 0, 0, 0, 0, 0, 0, 0, 0, 0x07, 0xE9, 6, 1, 12, 0, 0, 0 });
            Log();
        }

        private static uint F(float f) { return BitConverter.ToUInt32(BitConverter.GetBytes(f), 0); }
        private static float ToF(uint un) { return BitConverter.ToSingle(BitConverter.GetBytes(un), 0); }
        private static uint S(string str) { byte[] auc = new byte[4]; Encoding.ASCII.GetBytes(str).CopyTo(auc, 0); return Get(auc.Reverse().ToArray(), 0, 4); } // first char in the low byte

        private void Add(byte ucGroupID, string strGroupName, byte ucInstance, string strName, params Param[] aoParam)
        {
            m_listPA.Add(new ParamAssembly { ucGroupID = ucGroupID, strGroupName = strGroupName, ucInstance = ucInstance, strName = strName, listParam = aoParam.ToList() });
        }

        private IEnumerable<Param> AllParams() { return m_listPA.SelectMany(e => e.listParam); }
        private ParamAssembly GetPA(byte[] aucLink) { return m_listPA.Find(e => e.ucGroupID == aucLink[2] && e.ucInstance == aucLink[3]); }
        private Param GetParam(byte[] aucLink) { ParamAssembly oPA = GetPA(aucLink); return (oPA == null) ? null : oPA.listParam.Find(e => e.ucID == aucLink[4]); }
        private Param GetParam(byte ucGroup, int nID, byte ucInstance = 0) { return GetParam(new byte[] { 0, 0, ucGroup, ucInstance, (byte)nID }); }

        #region values
        /// <summary>Actual values follow from the stored settings.</summary>
        private void UpdateActualValues()
        {
            float fU = m_bRegulator ? 230f * ToF(GetParam(1, 0).unValue) / 100f : 0f;
            GetParam(2, 0).unValue = F(fU);
            GetParam(2, 1).unValue = F(fU / 10f);
            GetParam(2, 2).unValue = F(fU * fU / 10f);
            GetParam(2, 3).unValue = (m_bRegulator ? 1u : 0u) | (m_bError ? 2u : 0u) | (m_bHwTest ? 4u : 0u);
            GetParam(1, 5).unValue = m_unRtcBase + (uint)(DateTime.UtcNow - m_oRtcSet).TotalSeconds;
            if (ucGroup == 0)
            {
                UpdateCalibration();
            }
        }

        /// <summary>A new data logger entry (called every few seconds): entry number, U, I.</summary>
        public void Log()
        {
            lock (m_oLock)
            {
                UpdateActualValues();
                GetParam(2, 4).unValue = (uint)(DateTime.UtcNow - m_oOperatingSince).TotalSeconds / 2;
                GetParam(2, 5).unValue += GetParam(2, 2).unValue == 0 ? 0u : 1u;
                m_listLog.Add(new uint[] { m_unNextEntry, GetParam(2, 0).unValue, GetParam(2, 1).unValue });
                GetParam(0xC0, 0).unValue = m_unNextEntry++;
                if (m_listLog.Count > 100)
                {
                    m_listLog.RemoveAt(0);
                }
                m_ucChangeSub |= 0x04;
            }
        }

        private void SetValues(Func<Param, uint> oGetValue)
        {
            foreach (Param oParam in AllParams().Where(e => e.bCanWrite))
            {
                oParam.unValue = oGetValue(oParam);
            }
            m_ucChangeSub |= 0x02;
        }
        #endregion

        #region calibration (group 0)
        // The alignment rig wired to the power unit applies voltage and current at SETPOINT % of their range, 80 % of each
        // setpoint input's range and 25 °C. The inputs measure them with these errors; each offset step takes 0.1 % off.
        private static readonly float[] s_afGain = { 0.98f, 1.02f }, s_afError = { 0.3f, 0.32f }; // voltage, current
        private const float SETPOINT_GAIN = 1.03f, TEMPERATURE_ERROR = 1.5f, OFFSET_STEP = 0.1f;
        // first parameter (scale, offset, scale transformer, offset eff.) of the ranges R1..R4, Rx in assembly 132
        private static readonly byte[][] s_aaucRange = { new byte[] { 30, 34, 38, 42, 48 }, new byte[] { 5, 9, 13, 17, 24 } };

        private void AddCalibration()
        {
            m_listPA[1].listParam.Add(new Param(10, "EXTERN", W | U32 | BITS, 0, 0, 3)); // bit 0 voltage, bit 1 current in range Rx
            for (byte i = 0; i < 2; i++)
            {
                Add(81, "Setpoint input", i, "Input " + (i + 1), new Param(0, "RANGE", W | U32 | NUM, 0, 0, 2), new Param(1, "MIN", W | U32 | NUM, 0, 0, 0x8000),
                    new Param(2, "MAX", W | U32 | NUM, 0x8000, 0, 0x8000), new Param(4, "RAW", AV | U32 | NUM, 0, 0, 0xFFFFFFFF), new Param(5, "CAL5V", W | F32 | NUM, F(1), F(0), F(2)),
                    new Param(6, "CAL10V", W | F32 | NUM, F(1), F(0), F(2)), new Param(7, "CAL20MA", W | F32 | NUM, F(1), F(0), F(2)));
            }
            Add(82, "Output", 1, "Analog outputs", new Param(0, "VALUE", W | U32 | NUM, 0, 0, 0x8000));
            for (byte i = 0; i < 3; i++)
            {
                Add(92, "Analog output", i, "Output " + (i + 1), new Param(0, "AVERAGE", W | U32 | NUM, 0, 0, 2), new Param(1, "RANGE", W | U32 | NUM, 0, 0, 2),
                    new Param(2, "PHASE", W | U32 | NUM, 0, 0, 3), new Param(3, "VALUE", W | U32 | NUM, 0, 0, 255), new Param(4, "VALUEPH", W | U32 | NUM, 0, 0, 3),
                    new Param(5, "SCALEMIN", W | F32 | PCT, F(0), F(0), F(100)), new Param(6, "SCALEMAX", W | F32 | PCT, F(100), F(0), F(100)),
                    new Param(8, "CAL10V", W | F32 | NUM, F(1), F(0), F(2)), new Param(9, "OFF10V", W | S32 | NUM, 0, 0xFFFF8000, 0x7FFF),
                    new Param(10, "CAL20MA", W | F32 | NUM, F(1), F(0), F(2)), new Param(11, "OFF20MA", W | S32 | NUM, 0, 0xFFFF8000, 0x7FFF));
            }
            Add(130, "Inputs", 0, "Measure", new Param(0, "U", AV | F32 | PCT, 0, 0, 0), new Param(1, "I", AV | F32 | PCT, 0, 0, 0), new Param(6, "TEMP", AV | F32 | TEMP, 0, 0, 0));
            List<Param> listCal = new List<Param> { new Param(0, "URANGE", W | U32 | NUM, 0, 0, 3), new Param(1, "IRANGE", W | U32 | NUM, 0, 0, 3) };
            for (int n = 1; n >= 0; n--)
            {
                for (int r = 0; r < 5; r++)
                {
                    byte uc = s_aaucRange[n][r];
                    string str = (n == 0 ? "U" : "I") + (r < 4 ? (r + 1).ToString() : "X");
                    listCal.Add(new Param(uc, str + "SCALE", W | F32 | NUM, F(1), F(0), F(2)));
                    listCal.Add(new Param((byte)(uc + 1), str + "OFFSET", W | U8 | NUM, 0, 0, 255));
                    listCal.Add(new Param((byte)(uc + 2), str + "SCTR", W | F32 | NUM, F(1), F(0), F(2)));
                    listCal.Add(new Param((byte)(uc + 3), str + "OFFEFF", W | F32 | PCT, F(0), F(-100), F(100)));
                }
            }
            listCal.Add(new Param(52, "TOFFSET", W | F32 | TEMP, F(0), F(-20), F(20)));
            Add(132, "Calibration", 0, "Inputs", listCal.ToArray());
        }

        /// <summary>What the inputs measure with the stored ranges and calibration values.</summary>
        private void UpdateCalibration()
        {
            float fInput = ToF(GetParam(1, 0).unValue);
            for (byte n = 0; n < 2; n++)
            {
                bool bExtern = (GetParam(1, 10).unValue & (1u << n)) != 0;
                byte uc = s_aaucRange[n][bExtern ? 4 : Math.Min(GetParam(132, n).unValue, 3u)];
                float fRaw = fInput * s_afGain[n] + s_afError[n] - OFFSET_STEP * GetParam(132, uc + 1).unValue;
                GetParam(130, n).unValue = F(fRaw * ToF(GetParam(132, uc).unValue) * ToF(GetParam(132, uc + 2).unValue) - ToF(GetParam(132, uc + 3).unValue));
            }
            for (byte i = 0; i < 2; i++)
            {
                float fCal = ToF(GetParam(81, 5 + (int)Math.Min(GetParam(81, 0, i).unValue, 2u), i).unValue);
                GetParam(81, 4, i).unValue = (uint)(0.8f * 0x8000 * SETPOINT_GAIN * fCal);
            }
            GetParam(130, 6).unValue = F(25f + TEMPERATURE_ERROR + ToF(GetParam(132, 52).unValue));
        }
        #endregion

        #region telegrams
        /// <summary>Answers one request: reply data and the status (Info byte).</summary>
        public byte[] Answer(byte ucFC, byte[] aucLink, byte[] aucData, out byte ucInfo)
        {
            lock (m_oLock)
            {
                ucInfo = 0;
                UpdateActualValues();
                bool bDevice = aucLink[0] == 255;
                if (!bDevice && (aucLink[0] != ucGroup || aucLink[1] != 0))
                {
                    ucInfo = 2; // Link
                    return new byte[0];
                }
                if (m_bBootMode && (ucFC < 0x40 || ucFC > 0x48))
                {
                    ucInfo = 1; // FC: only the bootloader answers
                    return new byte[0];
                }
                List<byte> listOut = new List<byte>();
                switch (ucFC)
                {
                    case 0x00: // function codes
                        byte[] aucFC = bDevice
                            ? new byte[] { 0x00, 0x01, 0x02, 0x20, 0x21, 0x40, 0x41, 0x42, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x7E, 0x7F, 0x8C }
                            : new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x07, 0x08, 0x11, 0x20, 0x21, 0x80, 0x81, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89, 0x8A, 0x8B, 0x8D };
                        listOut.Add((byte)aucFC.Length);
                        listOut.AddRange(aucFC);
                        break;
                    case 0x01: // device number
                        listOut.AddRange(Encoding.ASCII.GetBytes(bDevice ? "THYRO-AX-STANDIN" : "2AX-400-280H-SIM"));
                        break;
                    case 0x02: // structure: [n]{id, name15, k, inst x k}
                        if (bDevice)
                        {
                            listOut.Add(1);
                            listOut.Add(ucGroup);
                            listOut.AddRange(Name("Thyro-AX"));
                            listOut.AddRange(new byte[] { 1, 0 });
                        }
                        else
                        {
                            var aGroups = m_listPA.GroupBy(e => e.ucGroupID).ToList();
                            listOut.Add((byte)aGroups.Count);
                            foreach (var oGroup in aGroups)
                            {
                                listOut.Add(oGroup.Key);
                                listOut.AddRange(Name(oGroup.First().strGroupName));
                                listOut.Add((byte)oGroup.Count());
                                listOut.AddRange(oGroup.Select(e => e.ucInstance));
                            }
                        }
                        break;
                    case 0x03: // parameter structure: name15, n, {id, prop4, def4, min4, max4, sym8}
                        if (aucLink[2] == 255)
                        {
                            listOut.AddRange(Name("Thyro-AX L" + ucGroup));
                            listOut.Add(0);
                            break;
                        }
                        ParamAssembly oPA = GetPA(aucLink);
                        if (oPA == null) { ucInfo = 2; break; }
                        listOut.AddRange(Name(oPA.strName));
                        listOut.Add((byte)oPA.listParam.Count);
                        foreach (Param oParam in oPA.listParam)
                        {
                            listOut.Add(oParam.ucID);
                            foreach (uint un in new uint[] { oParam.unProperty, oParam.unDefault, oParam.unMin, oParam.unMax })
                            {
                                listOut.AddRange(Put(un));
                            }
                            byte[] aucSymbol = new byte[8];
                            Encoding.ASCII.GetBytes(oParam.strSymbol).CopyTo(aucSymbol, 0);
                            listOut.AddRange(aucSymbol);
                        }
                        break;
                    case 0x04: // all values of an assembly
                        oPA = GetPA(aucLink);
                        if (oPA == null) { ucInfo = 2; break; }
                        listOut.Add((byte)oPA.listParam.Count);
                        foreach (Param oParam in oPA.listParam)
                        {
                            listOut.Add(oParam.ucID);
                            listOut.AddRange(Put(oParam.unValue));
                        }
                        break;
                    case 0x05: // one value
                        Param oOne = GetParam(aucLink);
                        if (oOne == null) { ucInfo = 5; break; }
                        listOut.AddRange(Put(oOne.unValue));
                        break;
                    case 0x07: // data logger entry
                        if (aucData.Length != 4) { ucInfo = 6; break; }
                        uint[] aunEntry = m_listLog.Find(e => e[0] == Get(aucData, 0, 4));
                        if (aunEntry == null) { ucInfo = 4; break; }
                        listOut.Add((byte)aunEntry.Length);
                        for (int i = 0; i < aunEntry.Length; i++)
                        {
                            listOut.Add((byte)i);
                            listOut.AddRange(Put(aunEntry[i]));
                        }
                        break;
                    case 0x08: // connection name
                        listOut.AddRange(Name("Port " + ucGroup).Take(15));
                        break;
                    case 0x11: // write one value
                        Param oWrite = GetParam(aucLink);
                        if (oWrite == null) { ucInfo = 5; break; }
                        if (aucData.Length != 4) { ucInfo = 6; break; }
                        if (!oWrite.bCanWrite) { ucInfo = 7; break; }
                        uint unValue = Get(aucData, 0, 4);
                        if (oWrite.ucID == 5 && aucLink[2] == 1)
                        {
                            m_unRtcBase = unValue;
                            m_oRtcSet = DateTime.UtcNow;
                        }
                        if (oWrite.unValue != unValue)
                        {
                            oWrite.unValue = unValue;
                            m_ucChangeSub |= 0x02;
                        }
                        break;
                    case 0x20: // change state
                        listOut.Add(bDevice ? m_ucChangeDevice : m_ucChangeSub);
                        break;
                    case 0x21: // delete change state
                        if (aucData.Length != 1) { ucInfo = 6; break; }
                        if (bDevice) m_ucChangeDevice &= (byte)~aucData[0]; else m_ucChangeSub &= (byte)~aucData[0];
                        break;
                    case 0x7E: // command sequence
                        if (aucData.Length < 1 || aucData.Length > 8) { ucInfo = 6; break; }
                        m_aucCommand = aucData;
                        m_nCommandPolls = 0;
                        ucInfo = 0xF0; // CommandStarted
                        break;
                    case 0x7F: // command status
                        ucInfo = (m_aucCommand == null) ? (byte)0xE0 : (++m_nCommandPolls < 2) ? (byte)0xF1 : (byte)0;
                        if (ucInfo == 0)
                        {
                            listOut.AddRange(m_aucCommand);
                        }
                        break;
                    case 0x80: foreach (Param oParam in AllParams()) m_dictCustomer[oParam] = oParam.unValue; break;
                    case 0x81: SetValues(e => m_dictCustomer[e]); break;
                    case 0x82: m_bError = false; break;
                    case 0x83: m_ucChangeDevice |= 0x01; break;
                    case 0x84: m_bRegulator = false; break;
                    case 0x85: m_bRegulator = true; break;
                    case 0x86: GetParam(2, 4).unValue = 0; m_oOperatingSince = DateTime.UtcNow; break;
                    case 0x87: GetParam(2, 5).unValue = 0; break;
                    case 0x88: foreach (Param oParam in AllParams()) m_dictFactory[oParam] = oParam.unValue; break;
                    case 0x89: SetValues(e => m_dictFactory[e]); break;
                    case 0x8A: m_listLog.Clear(); m_unNextEntry = 0; Log(); break;
                    case 0x8B: SetValues(e => e.unDefault); break;
                    case 0x8C: m_bBootMode = true; break;
                    case 0x8D: m_bHwTest = true; break;
                    default:
                        if (ucFC >= 0x40 && ucFC <= 0x48)
                        {
                            return Bootloader(ucFC, aucData, out ucInfo);
                        }
                        ucInfo = 1; // FC
                        break;
                }
                return listOut.ToArray();
            }
        }

        private byte[] Bootloader(byte ucFC, byte[] aucData, out byte ucInfo)
        {
            ucInfo = 0;
            switch (ucFC)
            {
                case 0x40: return Put(m_bBootMode ? 1u : 0u);
                case 0x41: return Put(m_aunIds[0]);
                case 0x42: // flash structure: adr8, len4 for id, boot and program block
                    List<byte> listOut = new List<byte>();
                    foreach (byte ucBlock in new byte[] { FLASH_ID, FLASH_BOOT, FLASH_PROGRAM })
                    {
                        listOut.AddRange(new byte[6]);
                        listOut.AddRange(new byte[] { ucBlock, 0 });
                        listOut.AddRange(Put(ucBlock == FLASH_PROGRAM ? (uint)(aucFlash.Length - (FLASH_PROGRAM << 8)) : 0x1000u));
                    }
                    return listOut.ToArray();
                case 0x43: // read flash: adr8, len2
                case 0x44: // write flash: adr8, len2, data
                    if (aucData.Length < 10) { ucInfo = 6; return new byte[0]; }
                    ulong ulAddress = ((ulong)Get(aucData, 0, 4) << 32) + Get(aucData, 4, 4);
                    int nLength = (int)Get(aucData, 8, 2);
                    if (ulAddress + (ulong)nLength > (ulong)aucFlash.Length) { ucInfo = 0x41; return new byte[0]; }
                    if (nLength > 128) { ucInfo = 0x42; return new byte[0]; }
                    if (ucFC == 0x43)
                    {
                        return aucFlash.Skip((int)ulAddress).Take(nLength).ToArray();
                    }
                    if (!m_bBootMode || aucData.Length != 10 + nLength) { ucInfo = (byte)(m_bBootMode ? 6 : 7); return new byte[0]; }
                    WriteFlash((int)ulAddress, aucData.Skip(10).ToArray());
                    return new byte[0];
                case 0x45: // erase the program block, the erase takes 300 ms
                    if (!m_bBootMode) { ucInfo = 7; return new byte[0]; }
                    for (int i = FLASH_PROGRAM << 8; i < aucFlash.Length; i++) aucFlash[i] = 0xFF;
                    return Put(300, 2);
                case 0x46: // reset: leave the bootloader, the device starts anew
                    m_bBootMode = false;
                    m_ucChangeDevice |= 0x01;
                    return new byte[0];
                case 0x47: // change ids
                    if (!m_bBootMode) { ucInfo = 7; return new byte[0]; }
                    if (aucData.Length < 4 || aucData.Length > 128 || aucData.Length % 4 != 0) { ucInfo = 6; return new byte[0]; }
                    m_aunIds = Enumerable.Range(0, aucData.Length / 4).Select(i => Get(aucData, i * 4, 4)).ToArray();
                    return new byte[0];
                default: // 0x48 version: yyyy2, mm, dd
                    return new byte[] { 0x07, 0xE8, 3, 15 };
            }
        }

        public void WriteFlash(int nAddress, byte[] aucData)
        {
            lock (m_oLock)
            {
                aucData.CopyTo(aucFlash, nAddress);
            }
        }
        #endregion

        #region helpers
        public static byte[] Put(uint unValue, int nBytes = 4)
        {
            byte[] auc = new byte[nBytes];
            for (int i = nBytes - 1; i >= 0; i--, unValue >>= 8) auc[i] = (byte)unValue;
            return auc;
        }

        public static uint Get(byte[] auc, int nPos, int nBytes)
        {
            uint un = 0;
            for (int i = 0; i < nBytes; i++) un = (un << 8) + auc[nPos + i];
            return un;
        }

        private static byte[] Name(string str)
        {
            byte[] auc = new byte[15];
            Encoding.ASCII.GetBytes(str).Take(15).ToArray().CopyTo(auc, 0);
            return auc;
        }
        #endregion
    }

    internal static class Program
    {
        /// <summary>Reads request frames from a stream and writes the replies (framing as in Telegram.cs).</summary>
        private static void Serve(Device oDevice, Stream oIn, Stream oOut)
        {
            while (true)
            {
                int nStart = oIn.ReadByte();
                if (nStart < 0) return;
                if (nStart != 0xF0) continue;
                byte[] aucHead = Read(oIn, 11); // reserve, address, CB, FC, link5, length2
                if (aucHead == null) return;
                byte[] aucData = Read(oIn, (aucHead[9] << 8) + aucHead[10]);
                byte[] aucEnd = (aucData == null) ? null : Read(oIn, 2);
                if (aucEnd == null) return;
                byte ucCRC = 0;
                foreach (byte uc in aucHead.Concat(aucData)) ucCRC ^= uc;
                if (ucCRC != aucEnd[0] || aucEnd[1] != 0x0F) continue; // broken request: no reply
                byte ucInfo;
                byte[] aucReply = oDevice.Answer(aucHead[3], aucHead.Skip(4).Take(5).ToArray(), aucData, out ucInfo);
                List<byte> listOut = new List<byte> { 0xF0, 0, aucHead[1], aucHead[2] };
                listOut.AddRange(Device.Put((uint)aucReply.Length, 2));
                listOut.AddRange(aucReply);
                listOut.Add(ucInfo);
                byte ucCRCOut = 0;
                foreach (byte uc in listOut.Skip(1)) ucCRCOut ^= uc;
                listOut.Add(ucCRCOut);
                listOut.Add(0x0F);
                oOut.Write(listOut.ToArray(), 0, listOut.Count);
                oOut.Flush();
            }
        }

        private static byte[] Read(Stream oIn, int nCount)
        {
            byte[] auc = new byte[nCount];
            for (int nPos = 0, n; nPos < nCount; nPos += n)
            {
                if ((n = oIn.Read(auc, nPos, nCount - nPos)) <= 0) return null;
            }
            return auc;
        }

        private static UdpClient Bind(IPAddress oAddress)
        {
            UdpClient oUdp = new UdpClient();
            oUdp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true); // every stand-in also binds the broadcast's 0.0.0.0:8552
            oUdp.Client.Bind(new IPEndPoint(oAddress, 8552));
            return oUdp;
        }

        /// <summary>Answers "Thyro-Request" on oIn with "Thyro-Response" from each of aoOut.</summary>
        private static void Answer(UdpClient oIn, IEnumerable<UdpClient> aoOut)
        {
            new Thread(() =>
            {
                byte[] aucResponse = Encoding.ASCII.GetBytes("Thyro-Response");
                while (true)
                {
                    IPEndPoint oRemote = new IPEndPoint(IPAddress.Any, 0);
                    if (Encoding.ASCII.GetString(oIn.Receive(ref oRemote)) == "Thyro-Request")
                    {
                        foreach (UdpClient oOut in aoOut)
                        {
                            oOut.Send(aucResponse, aucResponse.Length, oRemote);
                        }
                    }
                }
            }) { IsBackground = true }.Start();
        }

        private static void Main(string[] astrArgs)
        {
            bool bStdio = astrArgs.Length > 0 && astrArgs[0] == "--stdio";
            bool bGroup = astrArgs.Length > 1 && astrArgs[0] == "--group";
            byte ucGroup = ((bStdio && astrArgs.Length > 1) || bGroup) ? byte.Parse(astrArgs[1]) : (byte)1;
            byte ucVersion = (bStdio && astrArgs.Length > 2) ? byte.Parse(astrArgs[2]) : (byte)1;
            Device oDevice = new Device(ucGroup, ucVersion);
            new Thread(() => { while (true) { Thread.Sleep(2000); oDevice.Log(); } }) { IsBackground = true }.Start();
            if (bStdio)
            {
                Serve(oDevice, Console.OpenStandardInput(), Console.OpenStandardOutput());
                return;
            }
            IEnumerable<string> astrAddress = astrArgs.Skip(bGroup ? 2 : 0).DefaultIfEmpty("127.0.0.1");
            List<UdpClient> listUdp = new List<UdpClient>();
            foreach (IPAddress oAddress in astrAddress.Select(IPAddress.Parse))
            {
                TcpListener oListener = new TcpListener(oAddress, 8552);
                oListener.Start();
                new Thread(() =>
                {
                    while (true)
                    {
                        TcpClient oClient = oListener.AcceptTcpClient();
                        new Thread(() =>
                        {
                            try { using (NetworkStream oStream = oClient.GetStream()) Serve(oDevice, oStream, oStream); }
                            catch (IOException) { }
                            oClient.Close();
                        }) { IsBackground = true }.Start();
                    }
                }) { IsBackground = true }.Start();
                UdpClient oUdp = Bind(oAddress);
                listUdp.Add(oUdp);
                Answer(oUdp, new[] { oUdp });
                Console.WriteLine("Thyro device stand-in at " + oAddress + ":8552 (TCP, UDP)");
            }
            Answer(Bind(IPAddress.Any), listUdp); // the discovery broadcast: each address answers from itself
            Console.WriteLine("Press Enter to stop.");
            if (Console.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite); // no input: run until killed
            }
        }
    }
}
