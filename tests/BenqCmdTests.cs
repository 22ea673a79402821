/*
 * Runs the built benqCMD.exe under mono, one process per call, each test in its own temporary
 * working folder, so the simulated monitor's BenQVCPDLL.state starts absent and carries settings
 * only between runs within one test. Command passes ret.txt as the cache file and returns its
 * text; ErrorLog reads the log written beside it.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Starts the built benqCMD.exe under mono, as its users run it, each test in a fresh working folder.
public class BenqCmdTests
{
    /// <summary>
    /// Climbs from the test output folder into benqCMD's bin and picks the subfolder named like
    /// this base directory's parent.
    /// </summary>
    private static readonly string Exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
        "../../../../001_benqCMD/src/bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48/benqCMD.exe"));
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own GUID-named folder.
    /// </summary>
    private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "benqCMD-" + Guid.NewGuid())).FullName;

    private string Run(params string[] args)
    {
        // Each argument is quoted, so values with spaces or line breaks, such as "80 81 82", reach
        // benqCMD as one argument.
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Exe + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
        {
            WorkingDirectory = folder,
            UseShellExecute = false,
            RedirectStandardOutput = true,
        };
        using (Process process = Process.Start(start))
        {
            // Output is read to its end before waiting, so a full pipe cannot stall the child
            // while the test waits for it to exit.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }

    private string Command(string command, string value)
    {
        Run(command, value, "ret.txt");
        // TrimEnd drops the line ending, so answers compare as bare text.
        return File.ReadAllText(Path.Combine(folder, "ret.txt")).TrimEnd();
    }

    /// <summary>
    /// The log is named after the cache file plus .error.log; with no cache file argument the name
    /// is just .error.log.
    /// </summary>
    private string ErrorLog(string name = "ret.txt.error.log")
    {
        return File.ReadAllText(Path.Combine(folder, name));
    }

    /// <summary>
    /// Expected values follow the stub's tables: 9 preset modes minus 4 calibration modes gives
    /// start index 5, and the post-gamma entry 0x08 0x04 gives 2052 entries of depth 10, so 1023,
    /// in pages of 128.
    /// </summary>
    [Theory]
    [InlineData("connect", "1")]
    [InlineData("getCalibrationModeStartIndex", "5")]
    [InlineData("getDisplayName", "SIM-2700 Simulated Monitor")]
    [InlineData("getSerialNumber", "SIM00000042")]
    [InlineData("getFirmwareVersion", "V002_20160305")]
    [InlineData("getLUTInfo", "2052 1023 128")]
    [InlineData("setCalibrationMode", "1", "5")]
    [InlineData("setCalibrationModeIndex", "1", "3")]
    public void CommandAnswersInTheCacheFile(string command, string expected, string value = "x")
    {
        Assert.Equal(expected, Command(command, value));
    }

    [Fact]
    public void ModeTheMonitorRefusesIsReportedAndLogged()
    {
        // The stub takes calibration indexes 0 to 3 only, so 4 is refused.
        Assert.Equal("0", Command("setCalibrationModeIndex", "4"));
        Assert.Contains("***error: setCalibrationModeIndex failed", ErrorLog());
    }

    [Theory]
    [InlineData("setBrightness", "getBrightness", "33", "33")]
    [InlineData("setGains", "getGains", "80 81 82", "80 81 82")]
    [InlineData("setMatrix", "getMatrix", "1.5\n0.25\n-0.125\n0\n1\n0\n0\n0\n0.5", "1.5 0.25 -0.125 0 1 0 0 0 0.5")]
    // a magnitude of one after the diagonal's offset keeps its sign
    [InlineData("setMatrix", "getMatrix", "0\n-1\n0\n0\n1\n0\n0\n0\n1", "0 -1 0 0 1 0 0 0 1")]
    // getMatrix reads the bytes in setMatrix's layout: 64 goes out as 0x00 0x40, read as 0.5 (plus 1 on the diagonal)
    [InlineData("setMatrixRaw", "getMatrix", "64\n0\n0\n0\n0\n0\n0\n0\n0", "1.5 0 0 0 1 0 0 0 1")]
    [InlineData("setMatrixRaw1", "getMatrix", "0\n0.25\n0\n0\n0\n0\n0\n0\n0", "1 0.5 0 0 1 0 0 0 1")]
    public void SetValueIsReadBackByTheNextRun(string set, string get, string value, string expected)
    {
        // The getter runs in a new process, so it sees the value only through the state file.
        Assert.Equal("1", Command(set, value));
        Assert.Equal(expected, Command(get, "x"));
    }

    [Fact]
    public void ClearGamutMatrixResetsItToIdentity()
    {
        Command("setMatrix", "0.5\n0.25\n0\n0\n1\n0\n0\n0\n1");
        Command("clearGamutMatrix", "0");
        Assert.Equal("1 0 0 0 1 0 0 0 1", Command("getMatrix", "x"));
    }

    [Fact]
    public void LutPagesSetAreReadBack()
    {
        Assert.Equal("1", Command("setLUTPage", "0\n10\n2052\n128\n2\n3\n0102\n0304\nFF"));
        Assert.Equal("1", Command("setLUTPages", "1\n10\n2052\n128\n0\n0\n1111\n2222_1\n10\n2052\n128\n1\n16\nABCD"));

        // The pages come back in the order asked, each as the bytes last written to it: 01 02 03
        // 04 FF, then 11 11 22 22, then AB CD.
        Assert.Equal("1 2 3 4 255 17 17 34 34 171 205",
            Command("getLUTPages", "0\n10\n2052\n128\n2\n3_1\n10\n2052\n128\n0\n0_1\n10\n2052\n128\n1\n16"));
    }

    [Theory]
    [InlineData("setLUTPage", "1\n10\n2052\n128\n3\n0\nABCD", "setLUTPage error: idx out of range:3")]
    [InlineData("getLUTPages", "", "getLUTPages error: empty string")]
    // 2052 entries of 128 fill pages 0 to 16: the monitor refuses page 17, alone or before a good page
    [InlineData("setLUTPage", "1\n10\n2052\n128\n1\n17\nABCD", "post gamma failure...")]
    [InlineData("setLUTPages", "1\n10\n2052\n128\n1\n17\nABCD_1\n10\n2052\n128\n1\n16\nABCD", "post gamma failure...")]
    public void BadLutListIsRefused(string command, string value, string error)
    {
        Assert.Equal("0", Command(command, value));
        Assert.Contains(error, ErrorLog());
    }

    [Fact]
    public void WrongArgumentCountAndUnknownCommandAreLogged()
    {
        Assert.Equal("benqCMD error: invalid arguments\n", Run("connect", "x"));
        Assert.Contains("benqCMD error: invalid arguments:connect", ErrorLog(".error.log"));

        // An unknown command is logged under the cache file's name, yet the cache file itself is
        // never written.
        Run("bogus", "x", "ret.txt");
        Assert.Contains("***error: unknown command: bogus", ErrorLog());
        Assert.False(File.Exists(Path.Combine(folder, "ret.txt")));
    }
}
