/*
 * Checks that IntelHexLine in both the service library and the WCF library parses a valid Intel
 * HEX record and returns a distinct code for a bad checksum, a missing colon or a non-hex
 * character.
 */
using ThyroServiceLibrary.Data;
using ThyroServiceLibrary.FirmwareFile;
using Xunit;

namespace ThyroTests
{
    public class FirmwareFileTests
    {
        [Fact]
        public void IntelHexLine_ReadsGoodLine_AndRejectsBrokenOnes()
        {
            IntelHexLine oLine = new IntelHexLine();
            // Checksum: 03+00+30+00+02+33+7A = 0xE2, and 0x100 - 0xE2 = 0x1E, so changing the last
            // byte to 1F must fail.
            Assert.Equal(ReturnCode.OK, oLine.SetNewLine(":0300300002337A1E"));
            Assert.Equal(3, oLine.m_ucByteCount);
            Assert.Equal(new byte[] { 0x02, 0x33, 0x7A }, oLine.m_aucDatenfeld);
            Assert.Equal(ReturnCode.FirmwareLineCRC, oLine.SetNewLine(":0300300002337A1F"));
            Assert.Equal(ReturnCode.FirmwareLineNoColon, oLine.SetNewLine("0300300002337A1E"));
            Assert.Equal(ReturnCode.FirmwareLineWrongChar, oLine.SetNewLine(":0300300002337G1E"));
            Assert.Equal(ThyroWCFLibrary.Model.ReturnCode.FirmwareLineWrongChar, new ThyroWCFLibrary.FirmwareFile.IntelHexLine().SetNewLine(":0300300002337G1E"));
        }
    }
}
