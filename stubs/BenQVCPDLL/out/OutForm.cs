/*
 * Part of the BenQVCPDLL stand-in (see ../BenQDDCCIMANAGER.cs): the form that benqCMD calls, whose
 * getters hand their results back through out parameters.
 */
namespace BenQVCPDLL
{
    public partial class BenQDDCCIMANAGER
    {
        public bool Get_DNAVersion(out string version)
        {
            version = string.Join(".", DNAVersion);
            return true;
        }

        public bool Get_DisplayName(out string name)
        {
            name = DisplayName;
            return true;
        }

        public bool Get_DisplaySN(out string serialNumber)
        {
            serialNumber = DisplaySN;
            return true;
        }

        public bool Get_Brightness(out int brightness)
        {
            brightness = Brightness;
            return true;
        }

        public bool Get_CalModeGamutMatrix(out byte[] matrix)
        {
            matrix = GamutMatrix;
            return true;
        }

        public bool Get_CalModeRGBGain(out byte[] gains)
        {
            gains = RGBGain;
            return true;
        }

        public bool Get_PresetModeQty(out int count)
        {
            count = PresetModes.Length;
            return true;
        }

        public bool Get_PresetModeName(int mode, out string name)
        {
            name = (mode >= 0 && mode < PresetModes.Length) ? PresetModes[mode] : null;
            return name != null;
        }

        public bool Set_CalModeIdx(int index)
        {
            return index >= 0 && index < CalibrationModes && Set_PresetMode(PresetModes.Length - CalibrationModes + index);
        }

        public bool Get_CalModePreGammaLut(int pageIndex, int channel, out byte[] lut)
        {
            lut = ReadPage(PreGammaLut, pageIndex, channel);
            return lut != null;
        }

        public bool Set_CalModePreGammaLut(int pageIndex, int channel, byte[] lut)
        {
            return WritePage(PreGammaLut, pageIndex, channel, lut);
        }

        public bool Get_CalModePostGammaLut(int pageIndex, int channel, out byte[] lut)
        {
            lut = ReadPage(PostGammaLut, pageIndex, channel);
            return lut != null;
        }
    }
}
