/*
 * Stand-in for BenQ's DDC/CI library BenQVCPDLL, which no package registry serves: a plain simulated
 * monitor with only the members that benqCMD and BENQMonitor call. This file holds the monitor and
 * the members that both call alike. Their getters differ, out in benqCMD's version of the library
 * and ref in BENQMonitor's, so out/ and ref/ each add their own form and build a BenQVCPDLL.dll of
 * their own. What a caller sets is kept in BenQVCPDLL.state in the working directory, read when the
 * manager is created and written after each change, since a monitor keeps its settings between the
 * processes that talk to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BenQVCPDLL
{
    public partial class BenQDDCCIMANAGER
    {
        private const string StateFile = "BenQVCPDLL.state";
        private const string DisplayName = "SIM-2700 Simulated Monitor";
        private const string DisplaySN = "SIM00000042";
        private static readonly byte[] DNAVersion = { 1, 4 };
        private static readonly int[] NativeResolution = { 2560, 1440 };
        // The last four preset modes are the calibration modes.
        private static readonly string[] PresetModes = { "Standard", "sRGB", "Rec709", "DICOM", "User", "Calibration1", "Calibration2", "Calibration3", "Calibration4" };
        private const int CalibrationModes = 4;
        // For pre-gamma, post-gamma and 3D LUT: count, depth, entries (two bytes), page size, type.
        private static readonly byte[] LutInfo = { 3, 10, 0x08, 0x04, 128, 2, 3, 10, 0x08, 0x04, 128, 2, 1, 12, 0x13, 0x31, 128, 3 };
        private const int PreGammaLut = 0;
        private const int PostGammaLut = 6;

        private readonly Dictionary<string, byte[]> state = new Dictionary<string, byte[]>();

        public BenQDDCCIMANAGER()
        {
            if (!File.Exists(StateFile))
                return;
            foreach (string line in File.ReadAllLines(StateFile))
            {
                string[] fields = line.Split(' ');
                state[fields[0]] = fields.Skip(1).Select(byte.Parse).ToArray();
            }
        }

        public bool Set_PresetMode(int mode)
        {
            return mode >= 0 && mode < PresetModes.Length && Keep("preset", new byte[] { (byte)mode });
        }

        public bool Set_Brightness(int brightness)
        {
            return Keep("brightness", BitConverter.GetBytes(brightness));
        }

        public bool Set_CalModeGamutMatrix(byte[] matrix)
        {
            return Keep("matrix", matrix);
        }

        // Each change is kept at once, so storing the matrix has nothing left to do.
        public bool Set_CalModeGamutMatrixToEEPROM()
        {
            return true;
        }

        public bool Set_CalModeRGBGain(byte[] gains)
        {
            return Keep("gains", gains);
        }

        public bool Set_CalModePostGammaLut(int pageIndex, int channel, byte[] lut)
        {
            return WritePage(PostGammaLut, pageIndex, channel, lut);
        }

        public bool Get_LutInfo(out byte[] lutInfo)
        {
            lutInfo = (byte[])LutInfo.Clone();
            return true;
        }

        private int Brightness
        {
            get { return BitConverter.ToInt32(Kept("brightness", BitConverter.GetBytes(50)), 0); }
        }

        private byte[] GamutMatrix
        {
            get { return Kept("matrix", new byte[18]); }
        }

        private byte[] RGBGain
        {
            get { return Kept("gains", new byte[] { 100, 100, 100 }); }
        }

        // A page reads back as last written, or as a page of zeros; null where the LUT has no such channel or page.
        private byte[] ReadPage(int lut, int pageIndex, int channel)
        {
            string key = PageKey(lut, pageIndex, channel);
            return key == null ? null : Kept(key, new byte[LutInfo[lut + 4]]);
        }

        private bool WritePage(int lut, int pageIndex, int channel, byte[] page)
        {
            string key = PageKey(lut, pageIndex, channel);
            return key != null && Keep(key, page);
        }

        private static string PageKey(int lut, int pageIndex, int channel)
        {
            int pageSize = LutInfo[lut + 4];
            int pages = ((LutInfo[lut + 2] << 8 | LutInfo[lut + 3]) + pageSize - 1) / pageSize;
            if (channel < 0 || channel >= LutInfo[lut] || pageIndex < 0 || pageIndex >= pages)
                return null;
            return (lut == PreGammaLut ? "pre." : "post.") + channel + "." + pageIndex;
        }

        private byte[] Kept(string key, byte[] initial)
        {
            byte[] value;
            return state.TryGetValue(key, out value) ? (byte[])value.Clone() : initial;
        }

        private bool Keep(string key, byte[] value)
        {
            state[key] = (byte[])value.Clone();
            File.WriteAllLines(StateFile, state.Select(s => s.Key + string.Concat(s.Value.Select(b => " " + b))));
            return true;
        }
    }
}
