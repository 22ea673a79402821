using System.IO;
using System.Linq;
using Xunit;
using Monitor = BENQMonitor.BENQMonitor;

// The library keeps its cache file in a static field, so these run one at a time, as a host calls them.
public class BenqMonitorTests
{
    private readonly string cacheFile = Path.GetTempFileName();

    private string Call(string command, string value)
    {
        Monitor.setCacheFilePath(cacheFile);
        typeof(Monitor).GetMethod(command).Invoke(null, new object[] { value });
        return File.ReadAllText(cacheFile).TrimEnd();
    }

    [Theory]
    [InlineData("connect", "1")]
    [InlineData("getDisplayName", "SIM-2700 Simulated Monitor")]
    [InlineData("geSerialNumber", "SIM00000042")]
    [InlineData("getLUTInfo", "2052 1023 128")]
    [InlineData("setCalibrationMode", "1", "3")]
    [InlineData("setCalibrationMode", "0", "4")]   // mode 5 + 4 is past the monitor's nine
    public void CommandAnswersInTheCacheFile(string command, string expected, string value = "")
    {
        Assert.Equal(expected, Call(command, value));
    }

    [Theory]
    [InlineData("setBrightness", "getBrightness", "37", "37")]
    [InlineData("setGains", "getGains", "90 95 99", "90 95 99")]
    [InlineData("setMatrix", "getMatrix", "1.5\n0.25\n-0.125\n0\n1\n0\n0\n0\n0.5", "1.5 0.25 -0.125 0 1 0 0 0 0.5")]
    // a magnitude of one after the diagonal's offset keeps its sign
    [InlineData("setMatrix", "getMatrix", "0\n-1\n0\n0\n1\n0\n0\n0\n1", "0 -1 0 0 1 0 0 0 1")]
    public void SetValueIsReadBack(string set, string get, string value, string expected)
    {
        Assert.Equal("1", Call(set, value));
        Assert.Equal(expected, Call(get, ""));
    }

    [Fact]
    public void ClearGamutMatrixResetsItToIdentity()
    {
        Call("setMatrix", "0.5\n0.25\n0\n0\n1\n0\n0\n0\n1");
        Call("clearGamutMatrix", "");
        Assert.Equal("1 0 0 0 1 0 0 0 1", Call("getMatrix", ""));
    }

    [Fact]
    public void LutPagesSetAreWrittenOutByGetLUT()
    {
        Assert.Equal("1", Call("setLUTPage", "2052\n128\n1\n16\n0A0B\n0C0D"));
        Call("setLUTPages", "2052\n128\n0\n0\n1111\n2222_2052\n128\n2\n1\n3333");
        string lutFile = cacheFile + ".lut";

        Assert.Equal(0, Monitor.getLUT(lutFile));

        string[] lines = File.ReadAllLines(lutFile);
        Assert.Equal(3 * 1026, lines.Length);
        Assert.Equal(new[] { "1111", "2222", "0000" }, lines.Take(3));
        Assert.Equal(new[] { "0A0B", "0C0D" }, lines.Skip(1026 + 1024).Take(2));
        Assert.Equal("3333", lines[2 * 1026 + 64]);
    }

    [Theory]
    [InlineData("setLUTPages", "")]
    [InlineData("setLUTPage", "2052\n128\n1\n17\n0A0B")]   // 2052 entries of 128 fill pages 0 to 16
    [InlineData("setLUTPage", "2052\n128\n3\n0\n0A0B")]
    [InlineData("setLUTPage", "4096\n128\n1\n20\n0A0B")]   // in range for 4096 entries, refused by the monitor
    [InlineData("setLUTPages", "2052\n128\n3\n0\n0A0B_2052\n128\n1\n0\n0A0B")]   // a bad page before a good one
    public void SetLUTRefusesABadList(string command, string value)
    {
        Assert.Equal("0", Call(command, value));
    }
}
