/*
 * Declares a one-method contract that returns a float reading of an IO_Signal from an
 * AlignmentDevice, and the IO_Signal codes that name the measurable signals.
 */
using ThyroWCFLibrary.Alignment;

namespace ThyroWCFLibrary.Alignment
{
    public interface IMeasureSignal
    {
        float MeasureSignal(AlignmentDevice oAD, IO_Signal oIOS);
    }

    /// <summary>
    /// Each family has its own bit in the upper half-word: 0x0001 for setpoints, 0x0002 for analog
    /// outputs, 0x0004 for current and 0x0008 for voltage. In the low byte, the upper nibble
    /// follows the first number in the name, e.g. SETPOINT_2_10V = 0x00010021.
    /// </summary>
    public enum IO_Signal : int
    {
        // Messgrößen am Regler
        Temperature_1 = 1,
        SETPOINT_1_5V  = 0x00010010,
        SETPOINT_1_10V = 0x00010011,
        SETPOINT_1_20mA= 0x00010012,
        SETPOINT_2_5V  = 0x00010020,
        SETPOINT_2_10V = 0x00010021,
        SETPOINT_2_20mA= 0x00010022,

        ANALOG_OUTPUT_1_10V = 0x00020011,
        ANALOG_OUTPUT_1_20mA= 0x00020012,
        ANALOG_OUTPUT_2_10V = 0x00020021,
        ANALOG_OUTPUT_2_20mA= 0x00020022,
        ANALOG_OUTPUT_3_10V = 0x00020031,
        ANALOG_OUTPUT_3_20mA= 0x00020032,

        Current_L1_R1 = 0x00040011,
        Current_L1_R2 = 0x00040012,
        Current_L1_R3 = 0x00040013,
        Current_L1_R4 = 0x00040014,
        Current_L1_Rx = 0x0004001f,

        Voltage_L1_R1 = 0x00080011,
        Voltage_L1_R2 = 0x00080012,
        Voltage_L1_R3 = 0x00080013,
        Voltage_L1_R4 = 0x00080014,
        Voltage_L1_Rx = 0x0008001f,
    }
}
