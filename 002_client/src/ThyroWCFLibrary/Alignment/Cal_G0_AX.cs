using System.Timers;
using ThyroWCFLibrary.Model;
using ThyroWCFLibrary.HelperClass;
using ThyroWCFLibrary.ExternalController;

namespace ThyroWCFLibrary.Alignment
{
    /// <summary>
    /// Alignment profile for the AX device type. The constructor only fills the signal tables; how
    /// they are used is decided by the Cal_G0 base.
    /// </summary>
    class Cal_G0_AX : Cal_G0
    {
        internal Cal_G0_AX(AlignmentDevice oAD)
        {
            m_oAlignmentDevice = oAD;

            m_strLocation = oAD.strLocation;
            // Builds its own Link from the device's link instead of holding oAD.oLink directly.
            m_oLink = new Link(oAD.oLink);
            m_oIMeasureSignal = oAD.oIMS;
            // Only THYRO_AX_L1 is master. Every other device type built through this class is not.
            m_bIsMaster = oAD.oDeviceType == DeviceType.THYRO_AX_L1;

            // Each setpoint channel has three entries that share the same address keys. They
            // differ only in the range value written to the first key: 0 for 5 V, 1 for 10 V, 2
            // for 20 mA. Each entry also has its own final key.
            m_listSignalSP.Add(new SignalSP(IO_Signal.SETPOINT_1_5V, true, 5, "0_0_81_0_0", 0, "0_0_81_0_1", 0, "0_0_81_0_2", 32768, "0_0_81_0_4", "0_0_81_0_5"));
            m_listSignalSP.Add(new SignalSP(IO_Signal.SETPOINT_1_10V, true, 10, "0_0_81_0_0", 1, "0_0_81_0_1", 0, "0_0_81_0_2", 32768, "0_0_81_0_4", "0_0_81_0_6"));
            m_listSignalSP.Add(new SignalSP(IO_Signal.SETPOINT_1_20mA, true, 20, "0_0_81_0_0", 2, "0_0_81_0_1", 0, "0_0_81_0_2", 32768, "0_0_81_0_4", "0_0_81_0_7"));

            m_listSignalSP.Add(new SignalSP(IO_Signal.SETPOINT_2_5V, true, 5, "0_0_81_1_0", 0, "0_0_81_1_1", 0, "0_0_81_1_2", 32768, "0_0_81_1_4", "0_0_81_1_5"));
            m_listSignalSP.Add(new SignalSP(IO_Signal.SETPOINT_2_10V, true, 10, "0_0_81_1_0", 1, "0_0_81_1_1", 0, "0_0_81_1_2", 32768, "0_0_81_1_4", "0_0_81_1_6"));
            m_listSignalSP.Add(new SignalSP(IO_Signal.SETPOINT_2_20mA, true, 20, "0_0_81_1_0", 2, "0_0_81_1_1", 0, "0_0_81_1_2", 32768, "0_0_81_1_4", "0_0_81_1_7"));


            // The two entries per analog output share every key except the last two. They differ
            // only in the range value (1 for 10 V, 2 for 20 mA) and in the unit limit.
            m_listSignalAO.Add(new SignalAO(IO_Signal.ANALOG_OUTPUT_1_10V, true, 10, "0_0_92_0_0", 1, "0_0_92_0_1", 1, "0_0_92_0_2", 0, "0_0_92_0_3", 4, "0_0_92_0_4", 0, "0_0_92_0_5", 0f, "0_0_92_0_6", 100, "0_0_82_1_0", "0_0_92_0_9", "0_0_92_0_8"));
            m_listSignalAO.Add(new SignalAO(IO_Signal.ANALOG_OUTPUT_1_20mA, true, 20, "0_0_92_0_0", 2, "0_0_92_0_1", 1, "0_0_92_0_2", 0, "0_0_92_0_3", 4, "0_0_92_0_4", 0, "0_0_92_0_5", 0f, "0_0_92_0_6", 100, "0_0_82_1_0", "0_0_92_0_11", "0_0_92_0_10"));

            m_listSignalAO.Add(new SignalAO(IO_Signal.ANALOG_OUTPUT_2_10V, true, 10, "0_0_92_1_0", 1, "0_0_92_1_1", 1, "0_0_92_1_2", 0, "0_0_92_1_3", 4, "0_0_92_1_4", 0, "0_0_92_1_5", 0, "0_0_92_1_6", 100, "0_0_82_1_0", "0_0_92_1_9", "0_0_92_1_8"));
            m_listSignalAO.Add(new SignalAO(IO_Signal.ANALOG_OUTPUT_2_20mA, true, 20, "0_0_92_1_0", 2, "0_0_92_1_1", 1, "0_0_92_1_2", 0, "0_0_92_1_3", 4, "0_0_92_1_4", 0, "0_0_92_1_5", 0, "0_0_92_1_6", 100, "0_0_82_1_0", "0_0_92_1_11", "0_0_92_1_10"));

            m_listSignalAO.Add(new SignalAO(IO_Signal.ANALOG_OUTPUT_3_10V, true, 10, "0_0_92_2_0", 1, "0_0_92_2_1", 1, "0_0_92_2_2", 0, "0_0_92_2_3", 4, "0_0_92_2_4", 0, "0_0_92_2_5", 0, "0_0_92_2_6", 100, "0_0_82_1_0", "0_0_92_2_9", "0_0_92_2_8"));
            m_listSignalAO.Add(new SignalAO(IO_Signal.ANALOG_OUTPUT_3_20mA, true, 20, "0_0_92_2_0", 2, "0_0_92_2_1", 1, "0_0_92_2_2", 0, "0_0_92_2_3", 4, "0_0_92_2_4", 0, "0_0_92_2_5", 0, "0_0_92_2_6", 100, "0_0_82_1_0", "0_0_92_2_11", "0_0_92_2_10"));

            // This device type has a single temperature signal.
            m_listSignalTemp.Add(new SignalTemp(IO_Signal.Temperature_1, true, "0_0_130_0_6", "0_0_132_0_52"));

            m_listSignalUI.Add(new SignalUI(IO_Signal.Current_L1_R1, false, "0_0_132_0_1", 0, "0_0_1_0_10", 2, 0, "0_0_130_0_1", "0_0_132_0_6", "0_0_132_0_5", "0_0_132_0_7", "0_0_132_0_8"));  // Current
            m_listSignalUI.Add(new SignalUI(IO_Signal.Current_L1_R2, false, "0_0_132_0_1", 1, "0_0_1_0_10", 2, 0, "0_0_130_0_1", "0_0_132_0_10", "0_0_132_0_9", "0_0_132_0_11", "0_0_132_0_12"));  // Current
            m_listSignalUI.Add(new SignalUI(IO_Signal.Current_L1_R3, false, "0_0_132_0_1", 2, "0_0_1_0_10", 2, 0, "0_0_130_0_1", "0_0_132_0_14", "0_0_132_0_13", "0_0_132_0_15", "0_0_132_0_16"));  // Current
            m_listSignalUI.Add(new SignalUI(IO_Signal.Current_L1_R4, false, "0_0_132_0_1", 3, "0_0_1_0_10", 2, 0, "0_0_130_0_1", "0_0_132_0_18", "0_0_132_0_17", "0_0_132_0_19", "0_0_132_0_20"));  // Current
            // Rx reuses index 0 of R1 but passes 2 as the extra argument, where R1 to R4 pass 0.
            // Its keys are the 24 to 27 block.
            m_listSignalUI.Add(new SignalUI(IO_Signal.Current_L1_Rx, false, "0_0_132_0_1", 0, "0_0_1_0_10", 2, 2, "0_0_130_0_1", "0_0_132_0_25", "0_0_132_0_24", "0_0_132_0_26", "0_0_132_0_27"));  // Current

            m_listSignalUI.Add(new SignalUI(IO_Signal.Voltage_L1_R1, false, "0_0_132_0_0", 0, "0_0_1_0_10", 1, 0, "0_0_130_0_0", "0_0_132_0_31", "0_0_132_0_30", "0_0_132_0_32", "0_0_132_0_33"));  // Voltage
            m_listSignalUI.Add(new SignalUI(IO_Signal.Voltage_L1_R2, false, "0_0_132_0_0", 1, "0_0_1_0_10", 1, 0, "0_0_130_0_0", "0_0_132_0_35", "0_0_132_0_34", "0_0_132_0_36", "0_0_132_0_37"));  // Voltage
            m_listSignalUI.Add(new SignalUI(IO_Signal.Voltage_L1_R3, false, "0_0_132_0_0", 2, "0_0_1_0_10", 1, 0, "0_0_130_0_0", "0_0_132_0_39", "0_0_132_0_38", "0_0_132_0_40", "0_0_132_0_41"));  // Voltage
            m_listSignalUI.Add(new SignalUI(IO_Signal.Voltage_L1_R4, false, "0_0_132_0_0", 3, "0_0_1_0_10", 1, 0, "0_0_130_0_0", "0_0_132_0_43", "0_0_132_0_42", "0_0_132_0_44", "0_0_132_0_45"));  // Voltage
            // Voltage Rx passes 1 in that position, where current Rx passes 2. The two are not
            // interchangeable.
            m_listSignalUI.Add(new SignalUI(IO_Signal.Voltage_L1_Rx, false, "0_0_132_0_0", 0, "0_0_1_0_10", 1, 1, "0_0_130_0_0", "0_0_132_0_49", "0_0_132_0_48", "0_0_132_0_50", "0_0_132_0_51"));  // Voltage

        }
    }
}
