using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FTDI_UTILITY;
using LogFile_utility;
using Xunit;

public class FtdiUtilityTests
{
    [Fact]
    public void OpenSetsTheHundredKilohertzSpeed()
    {
        CUSBI2C_FTDI_232H adapter = new CUSBI2C_FTDI_232H();
        Assert.True(adapter.OPEN_SUCCESS);
        Assert.Equal(299, adapter.GetI2CSpeed());
        Assert.Equal(1, adapter.SetI2CSpeed(CUSBI2C_FTDI_232H.FT_I2C_Speed.I2C_Speed_100KHz));
        adapter.Close();
    }

    [Theory]
    [InlineData(0x1F0)]    // crosses from page 0x100 into 0x200
    [InlineData(0x2FFF0)]  // address bits 16 and 17 ride in the device byte, of the read too
    public void EepromReadsBackWhatWasWrittenAcrossAPage(int address)
    {
        CUSBI2C_FTDI_232H adapter = new CUSBI2C_FTDI_232H();
        // 1000 bytes take some 90 ms to read at 100 kHz, longer than AfterWriteDelay
        byte[] data = Enumerable.Range(0, 1000).Select(i => (byte)(address + 7 * i)).ToArray();

        Assert.True(adapter.EEPROM_WriteEx(0xA0, address, ref data, data.Length));
        byte[] read;
        Assert.True(adapter.EEPROM_ReadEx(0xA0, address, data.Length, out read));
        adapter.Close();

        Assert.Equal(data, read);
        // The log is looked up under today's date in a Log folder beside the executable.
        string log = File.ReadAllText(Path.Combine(Application.StartupPath, "Log", "Log_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt"));
        // The write is expected to log the address 16 bytes past the start: 0x1F0 gives "0x200"
        // and 0x2FFF0 gives "0x30000".
        Assert.Contains("0x" + (address + 0x10).ToString("X2"), log);
        Assert.False(adapter.EEPROM_WriteEx(0xA0, address, ref data, data.Length));   // its chunks fail once closed
    }

    [Fact]
    public void DisplayAnswersAGetWithTheValueLastSet()
    {
        CUSBI2C_FTDI_232H adapter = new CUSBI2C_FTDI_232H();

        // In DDC/CI, 0x03 sets VCP code 0x10 to 0x012C, and 0x01 then asks for code 0x10.
        Assert.Equal(1, adapter.DDCCI_CMD(new byte[] { 0x03, 0x10, 0x01, 0x2C }));
        Assert.Equal(1, adapter.DDCCI_CMD(new byte[] { 0x01, 0x10 }));
        byte[] reply;
        Assert.Equal(1, adapter.DDCCI_Receive(out reply, 11));
        // The reply carries opcode 0x02, result 0x00, code 0x10, maximum 0xFFFF and current value
        // 0x012C; the eleventh byte read is not compared.
        Assert.Equal(new byte[] { 0x6E, 0x88, 0x02, 0x00, 0x10, 0x00, 0xFF, 0xFF, 0x01, 0x2C }, reply.Take(10));

        adapter.Close();
        Assert.Equal(0, adapter.DDCCI_CMD(new byte[] { 0x01, 0x10 }));
    }

    [Fact]
    public void LogFileAppendsLinesTextAndSixteenBytesALine()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "log.txt");   // in a folder not made yet
        LogFile log = new LogFile();

        // Text from WriteTextFile ends with a new line but text from WriteText does not. The 17
        // bytes therefore continue the "second " line, 16 to a line, with the 17th on the next
        // line.
        log.WriteTextFile(path, "first");
        log.WriteText(path, "second ");
        log.WriteTextFile(path, Enumerable.Range(0, 17).Select(i => (byte)i).ToArray());

        Assert.Equal("first" + Environment.NewLine + "second 00 01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F " + Environment.NewLine + "10 ",
            File.ReadAllText(path));
        Directory.Delete(Path.GetDirectoryName(path), true);
    }
}
