/*
 * Command-line bridge to a monitor's calibration controls. It takes exactly three arguments: a
 * command name, one value string and a cache file path. Main sends the value to one handler, which
 * talks to the monitor through the single shared DDCCI manager and writes its result as one line
 * into the cache file, replacing the file's earlier contents. Diagnostics go to two append-only
 * logs named after the cache path: a per-command log that is cleared at start-up, and a shared
 * error log with timestamps. Most handlers retry the monitor call up to five times with short
 * sleeps, and several pause after success so the monitor can settle. Multi-value inputs arrive as
 * newline-separated lines, and several LUT pages are joined with underscores.
 */
using System;
using System.IO;

namespace benqCMD
{
    class Program
    {
        /// <summary>
        /// The one manager instance used by every handler, so all monitor traffic in a run goes
        /// through this object.
        /// </summary>
        static BenQVCPDLL.BenQDDCCIMANAGER DDCCI = new BenQVCPDLL.BenQDDCCIMANAGER();
        /// <summary>
        /// Set from the third argument. It is the result file, and also the prefix for both log
        /// file names. It is still empty when the argument-count error is logged, so that entry
        /// goes to ".error.log" in the working directory.
        /// </summary>
        static String mCacheFilePath = "";
        /// <summary>
        /// Part of the per-command log file name, so each command keeps its own log that initLog
        /// clears.
        /// </summary>
        static String mCurrentCommand = "benqCmd";
        /// <summary>
        /// Milliseconds slept between most retries. The matrix writes multiply it by the attempt
        /// number, giving 30, 60, 90, 120 and 150 ms.
        /// </summary>
        const int DELAY_BETWEEN_TRIES = 30;
        /// <summary>
        /// Subtracted from the monitor's preset count to get the first calibration mode index; for
        /// example, 10 presets gives index 6.
        /// </summary>
        const int NUM_DISPLAYPORT_PRESETMODE = 4;
        static void Main(string[] args)
        {
            // Commands that ignore their value still need a placeholder second argument, because
            // anything other than three arguments stops here.
            if(args.Length!=3)
            {
                Console.Write("benqCMD error: invalid arguments\n");
                Elog("benqCMD error: invalid arguments:" + (args.Length > 0 ? args[0] : "") + "\n");
                return;
            }
            // Both fields must be set before initLog and log run, since the log paths are built
            // from them.
            mCurrentCommand = args[0];
            mCacheFilePath = args[2];
            initLog();

            log(args[0] + "-------->" + args[1] + "<---------\n");

            if (args[0] == "connect")
            {
                connect(args[1]);
            }
            else if (args[0] == "getCalibrationModeStartIndex")
            {
                getCalibrationModeStartIndex(args[1]);
            }
            else if (args[0] == "setCalibrationMode")
            {
                setCalibrationMode(args[1]);
            }
            else if (args[0] == "setCalibrationModeIndex")
            {
                setCalibrationModeIndex(args[1]);
            }
            else if (args[0] == "getDisplayName")
            {
                getDisplayName(args[1]);
            }
            else if (args[0] == "getSerialNumber")
            {
                getSerialNumber(args[1]);
            }
            else if (args[0] == "clearGamutMatrix")
            {
                clearGamutMatrix(args[1]);
            }
            else if (args[0] == "getBrightness")
            {
                getBrightness(args[1]);
            }
            else if (args[0] == "setBrightness")
            {
                setBrightness(args[1]);
            }
            else if (args[0] == "getGains")
            {
                getGains(args[1]);
            }
            else if (args[0] == "setGains")
            {
                setGains(args[1]);
            }
            else if (args[0] == "setLUTPage")
            {
                setLUTPage(args[1]);
            }
            else if (args[0] == "setLUTPages")
            {
                setLUTPages(args[1]);
            }
            else if (args[0] == "getLUTPages")
            {
                getLUTPages(args[1]);
            }
            else if (args[0] == "getLUTInfo")
            {
                getLUTInfo(args[1]);
            }
            else if (args[0] == "setMatrix")
            {
                setMatrix(args[1]);
            }
            else if (args[0] == "setMatrixRaw")
            {
                setMatrixRaw(args[1]);
            }
            else if (args[0] == "setMatrixRaw1")
            {
                setMatrixRaw1(args[1]);
            }
            else if (args[0] == "getMatrix")
            {
                getMatrix(args[1]);
            }
            else if (args[0] == "getFirmwareVersion")
            {
                getFirmwareVersion(args[1]);
            }
            else
            {
                // Nothing is written to the cache file for an unknown command, so the file keeps
                // whatever it held before.
                Elog("***error: unknown command: " + args[0] + "\n");
            }
        }
        /// <summary>
        /// Uses the display-name version query only as a probe and discards the string it returns.
        /// Writes 1 on the first success; writes 0 after five failed attempts, which take about 150
        /// ms of sleep in total.
        /// </summary>
        public static int connect(String dummy)
        {
            for (int tries = 0; tries < 5; ++tries)
            {
                String tempstr;
                if (DDCCI.Get_DNAVersion(out tempstr) == true)
                {
                    writeBool(true);
                    return 0;
                }
                System.Threading.Thread.Sleep(DELAY_BETWEEN_TRIES);
            }
            writeBool(false);
            Elog("***error: connect failed\n");
            return -1;
        }


        /// <summary>
        /// Reads the preset count, then each preset name, allowing up to three attempts per name.
        /// Returns false when the count query fails or the count is 0 or above 255. On a failed
        /// name the array is left partly filled.
        /// </summary>
        static bool GetPresetModeInfo(out String[] pCaptionAry)
        {
            int           NumMode = 0;
            int           i;
            int           j;
            const int     iTimes = 3;
            bool          IsPmSupported =  false;
            // The zero-length array makes sure the out parameter is assigned on the early-return
            // path.
            pCaptionAry = new String[NumMode];

            IsPmSupported = DDCCI.Get_PresetModeQty(out NumMode);
            if((NumMode == 0) || (NumMode > 255) || !IsPmSupported)
            {
                return false; 
            }
            pCaptionAry = new String[NumMode];

            for (i=0; i<NumMode; ++i)
            {
                for (j=0; j<iTimes; ++j)
                {
                    IsPmSupported = DDCCI.Get_PresetModeName(i, out pCaptionAry[i]);
                    if(IsPmSupported)
                        break;
                }
                if (!IsPmSupported)
                {
                    Elog("Error on getting gamma info\n");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Normally writes the preset count minus NUM_DISPLAYPORT_PRESETMODE, when the count query
        /// succeeds with a count from 1 to 254. Otherwise it scans preset names. The index of the
        /// first name starting with "CALIBRATION1" (case-insensitive) wins. A name starting with
        /// "CALIBRATION2" ends the scan with the index left at 0, and 0 is also written when
        /// neither name appears. For example, names ["Standard", "Calibration1 A"] give 1.
        /// </summary>
        public static int getCalibrationModeStartIndex(String v)
        {
            int NumMode = 0;
            bool IsPmSupported = false;
            IsPmSupported = DDCCI.Get_PresetModeQty(out NumMode);
            // A count of 255 fails this test but passes GetPresetModeInfo's limit, so in that case
            // the name scan runs over all 255 entries.
            if((NumMode != 0) && (NumMode<255))
            {
                if (IsPmSupported == true)   // Get Num of Preset modes succeeded
                {
                    writeInt(NumMode - NUM_DISPLAYPORT_PRESETMODE);
                    return 0;
                }
            }

            int idx = 0;
            String[] capAry;
            if (GetPresetModeInfo(out capAry))   // Get Preset Modes information
            {
                for (int i = 0; i < capAry.Length; ++i)
                {
                    Elog("mode " + i + "=" + capAry[i] + "\n");
                    // The length check keeps Substring(0, 12) from throwing on shorter names.
                    if (capAry[i].Length >= 12)
                    {
                        if (capAry[i].Substring(0, 12).ToUpper() == "CALIBRATION1")
                        {
                            idx = i;
                            break;
                        }
                        if( capAry[i].Substring(0, 12).ToUpper() == "CALIBRATION2")
                        {
                            break;
                        }
                    }
                }
            }
            writeInt(idx);
            return 0;
        }
        
        /// <summary>
        /// Only a FormatException from parsing is handled here; it writes 0 and returns -1. After a
        /// successful set, the 300 ms sleep delays process exit so that an immediately following
        /// command does not hit the monitor too soon.
        /// </summary>
        public static int setCalibrationModeIndex(String v)
        {
            int nTry;
            int idx = 0;
            try
            {
                idx = int.Parse(v);
            }
            catch(System.FormatException)
            {
                Elog("***error: parsing setCalibrationModeIndex failed\n");
                writeBool(false);
                return -1;
            }
            for (nTry = 0; nTry < 5; ++nTry)
            {
                if (DDCCI.Set_CalModeIdx(idx) == true)
                {
                    writeBool(true);
                    System.Threading.Thread.Sleep(300);
                    return 0;
                }
                System.Threading.Thread.Sleep(DELAY_BETWEEN_TRIES);
            }
            writeBool(false);
            Elog("***error: setCalibrationModeIndex failed\n");
            return -1;
        }

        /// <summary>
        /// Same retry pattern as setCalibrationModeIndex, but the value selects a preset mode, and
        /// the pause after success is a full second.
        /// </summary>
        public static int setCalibrationMode(String v)
        {
            int nTry;
            int calMode = 0;
            try
            {
                calMode = int.Parse(v);
            }
            catch (System.FormatException)
            {
                Elog("***error: parsing setCalibrationMode failed\n");
                writeBool(false);
                return -1;
            }
            for (nTry = 0; nTry < 5; ++nTry)
            {
                if(DDCCI.Set_PresetMode(calMode) == true)
                {
                    writeBool(true);

                    // BenQ freaks out when setting preset modes too fast!
                    System.Threading.Thread.Sleep(1000); // 1000ms

                    return 0;
                }
                System.Threading.Thread.Sleep(DELAY_BETWEEN_TRIES);
            }
            writeBool(false);
            Elog("***error: setCalibrationMode failed\n");
            return -1;
        }
        /// <summary>
        /// Any exception from the name query is swallowed and treated as a failed attempt. After
        /// five failures an empty line is written rather than 0.
        /// </summary>
        public static int getDisplayName(string dummy)
        {
            for (int tries = 0; tries < 5; ++tries)
            {
                String name;
                try
                {
                    if (DDCCI.Get_DisplayName(out name) == true)
                    {
                        writeString(name);
                        log("name:" + name+"\n");
                        return 0;
                    }
                }
                catch(Exception)
                {
                }
                System.Threading.Thread.Sleep(DELAY_BETWEEN_TRIES);
            }
            writeString("");
            Elog("***error: getDisplayName failed\n");
            return -1;
        }
        /// <summary>
        /// Writes an empty line when all five attempts fail, so the caller gets a blank serial
        /// rather than a number.
        /// </summary>
        public static int getSerialNumber(string dummy)
        {
            for (int tries = 0; tries < 5; ++tries)
            {
                String serialNum;
                if (DDCCI.Get_DisplaySN(out serialNum) == true)
                {
                    writeString(serialNum);
                    return 0;
                }
                System.Threading.Thread.Sleep(DELAY_BETWEEN_TRIES);
            }
            writeString("");
            Elog("***error: getSerialNumber failed\n");
            return -1;
        }
        /// <summary>
        /// Reads the same LUT info block that getLUTInfo uses. Bytes 8 (high) and 9 (low) are
        /// combined into one 16-bit value and mapped to one of two fixed labels; any other value
        /// gives "UNKNOWN". On query failure it writes 0 instead of a label.
        /// </summary>
        public static int getFirmwareVersion(String dummy)
        {

            byte[] cmd = new byte[0];
            bool success = false;
            for (int tries = 0; tries < 5; ++tries)
            {
                if (DDCCI.Get_LutInfo(out cmd) == true)
                {
                    success = true;
                    break;
                }
                System.Threading.Thread.Sleep(DELAY_BETWEEN_TRIES);
            }
            if (success == false)
            {
                writeBool(false);
                return -1;
            }
            
            // For example, byte 8 = 0x08 and byte 9 = 0x98 give 0x898. The block must hold at
            // least 10 bytes.
            int version = (cmd[8] << 8) | cmd[9];
            if(version == 0x804)
            {
                writeString("V002_20160305");
            }
            else if (version == 0x898)
            {
                writeString("V002_20160726");
            }
            else
            {
                writeString("UNKNOWN");
            }
            return 0;
        }
        /// <summary>
        /// Packs nine row-major coefficients into 18 bytes, two per entry, with the low byte first.
        /// Diagonal entries are stored as their offset from 1, so an identity matrix encodes as all
        /// zero bytes. Bit 7 of the high byte marks one whole unit, and bit 0 of the low byte marks
        /// a negative sign. The fraction, in 1/1024 steps, is split into bits 3 to 9 in the high
        /// byte and bits 0 to 2 in the low byte's top three bits.
        /// </summary>
        static bool _setMatrix(float[] imatrix)
        {
            byte[] cmd = new byte[18];

            for (int imtr = 0; imtr < 9; imtr++)
            {
                float m = imatrix[imtr];
                // Worked example: a diagonal of 1.25 becomes 0.25, which is 256 steps, giving high
                // byte 0x20 and low byte 0x00. An off-diagonal of -0.5 is 512 steps, giving high
                // byte 0x40 and low byte 0x01.
                if (imtr == 0 || imtr == 4 || imtr == 8)
                    m -= 1.0f;
                bool neg = m < 0;
                if (neg)
                    m = -m;
                // Only one whole unit can be represented: the flag subtracts 1 once, so magnitudes
                // of 2 or more do not fit in the fraction bits.
                bool hasInt = m >= 1.0f;
                if (hasInt)
                    m -= 1.0f;
                UInt32 uint16 = (UInt32)(m * 1024);
                uint16 &= 0x3FFF;
                // A magnitude that truncates to zero with no whole unit has its sign cleared, so
                // tiny negatives encode exactly like zero.
                if (uint16 == 0 && !hasInt)
                    neg = false;
                byte hibyte = (byte)((uint16 >> 3) & 0xFF);
                byte lobyte = (byte)((uint16 & 0x7) << 5);
                if (hasInt)
                    hibyte = (byte)(hibyte | 0x80);
                if (neg)
                    lobyte = (byte)(lobyte | 0x01);
                cmd[imtr * 2] = lobyte;
                cmd[imtr * 2 + 1] = hibyte;
            }
            for (int imtr = 0; imtr < 3; imtr++)
            {
                log("---raw: [" + imatrix[imtr * 3] + "][" + imatrix[imtr * 3 + 1] + "][" + imatrix[imtr * 3 + 2] + "]\n");
                // Diagnostic only: this joins the two stored bytes with the low byte as the high
                // half, so the logged number is not the encoded coefficient itself.
                UInt32 m1 = (((UInt32)cmd[imtr * 3 * 2] << 8)) + (UInt32)cmd[imtr * 3 * 2 + 1];
                UInt32 m2 = (((UInt32)cmd[(imtr * 3 + 1) * 2] << 8)) + (UInt32)cmd[(imtr * 3 + 1) * 2 + 1];
                UInt32 m3 = (((UInt32)cmd[(imtr * 3 + 2) * 2] << 8)) + (UInt32)cmd[(imtr * 3 + 2) * 2 + 1];

                log("---compressed: [" + m1 + "][" + m2 + "][" + m3 + "]\n");
            }
            bool success = false;
            for (int tries = 0; tries < 5; ++tries)
            {
                if (DDCCI.Set_CalModeGamutMatrix(cmd) == true)
                {
                    // The save to EEPROM is issued only after the matrix write is accepted. Its
                    // return value is not checked, so success reflects the write alone.
                    DDCCI.Set_CalModeGamutMatrixToEEPROM();
                    success = true;
                    break;
                }
                System.Threading.Thread.Sleep(DELAY_BETWEEN_TRIES * (tries+1));
            }
            // This 3-second pause happens whether or not the write succeeded.
            System.Threading.Thread.Sleep(3000);
            if(!success)
            {
                Elog("***error: _setMatrix failed\n");
            }
            return success;
        }

        /// <summary>
        /// A different encoding: each value is scaled by 256, keeping only its low 16 bits, and
        /// written high byte first. There is no diagonal offset and no sign bit. For example, 1.0
        /// becomes 256, stored as [0x01, 0x00]. Retries, EEPROM save and the final pause follow
        /// _setMatrix.
        /// </summary>
        static bool _setMatrixRaw1(float[] imatrix)
        {
            byte[] cmd = new byte[18];

            for (int imtr = 0; imtr < 9; imtr++)
            {
                float m = imatrix[imtr];

                uint uint16 = (UInt32)(m * 256);
                byte hibyte = (byte)((uint16 >> 8) & 0xFF);
                byte lobyte = (byte)((uint16 & 0xFF));

                cmd[imtr * 2] = hibyte;
                cmd[imtr * 2 + 1] = lobyte;
            }
            bool success = false;
            for (int tries = 0; tries < 5; ++tries)
            {
                if (DDCCI.Set_CalModeGamutMatrix(cmd) == true)
                {
                    DDCCI.Set_CalModeGamutMatrixToEEPROM();
                    success = true;
                    break;
                }
                System.Threading.Thread.Sleep(DELAY_BETWEEN_TRIES * (tries + 1));
            }
            System.Threading.Thread.Sleep(3000);
            if (!success)
            {
                Elog("***error: _setMatrix failed\n");
            }
            return success;
        }

        /// <summary>
        /// Reverses _setMatrix's packing. The value is (high &lt;&lt; 3) + (low &gt;&gt; 5), read
        /// in 1/1024 steps and negated when bit 0 of the low byte is set. The whole-unit flag in
        /// bit 7 of the high byte adds 1024 steps, which is exactly 1.0. Diagonal entries get 1
        /// added back. For example, [0x00, 0x20] on the diagonal decodes to 1.25. If every attempt
        /// fails, the array stays all zeros.
        /// </summary>
        static void _getMatrix(out float[] omatrix)
        {
            omatrix = new float[9];
            byte[] cmd;
            bool success = false;
            for (int tries = 0; tries < 5; ++tries)
            {
                if (DDCCI.Get_CalModeGamutMatrix(out cmd) == true)
                {
                    for (int k = 0; k < 9; k++)
                    {
                        byte hibyte = cmd[k * 2 + 1];
                        byte lobyte = cmd[k * 2];

                        bool neg = (lobyte & 0x1) == 1;
                        UInt32 mi = ((UInt32)hibyte << 3) + (UInt32)(lobyte >> 5);
                        omatrix[k] = neg ? -mi / 1024.0f : mi / 1024.0f;
                        if (k == 0 || k == 4 || k == 8)
                            omatrix[k] += 1.0f;
                    }
                    success = true;
                    break;
                }
                System.Threading.Thread.Sleep(DELAY_BETWEEN_TRIES);
            }
            if(!success)
            {
                Elog("***error: _getMatrix failed\n");
            }
        }
        /// <summary>
        /// Reads up to nine lines as numbers. Unparseable lines become 0 and are logged, and
        /// entries with no line stay 0. The command always returns 0; the outcome is only the 1 or
        /// 0 written to the cache file.
        /// </summary>
        public static int setMatrix(String str)
        {
            float[] m = new float[9];
            StringReader reader = new StringReader(str);
            int idx = 0;
            while (idx < 9)
            {
                String line = reader.ReadLine();
                if (line == null)
                    break;
                m[idx++] = (float)getDouble(line);
            }
            writeBool(_setMatrix(m));
            return 0;
         }
        public static int setMatrixRaw1(String str)
        {
            float[] m = new float[9];
            StringReader reader = new StringReader(str);
            int idx = 0;
            while (idx < 9)
            {
                String line = reader.ReadLine();
                if (line == null)
                    break;
                m[idx++] = (float)getDouble(line);
            }
            writeBool(_setMatrixRaw1(m));
            return 0;
        }

        /// <summary>
        /// Takes nine integers and stores each one's low 16 bits high byte first, with no scaling.
        /// For example, 256 becomes [0x01, 0x00]. Entries with no input line stay zero. Otherwise
        /// it follows the same retry, save and pause steps as _setMatrix.
        /// </summary>
        public static int setMatrixRaw(String str)
        {
            byte[] bytes = new byte[18];
            StringReader reader = new StringReader(str);
            for (int i = 0; i < 9; i++)
            {
                String line = reader.ReadLine();
                if (line == null)
                    break;
                UInt32 m = (UInt32)getInt(line);
                byte hibyte = (byte)((m >> 8) & 0xFF);
                byte lobyte = (byte)(m & 0xFF);
                bytes[i * 2] = hibyte;
                bytes[i * 2 + 1] = lobyte;
            }
            bool success = false;
            for (int tries = 0; tries < 5; ++tries)
            {
                if (DDCCI.Set_CalModeGamutMatrix(bytes) == true)
                {
                    DDCCI.Set_CalModeGamutMatrixToEEPROM();
                    success = true;
                    break;
                }
                System.Threading.Thread.Sleep(DELAY_BETWEEN_TRIES * (tries + 1));
            }
            System.Threading.Thread.Sleep(3000);
            if (!success)
            {
                Elog("***error: _setMatrix failed\n");
            }
            writeBool(success);
            return 0;
        }

        public static int getMatrix(String dummy)
        {
            float[] v;
            _getMatrix(out v);
            writeFloatArray(v);
            return 0;
        }

        /// <summary>
        /// With type "256", writes 1 into the three diagonal slots, low byte first, so each is
        /// [0x01, 0x00]; any other type writes all zero bytes, which is the identity under
        /// _setMatrix's encoding. Nothing is written to the cache file, and the return value is
        /// always 0. The two pauses add 6 seconds.
        /// </summary>
        public static int clearGamutMatrix(String type)
        {
            bool success;
            byte[] bytes = new byte[18];

            int d1 = (type == "256") ? 1 : 0;

            int i1 = d1;
            int i2 = 0;
            int i3 = 0;
            int i4 = 0;
            int i5 = d1;
            int i6 = 0;
            int i7 = 0;
            int i8 = 0;
            int i9 = d1;

            bytes[0] = (byte)(i1 & 0xff);
            bytes[1] = (byte)((i1 & 0xff00) >> 8);

            bytes[2] = (byte)(i2 & 0xff);
            bytes[3] = (byte)((i2 & 0xff00) >> 8);

            bytes[4] = (byte)(i3 & 0xff);
            bytes[5] = (byte)((i3 & 0xff00) >> 8);

            bytes[6] = (byte)(i4 & 0xff);
            bytes[7] = (byte)((i4 & 0xff00) >> 8);

            bytes[8] = (byte)(i5 & 0xff);
            bytes[9] = (byte)((i5 & 0xff00) >> 8);

            bytes[10] = (byte)(i6 & 0xff);
            bytes[11] = (byte)((i6 & 0xff00) >> 8);

            bytes[12] = (byte)(i7 & 0xff);
            bytes[13] = (byte)((i7 & 0xff00) >> 8);

            bytes[14] = (byte)(i8 & 0xff);
            bytes[15] = (byte)((i8 & 0xff00) >> 8);

            bytes[16] = (byte)(i9 & 0xff);
            bytes[17] = (byte)((i9 & 0xff00) >> 8);

            success = DDCCI.Set_CalModeGamutMatrix(bytes);
            System.Threading.Thread.Sleep(3000);

            // The &= operator does not short-circuit, so the EEPROM save is attempted even when
            // the matrix write failed.
            success &= DDCCI.Set_CalModeGamutMatrixToEEPROM();
            if (!success)
            {   
                Elog("***error: clearGamutMatrix failed\n");
            }
            System.Threading.Thread.Sleep(3000);
            return 0;
        }
        /// <summary>
        /// Waits one second between attempts. Whatever value the last call returned through its out
        /// parameter is written, even if every attempt failed. A failure shows only in the error
        /// log.
        /// </summary>
        public static int getBrightness(string dummy)
        {
            int brightness = 0;
            bool success = false;
            for (int tries = 0; tries < 5; ++tries)
            {
                if (DDCCI.Get_Brightness(out brightness)==true)
                {
                    success = true;
                    break;
                }
                System.Threading.Thread.Sleep(1000);
            }
            writeInt(brightness);
            if(!success)
            {
                Elog("***error: getBrightness failed\n");
            }
            return 0;
        }
        /// <summary>
        /// int.Parse is not guarded here, so a non-numeric value throws before any monitor call is
        /// made.
        /// </summary>
        public static int setBrightness(string v)
        {
            int brightness = int.Parse(v);
            bool success = false;
            for (int tries = 0; tries < 5; ++tries)
            {
                if (DDCCI.Set_Brightness(brightness) == true)
                {
                    success = true;
                    break;
                }
                System.Threading.Thread.Sleep(1000);
            }
            writeBool(success);
            if (!success)
            {
                Elog("***error: setBrightness failed\n");
            }
            return 0;
        }
        /// <summary>
        /// Writes the gain bytes from the last query as space-separated decimals. A successful read
        /// is followed by a 300 ms pause.
        /// </summary>
        public static int getGains(string dummy)
        {
            byte[] gainsArray = { 100, 100, 100 };
            for (int tries = 0; tries < 5; ++tries)
            {
                if (DDCCI.Get_CalModeRGBGain(out gainsArray) == true)
                {
                    System.Threading.Thread.Sleep(300);
                    break;
                }
                System.Threading.Thread.Sleep(DELAY_BETWEEN_TRIES);
            }
            writeByteArray(gainsArray);   // data will return in mCacheFile
            return 0;
        }

        /// <summary>
        /// Expects space-separated byte values; for example, "128 100 90" gives {128, 100, 90}.
        /// Every value is passed on, whatever their number. Byte.Parse throws on text that is not a
        /// number or on values above 255.
        /// </summary>
        public static int setGains(string v)
        {
            bool success = false;
            string[] vlist = v.Split(' ');
            byte[] wordAry = new byte[vlist.Length];
            for (int i = 0; i < vlist.Length; i++)
            {
                wordAry[i] = Byte.Parse(vlist[i]);
            }

            for (int tries = 0; tries < 5; ++tries)
            {
                if (DDCCI.Set_CalModeRGBGain(wordAry) == true)
                {
                    System.Threading.Thread.Sleep(300);
                    success = true;
                    break;
                }
                System.Threading.Thread.Sleep(DELAY_BETWEEN_TRIES);
            }
            writeBool(success);
            return 0;
        }
        /// <summary>
        /// Each underscore-separated part describes one page. The pages' outputs are joined in
        /// order. If any page returns an empty string, it writes 0 and returns 1 without reading
        /// the remaining pages.
        /// </summary>
        public static int getLUTPages(String lutInfo)
        {
            if (lutInfo == "")
            {
                Elog("getLUTPages error: empty string\n");
                writeBool(false);
                return 1;
            }
            string [] setList = lutInfo.Split('_');
            string ret = "";
            foreach (string lut in setList)
            {
                string page = getLUTPage(lut);
                if (page == "")
                {
                    writeBool(false);
                    return 1;
                }
                ret += page;
            }
            writeString(ret);
            return 0;
        }
        /// <summary>
        /// The description has six lines: gamma type (1 selects post-gamma, anything else
        /// pre-gamma), a delay in milliseconds, entry size, page size, table index from 0 to 2, and
        /// page index. On success it returns the page bytes as decimals, each followed by a space.
        /// It returns "" on any header error or after seven failed reads.
        /// </summary>
        static String getLUTPage(String lutInfo)
        {
            StringReader reader = new StringReader(lutInfo);
            String line;
            line = reader.ReadLine();
            if (line == null)
            {
                Elog("getLUTPage error: empty gamma type\n");
                writeBool(false);
                return "";
            }
            // getInt turns unparseable text into 0, so a malformed type line selects pre-gamma.
            bool gammaType = (getInt(line)==1);
            line = reader.ReadLine();
            if (line == null)
            {
                Elog("getLUTPage error: empty gamma delay\n");
                writeBool(false);
                return "";
            }
            int delay = getInt(line);
            line = reader.ReadLine();
            if (line == null)
            {
                Elog("getLUTPage error: empty gamma entry size\n");
                writeBool(false);
                return "";
            }
            int entrySize = getInt(line);
            line = reader.ReadLine();
            if (line == null)
            {
                Elog("getLUTPage error: empty page size\n");
                writeBool(false);
                return "";
            }
            int pageSize = getInt(line);
            int bufferSize = pageSize;
            line = reader.ReadLine();
            if (line == null)
            {
                Elog("getLUTPage error: empty idx\n");
                writeBool(false);
                return "";
            }
            int idx = getInt(line);
            if (idx < 0 || idx > 2)
            {
                Elog("getLUTPage error: idx out of range:" + idx + "\n");
                writeBool(false);
                return "";
            }
            line = reader.ReadLine();
            if (line == null)
            {
                Elog("getLUTPage error: empty page index\n");
                writeBool(false);
                return "";
            }
            int pageIndex = getInt(line);

            log("getLUTPage LUT Page..."+idx+"." + pageIndex+"\n");
            String ret = "";
            // The library's out parameter replaces this array, so the page size does not limit how
            // many bytes are returned.
            byte[] buffer = new byte[bufferSize];
            bool success = true;
            for (int tries = 0; tries < 7; ++tries)
            {
                if (gammaType == false)   // PreGamma
                {
                    success = DDCCI.Get_CalModePreGammaLut(pageIndex, idx, out buffer);
                }
                else   // PostGamma
                {
                    success = DDCCI.Get_CalModePostGammaLut(pageIndex, idx, out buffer);
                }
                // BenQ requests delay between successive writes
                System.Threading.Thread.Sleep(delay);
                if (success == true)
                {
                    for (int i = 0; i < buffer.Length; ++i)
                    {
                        ret += buffer[i];
                        ret += " ";
                    }
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Every page is written even after one fails. Each setLUTPage call also writes its own 1
        /// or 0 to the cache file, so this final combined result overwrites them.
        /// </summary>
        public static int setLUTPages(String lutList)
        {
            if(lutList == "")
            {
                Elog("setLUTPages error: empty string\n");
                writeBool(false);
                return 1;
            }
            string[] setList = lutList.Split('_');
            bool success = true;
            foreach (string lut in setList)
            {
                success &= (setLUTPage(lut) == 0);
            }
            writeBool(success);
            return success ? 0 : -1;
        }
        /// <summary>
        /// Uses the same six header lines as getLUTPage, followed by hex data lines. A
        /// two-character line gives one byte. Otherwise the first four characters give two bytes,
        /// high byte first; for example, "0A1F" gives 0x0A then 0x1F. Reading stops once the page
        /// size is reached, or when input ends, in which case the buffer is trimmed to the bytes
        /// actually read.
        /// </summary>
        public static int setLUTPage(String lutList)
        {
            if(lutList == "")
            {
                Elog("setLUTPage error: empty string\n");
                writeBool(false);
                return 1;
            }

            StringReader reader = new StringReader(lutList);
            String line;
            line = reader.ReadLine();
            if(line == null)
            {
                Elog("setLUTPage error: empty gamma type\n");
                writeBool(false);
                return -1;
            }
            bool gammaType = (getInt(line) == 1);
            line = reader.ReadLine();
            if (line == null)
            {
                Elog("setLUTPage error: empty gamma delay\n");
                writeBool(false);
                return -1;
            }
            int delay = getInt(line);
            line = reader.ReadLine();
            if (line == null)
            {
                Elog("setLUTPage error: empty gamma entry size\n");
                writeBool(false);
                return -1;
            }
            int entrySize = getInt(line);
            line = reader.ReadLine();
            if (line == null)
            {
                Elog("setLUTPage error: empty page size\n");
                writeBool(false);
                return -1;
            }
            int pageSize = getInt(line);
            int bufferSize = pageSize ;
            line = reader.ReadLine();
            if (line == null)
            {
                Elog("setLUTPage error: empty idx\n");
                writeBool(false);
                return -1;
            }
            int idx = getInt(line);
            if (idx < 0 || idx > 2)
            {
                Elog("setLUTPage error: idx out of range:" + idx + "\n");
                writeBool(false);
                return -1;
            }
            line = reader.ReadLine();
            if (line == null)
            {
                Elog("setLUTPage error: empty page index\n");
                writeBool(false);
                return -1;
            }
            int pageIndex = getInt(line);

            log("Setting LUT Page..." + idx +"." + pageIndex+"\n");
            byte[] buffer = new byte[bufferSize];
            // From here bufferSize counts the bytes filled so far, while pageSize remains the
            // limit.
            bufferSize = 0;
            do
            {
                line = reader.ReadLine();
                if (line == null)
                {
                    byte [] tempB = new byte[bufferSize];
                    for(int i = 0; i < tempB.Length; ++i)
                    {
                        tempB[i] = buffer[i];
                    }
                    buffer = tempB;
                    break;
                }
                if (line.Length == 2)
                {
                    byte b;
                    b = Convert.ToByte(line, 16);
                    buffer[bufferSize] = b;
                    bufferSize += 1;

                }
                else
                {
                    byte hibyte, lobyte;
                    hibyte = Convert.ToByte(line.Substring(0, 2), 16);
                    lobyte = Convert.ToByte(line.Substring(2, 2), 16);

                    buffer[bufferSize] = hibyte;
                    buffer[bufferSize + 1] = lobyte;
                    bufferSize += 2;
                }
            }
            while (bufferSize < pageSize);
            bool failed=true;
            // Seven write attempts. Only page 0 of table 0 is read back after a 3-second wait and
            // compared byte by byte. A failed read or any mismatch sets failed and retries the
            // write, and continue skips the trailing delay. Other pages count as done as soon as
            // the write call succeeds.
            for(int tries = 0; tries < 7; ++tries)
            {
                bool setSuccess = false;
                if(gammaType == false)   // PreGamma
                {
                    setSuccess = DDCCI.Set_CalModePreGammaLut(pageIndex, idx, buffer);
                }
                else   // PostGamma
                {
                    setSuccess = DDCCI.Set_CalModePostGammaLut(pageIndex, idx, buffer);
                }
                if (setSuccess == true)
                {
                    failed = false;

                    // BenQ requests delay between successive writes
                    System.Threading.Thread.Sleep(delay);   // very IMPORTANT, it will cause inconsistence between read and write issues

                    // BenQ does not update the LUT sometimes, so we read it just to make sure
                    if (pageIndex == 0 && idx == 0)
                    {
                        // BenQ needs more delay before re-reading LUT
                        failed = true;
                        byte[] readbackBuffer = new byte[buffer.Length];
                        Elog("Ready to re-read LUT\n");
                        System.Threading.Thread.Sleep(3000);

                        if (gammaType == false)   // PreGamma
                        {
                            setSuccess = DDCCI.Get_CalModePreGammaLut(pageIndex, idx, out readbackBuffer);
                        }
                        else   // PostGamma
                        {
                            setSuccess = DDCCI.Get_CalModePostGammaLut(pageIndex, idx, out readbackBuffer);
                        }
                        // BenQ requests delay between successive writes
                        System.Threading.Thread.Sleep(delay);
                        if (setSuccess == true)
                        {
                            failed = false;
                            for (int i = 0; i < readbackBuffer.Length; ++i)
                            {
                                if (readbackBuffer[i] != buffer[i])
                                {
                                    failed = true;
                                    break;
                                }

                            }
                            // The written and read bytes are logged in hex whenever the read-back
                            // succeeds, even when they match.
                            string info = "Differences between Read/Write";
                            info += "\nWritten=";
                            for (int i = 0; i < buffer.Length; ++i)
                            {
                                info += buffer[i].ToString("X");
                            }
                            info += "\nRead=";
                            for (int i = 0; i < readbackBuffer.Length; ++i)
                            {
                                info += readbackBuffer[i].ToString("X");
                            }
                            Elog(info + "\n");

                        }
                        if (failed == true)
                        {
                            continue;
                        }
                    }
                    // Records in both logs when a write needed more than one attempt.
                    if (tries > 0)
                    {
                        log("-------------------post gamma success after " + (tries + 1) + " tries\n");
                        Elog("-------------------post gamma success after " + (tries + 1) + " tries\n");
                    }
                    break;
                }
                System.Threading.Thread.Sleep(delay);
            }
            // failed starts out true, so it stays true if all seven attempts fail or the read-back
            // never matches.
            if (failed)
            {
                Elog((gammaType == false) ? "pre gamma failure...\n" : "post gamma failure...\n");
            }
            log("-------------------Done Setting LUT Page...\n");
            writeBool(!failed);
            return failed ? -1 : 0;
        }
        public static int getLUTInfo(string dummy)
        {

            byte[] cmd = new byte[0];
            bool success = false;
            for (int tries = 0; tries < 5; ++tries)
            {
                if (DDCCI.Get_LutInfo(out cmd) == true)
                {
                    success = true;
                    break;
                }
                System.Threading.Thread.Sleep(DELAY_BETWEEN_TRIES);
            }
            if (success == false)
            {
                writeBool(false);
                return -1;
            }

            int precal_bits = cmd[7];
            int[] vals = { (cmd[8] << 8) | cmd[9],  // Firmware version
                            (1<<precal_bits) - 1,        // Max precal
                            cmd[10]};                 // motherboard version
            writeIntArray(vals);
            return 0;
        }

        /// <summary>
        /// Removes the previous run's log for this command, so the log only shows the current run.
        /// </summary>
        static void initLog()
        {
            System.IO.File.Delete(mCacheFilePath+"."+mCurrentCommand + ".log");
        }
        static void log(string str)
        {
            // Messages already end in "\n" and WriteLine adds another newline, so entries in the
            // log are separated by blank lines.
            using (StreamWriter sw = File.AppendText(mCacheFilePath + "." + mCurrentCommand + ".log"))
            {
                sw.WriteLine(str);
                sw.Close();
            }
        }
        /// <summary>
        /// One error log is shared by every command and keeps growing, since initLog never clears
        /// it. Each line is prefixed with the local time.
        /// </summary>
        static void Elog(string str)
        {
            using (StreamWriter sw = File.AppendText(mCacheFilePath + ".error" + ".log"))
            {
                sw.WriteLine(DateTime.Now.ToString("MM/dd/yyyy h:mm tt") + "    "+str);
                sw.Close();
            }
        }
        static bool writeInt(int v)
        {
            String s = v.ToString();
            // StreamWriter with a path replaces the file's contents, so when a command writes more
            // than once, the last write is what remains.
            StreamWriter w = new StreamWriter(mCacheFilePath);
            w.WriteLine(s);
            w.Close();
            return true;
        }
        static bool writeBool(bool v)
        {
            return writeInt(v ? 1 : 0);
        }
        static bool writeString(String str)
        {
            StreamWriter writer = new StreamWriter(mCacheFilePath);
            writer.WriteLine(str);
            writer.Close();
            return true;
        }
        static bool writeFloatArray(float[] v)
        {
            String str = "";
            for (int i = 0; i < v.Length; ++i)
            {
                // Numbers are formatted with the current culture, and the list ends with a
                // trailing space, as in the other array writers.
                str += v[i];
                str += " ";
            }
            StreamWriter writer = new StreamWriter(mCacheFilePath);
            writer.WriteLine(str);
            writer.Close();
            return true;
        }
        static bool writeIntArray(int[] v)
        {
            String str = "";
            for (int i = 0; i < v.Length; ++i)
            {
                str += v[i];
                str += " ";
            }
            StreamWriter writer = new StreamWriter(mCacheFilePath);
            writer.WriteLine(str);
            writer.Close();
            return true;
        }
        static bool writeByteArray(byte[] v)
        {
            String str = "";
            for (int i = 0; i < v.Length; ++i)
            {
                str += v[i];
                str += " ";
            }
            StreamWriter writer = new StreamWriter(mCacheFilePath);
            writer.WriteLine(str);
            writer.Close();
            return true;
        }
        static bool writeError(String str)
        {
            // Writes to its own ".err.txt" file next to the cache file, not to either log.
            StreamWriter writer = new StreamWriter(mCacheFilePath + ".err.txt");
            writer.WriteLine(str);
            writer.Close();
            return true;
        }
        static double getDouble(string line)
        {
            double num = 0;
            // Parsing uses the current culture. Failure returns 0.0 and logs the rejected text to
            // the command log rather than throwing.
            if (double.TryParse(line, out num))
            {
                return num;
            }
            else
            {
                log("double value was not able to be parsed:" + line + "\n");
                return 0.0;
            }
        }
        static int getInt(string line)
        {
            int num = 0;
            // Failure returns 0, so a bad header line reads as 0: pre-gamma type, zero delay, or
            // table or page index 0.
            if (int.TryParse(line, out num))
            {
                return num;
            }
            else
            {
                log("integer value was not able to be parsed:" + line + "\n");
                return 0;
            }
        }
    }
}
