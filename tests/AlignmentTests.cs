/*
 * Calibrates the device that the shared ServerFixture starts at AX, with Rig acting as the
 * measuring instrument that Alignment calls. Rig turns each IO_Signal into a reading, and partly
 * computes it from params it reads back through ModelAccess. The test first waits until both the
 * server and the client model know the device, then resets the calibration to defaults. It then
 * runs each calibration step, checking the code for a tolerance that is too small and the value
 * stored afterwards. It ends by showing which params RestoreParam writes back and that ClearParam
 * stops it.
 */
using System;
using ThyroWCFLibrary.Alignment;
using ThyroWCFLibrary.ExternalController;
using ThyroWCFLibrary.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ThyroTests
{
    /// <summary>The alignment has its own host and stand-ins (see README, Mono): the collections run one after the other.</summary>
    [CollectionDefinition("Alignment")]
    public class AlignmentCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// Joining the Alignment collection gives this class the one ServerFixture that xunit creates
    /// for that collection and passes to the constructor.
    /// </summary>
    [Collection("Alignment")]
    public class AlignmentTests
    {
        private const string AX = "127.0.0.2"; // the stand-in as Thyro-AX power unit (group 0)
        private readonly ServerFixture m_oFixture;

        public AlignmentTests(ServerFixture oFixture)
        {
            m_oFixture = oFixture;
        }

        /// <summary>The alignment rig of the test: what it applies to the inputs of the stand-in at AX and what its outputs make it measure.</summary>
        private class Rig : IMeasureSignal
        {
            private readonly ModelAccess m_oModelAccess;
            public Rig(ModelAccess oModelAccess) { m_oModelAccess = oModelAccess; }

            /// <summary>
            /// Splits the IO_Signal value into parts: bits 16 and up choose the kind of signal, the
            /// low four bits index the range, and for analog outputs bits 4 to 7 give the output
            /// number. Only the analog case reads calibration params, so a newly written gain or
            /// offset changes what the next measurement returns.
            /// </summary>
            public float MeasureSignal(AlignmentDevice oAD, IO_Signal oIOS)
            {
                int nRange = (int)oIOS & 0xF;
                switch ((int)oIOS >> 16)
                {
                    case 0: return 25f;                                         // temperature
                    // nRange indexes a three-element array, so a setpoint signal whose low nibble
                    // is above 2 throws IndexOutOfRangeException; range 1 gives 0.8 * 10 = 8.
                    case 1: return 0.8f * new float[] { 5, 10, 20 }[nRange];    // setpoint inputs at 80 % of 5 V, 10 V, 20 mA
                    case 2:                                                     // analog output: value * AO_Cal + 8 * AO_Offset, 3 % low, 0.1 V (mA) high
                        // The output number minus one is the param assembly instance, so output 1
                        // uses the prefix 0_0_92_0_.
                        string strOutput = "0_0_92_" + (((int)oIOS >> 4 & 0xF) - 1) + "_";
                        float fMax = nRange == 1 ? 10 : 20;
                        ulong ulRaw = m_oModelAccess.ReadParam(oAD.strLocation, new Link("0_0_82_1_0")).m_ulValue;
                        float fCal = F(m_oModelAccess.ReadParam(oAD.strLocation, new Link(strOutput + (nRange == 1 ? 8 : 10))).m_ulValue);
                        // Casting through uint keeps the low 32 bits and reads them as signed, so
                        // a stored offset of -42 counts as -42 and not as a huge positive value.
                        int nOffset = (int)(uint)m_oModelAccess.ReadParam(oAD.strLocation, new Link(strOutput + (nRange == 1 ? 9 : 11))).m_ulValue;
                        // With raw 0x4000, gain 1 and offset 0 in the 10 V range: 10 * 0.97 * 0.5
                        // + 0.1 = 4.95. A quarter scale gives 2.525 and three quarters gives
                        // 7.375. Their difference of 4.85 over half the range, where 5 would be
                        // ideal, is the 5/4.85 gain the test expects.
                        return fMax * 0.97f * (ulRaw * fCal + nOffset * 8) / 0x8000 + 0.1f;
                    // Reads the float through F, so writing 0f or 50f to 0_0_1_0_0 sets what the
                    // rig reports for voltage and current.
                    default: return F(m_oModelAccess.ReadParam(oAD.strLocation, new Link("0_0_1_0_0")).m_ulValue); // voltage and current at SETPOINT %
                }
            }
        }

        private static float F(ulong ulValue)
        {
            // Reinterprets the low 32 bits of a raw param value as an IEEE single, the form in
            // which float params sit in m_ulValue; 0x3F800000 becomes 1f. Both BitConverter calls
            // use the machine's byte order, so the round trip holds on either endianness.
            return BitConverter.ToSingle(BitConverter.GetBytes((uint)ulValue), 0);
        }

        [Fact]
        public void Alignment_CalibratesTheStandIn_RestoresAndForgetsHardwareParams()
        {
            m_oFixture.StartDevice("--group 0 " + AX);
            using (ServiceClient oClient = new ServiceClient())
            {
                oClient.ConnectDevice(AX);
                // Waits for the server to report AddParam on AX for link bytes 132 and 52, that is
                // 0_0_132_0_52, the param CalTemperature writes later. The using block disposes
                // the client once the wait ends.
                oClient.WaitFor(e => e.m_strPortName == AX && e.m_unInfoTyp == (uint)ThyroServiceLibrary.Data.InformationTyp.AddParam && e.m_aucLink[2] == 132 && e.m_aucLink[4] == 52, 60);
            }
            ModelAccess oModelAccess = new ModelAccess();
            ClientServerTests.Ok(ClientServerTests.Connect(oModelAccess));
            // Polls until the same param appears in the client-side model, so the alignment below
            // only starts on a populated model.
            ClientServerTests.WaitUntil(() => oModelAccess.GetParam(AX, new Link("0_0_132_0_52")) != null);
            // Returns the raw m_ulValue; float params are compared through F.
            Func<string, ulong> Read = str => oModelAccess.ReadParam(AX, new Link(str)).m_ulValue;

            Alignment oAlignment = new Alignment(oModelAccess);
            // Without a measuring interface GetSubDevices returns IOSignalNoMeasureInterface; with
            // Rig it finds exactly one device, located at AX.
            Assert.Equal(ReturnCode.IOSignalNoMeasureInterface, oAlignment.GetSubDevices(null));
            ClientServerTests.Ok(oAlignment.GetSubDevices(new Rig(oModelAccess)));
            AlignmentDevice oAD = Assert.Single(oAlignment.listAD);
            Assert.Equal(AX, oAD.strLocation);
            Assert.Equal(DeviceType.THYRO_AX_L1, oAD.oDeviceType);

            // Writes non-default values first so SetDefaultAll has something to reset: 9 goes back
            // to 0 and the gain 2f goes back to 1f.
            ClientServerTests.Ok(oModelAccess.WriteParam(AX, new Link("0_0_132_0_6"), (byte)9));
            ClientServerTests.Ok(oModelAccess.WriteParam(AX, new Link("0_0_92_0_8"), 2f));
            Assert.Equal(ReturnCode.OK, Assert.Single(oAlignment.SetDefaultAll()));
            Assert.Equal(0ul, Read("0_0_132_0_6"));
            Assert.Equal(1f, F(Read("0_0_92_0_8")));

            // no current: the input reads 0.32 %, 0.1 % less per offset step; 3 is the first step at or below 0.05 %, the procedure keeps one less
            ClientServerTests.Ok(oModelAccess.WriteParam(AX, new Link("0_0_1_0_0"), 0f));
            // Only the first argument differs between the two calls: 0.1 fails with
            // IOSignalToHiAbsStart and 1 succeeds.
            Assert.Equal(ReturnCode.IOSignalToHiAbsStart, Assert.Single(oAlignment.CalUIOffset(IO_Signal.Current_L1_R1, 0.1, 0.2)));
            Assert.Equal(ReturnCode.OK, Assert.Single(oAlignment.CalUIOffset(IO_Signal.Current_L1_R1, 1, 0.2)));
            Assert.Equal(2ul, Read("0_0_132_0_6"));
            Assert.Equal(ReturnCode.OK, Assert.Single(oAlignment.CalUIOffsetEff(IO_Signal.Current_L1_R1, 1, 0.01)));
            // The stored offset is 0.12, compared to 4 decimal places.
            Assert.Equal(0.12f, F(Read("0_0_132_0_8")), 4);

            // current and voltage at 50 %: the input reads 50 * 1.02 + 0.12 - 0.12, the voltage in range Rx 50 * 0.98 + 0.3
            ClientServerTests.Ok(oModelAccess.WriteParam(AX, new Link("0_0_1_0_0"), 50f));
            Assert.Equal(ReturnCode.OK, Assert.Single(oAlignment.CalUIScaleInside(IO_Signal.Current_L1_R1, 5, 0.5)));
            // Each scale is the measured value over the read value: 50 / (50 * 1.02) = 50/51 for
            // current and 50 / 49.3 for voltage.
            Assert.Equal(50f / 51f, F(Read("0_0_132_0_5")), 4);
            Assert.Equal(ReturnCode.OK, Assert.Single(oAlignment.CalUIScaleTransformer(IO_Signal.Voltage_L1_Rx, 5, 0.5)));
            Assert.Equal(50f / 49.3f, F(Read("0_0_132_0_50")), 4);

            // analog output 1 (10 V): 2.525 V and 7.375 V at a quarter and three quarters
            Assert.Equal(ReturnCode.IOSignalToHiRelStart, Assert.Single(oAlignment.CalAnalogOutput(IO_Signal.ANALOG_OUTPUT_1_10V, 0.5, 0.5)));
            Assert.Equal(ReturnCode.OK, Assert.Single(oAlignment.CalAnalogOutput(IO_Signal.ANALOG_OUTPUT_1_10V, 5, 0.5)));
            Assert.Equal(5f / 4.85f, F(Read("0_0_92_0_8")), 4);
            Assert.Equal(-42, (int)(uint)Read("0_0_92_0_9"));

            // setpoint input 1 (10 V) reads 27000 of 32768 for 8 V; the temperature 26.5 °C for 25 °C
            Assert.Equal(ReturnCode.OK, Assert.Single(oAlignment.CalSetpoint(IO_Signal.SETPOINT_1_10V, 5, 0.5)));
            // An ideal 8 V would read 0.8 * 32768 = 26214.4, so the stored factor is 26214.4 /
            // 27000, about 0.971.
            Assert.Equal(0.8f * 32768 / 27000, F(Read("0_0_81_0_6")), 4);
            // The 1.5 degree error exceeds a first argument of 1 and fails, but passes with 3; the
            // stored correction is 25 - 26.5 = -1.5.
            Assert.Equal(ReturnCode.IOSignalToHiAbsStart, Assert.Single(oAlignment.CalTemperature(IO_Signal.Temperature_1, 1, 0.1)));
            Assert.Equal(ReturnCode.OK, Assert.Single(oAlignment.CalTemperature(IO_Signal.Temperature_1, 3, 0.1)));
            Assert.Equal(-1.5f, F(Read("0_0_132_0_52")), 4);
            // CalSetpoint refuses a current signal with IOSignalNotExist.
            Assert.Equal(ReturnCode.IOSignalNotExist, Assert.Single(oAlignment.CalSetpoint(IO_Signal.Current_L1_R1, 5, 0.5)));

            // the signals' hardware params go back, the calibration values stay
            Assert.Equal(new ulong[] { 1, 1, 1 }, new[] { Read("0_0_1_0_10"), Read("0_0_92_0_0"), Read("0_0_81_0_0") });
            Assert.Equal(ReturnCode.OK, Assert.Single(oAlignment.RestoreParam()));
            Assert.Equal(new ulong[] { 0, 0, 0 }, new[] { Read("0_0_1_0_10"), Read("0_0_92_0_0"), Read("0_0_81_0_0") });
            Assert.Equal(50f / 51f, F(Read("0_0_132_0_5")), 4);
            // Running a calibration again sets 0_0_1_0_10 back to 1. After ClearParam,
            // RestoreParam still returns OK but leaves it at 1, which shows that ClearParam drops
            // the values RestoreParam would write back.
            Assert.Equal(ReturnCode.OK, Assert.Single(oAlignment.CalUIScaleTransformer(IO_Signal.Voltage_L1_Rx, 5, 0.5)));
            oAlignment.ClearParam();
            Assert.Equal(ReturnCode.OK, Assert.Single(oAlignment.RestoreParam()));
            Assert.Equal(1ul, Read("0_0_1_0_10"));
            oModelAccess.DisconnectServer();
        }
    }
}
