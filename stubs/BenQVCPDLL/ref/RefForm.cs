/*
 * Part of the BenQVCPDLL stand-in (see ../BenQDDCCIMANAGER.cs): the form that BENQMonitor calls,
 * whose getters hand their results back through ref parameters.
 */
using System;

namespace BenQVCPDLL
{
    public partial class BenQDDCCIMANAGER
    {
        public bool Get_DNAVersion(ref byte[] version)
        {
            version = (byte[])DNAVersion.Clone();
            return true;
        }

        public bool Get_DisplayName(ref string name)
        {
            name = DisplayName;
            return true;
        }

        public bool Get_DisplaySN(ref string serialNumber)
        {
            serialNumber = DisplaySN;
            return true;
        }

        public bool Get_Brightness(ref int brightness)
        {
            brightness = Brightness;
            return true;
        }

        public bool Get_CalModeGamutMatrix(ref byte[] matrix)
        {
            matrix = GamutMatrix;
            return true;
        }

        public bool Get_CalModeRGBGain(ref byte[] gains)
        {
            gains = RGBGain;
            return true;
        }

        public bool Get_NativeResolution(ref int[] resolution)
        {
            resolution = (int[])NativeResolution.Clone();
            return true;
        }

        // Fills the array that it is handed.
        public bool Get_CalModePostGammaLut(int pageIndex, int channel, ref byte[] lut)
        {
            byte[] page = ReadPage(PostGammaLut, pageIndex, channel);
            if (page == null)
                return false;
            Array.Copy(page, lut, Math.Min(page.Length, lut.Length));
            return true;
        }
    }
}
