/*
 * Exposes monitor controls through a shared library manager, DDCCI, as static commands that each
 * take one string and return an int code. Most commands retry a library call up to five times with
 * short sleeps. Their result goes into the file at mCacheFilePath, which is overwritten each time
 * with a 1/0 flag, a number, a string or a space-separated array. setCacheFilePath must run first,
 * because every write and the log file (that path plus ".log") derive from it. Gamut matrices are
 * packed into 18 bytes, LUT pages travel as lines of four hex digits, and CMonitorInfo parses the
 * LUT info block that getLUT relies on.
 */
using System;
using BenQVCPDLL;
using System.IO;

namespace BENQMonitor
{

    /// <summary>
    /// All state and commands are static; an instance only resets mIsConnected, so callers use the
    /// commands without constructing one.
    /// </summary>
    public class BENQMonitor
    {
        public BENQMonitor()
        {
            mIsConnected = false;
        }

        /// <summary>
        /// Sets the file that every write method overwrites and that the log appends to under the
        /// name path plus ".log". It must be called before any command, since the default empty
        /// path makes the StreamWriter constructor throw.
        /// </summary>
        public static int setCacheFilePath(string path)
        {
            mCacheFilePath = path;
            return 0;
        }

        /// <summary>
        /// Writes the value's decimal text and a newline, for example 42 gives "42". The
        /// StreamWriter replaces the file, so the file only ever holds the last result written.
        /// </summary>
        private static bool writeInt(int v)
        {
            string s = v.ToString();
            StreamWriter retf = new StreamWriter(mCacheFilePath);
            retf.WriteLine(s);
            retf.Close();

            return true;
        }

        /// <summary>
        /// Stores true as "1" and false as "0" through writeInt.
        /// </summary>
        private static bool writeBool(bool v)
        {
            return writeInt(v ? 1 : 0);
        }

        private static bool writeString(string str)
        {
            StreamWriter retf = new StreamWriter(mCacheFilePath);
            retf.WriteLine(str);
            retf.Close();
            return true;
        }

        private static bool writeString2(string str)
        {
            return true;
        }

        /// <summary>
        /// Puts a space after every element, so {1,2,3} becomes "1 2 3 " and an empty array writes
        /// only a newline; the float and byte variants below format the same way.
        /// </summary>
        private static bool writeIntArray(int[] v)
        {
            string s = "";
            for (int i = 0; i < v.Length; ++i)
            {
                s += v[i].ToString();
                s += " ";
            }
            StreamWriter retf = new StreamWriter(mCacheFilePath);
            retf.WriteLine(s);
            retf.Close();
            return true;
        }

        private static bool writeFloatArray(float[] v)
        {
            string s = "";
            for (int i = 0; i < v.Length; ++i)
            {
                s += v[i].ToString();
                s += " ";
            }
            StreamWriter retf = new StreamWriter(mCacheFilePath);
            retf.WriteLine(s);
            retf.Close();
            return true;
        }

        private static bool writeByteArray(byte[] v)
        {
            string s = "";
            for (int i = 0; i < v.Length; ++i)
            {
                s += v[i].ToString();
                s += " ";
            }
            StreamWriter retf = new StreamWriter(mCacheFilePath);
            retf.WriteLine(s);
            retf.Close();
            return true;
        }

        /// <summary>
        /// Builds mMonitorInfo from the LUT info bytes and then attaches the native resolution. If
        /// either library call fails it returns false; when only the resolution read fails,
        /// mMonitorInfo keeps whatever it held before.
        /// </summary>
        private static bool readLUTInfo()
        {
            byte[] byLutInfo = null;
            bool b = DDCCI.Get_LutInfo(out byLutInfo);
            if (b == false)
            {
                return false;
            }

            int[] iaNR = null;
            b = DDCCI.Get_NativeResolution(ref iaNR);
            if (b == true)
            {
                mMonitorInfo = new CMonitorInfo(byLutInfo);
            }
            else
            {
                return false;
            }
            mMonitorInfo.Resolution = iaNR;
            return true;
        }

        /// <summary>
        /// Tries the DNA version read up to five times, 30 ms apart, so failure takes about 150 ms.
        /// The version bytes are discarded; only success is recorded in the file as 1 or 0, and the
        /// return value is 0 or -1.
        /// </summary>
        public static int connect(string dummy)
        {
            byte[] byDNAVersion = null;
            for (int i = 0; i < 5; ++i)
            {
                if (DDCCI.Get_DNAVersion(ref byDNAVersion) == true)
                {
                    writeBool(true);
                    return 0;
                }
                System.Threading.Thread.Sleep(30);
            }
            writeBool(false);
            log("***error: connect failed\n");
            return -1;
        }

        /// <summary>
        /// int.Parse throws on non-numeric text; the preset number sent is 5 plus the parsed value.
        /// After a success it writes 1 and waits one second before returning. After five failures
        /// it writes 0 but still returns 0.
        /// </summary>
        public static int setCalibrationMode(string v)
        {
            int k = int.Parse(v);
            for (int i = 0; i < 5; ++i)
            {
                if (DDCCI.Set_PresetMode(5 + k) == true)
                {
                    writeBool(true);
                    System.Threading.Thread.Sleep(1 * 1000);
                    return 0;
                }
                System.Threading.Thread.Sleep(30);
            }
            writeBool(false);
            return 0;
        }

        /// <summary>
        /// An exception from Get_DisplayName is swallowed and counts as a failed try. If all tries
        /// fail, an empty line is written so the file does not keep an earlier result.
        /// </summary>
        public static int getDisplayName(string dummy)
        {
            string name = "";
            for (int i = 0; i < 5; ++i)
            {
                try
                {
                    if (DDCCI.Get_DisplayName(ref name) == true)
                    {
                        writeString(name);
                        log("name:" + name + "\n");
                        return 0;
                    }
                }
                catch (Exception)
                {
                }
                System.Threading.Thread.Sleep(30);
            }
            writeString("");
            log("***error: getDisplayName failed\n");
            return -1;
        }

        /// <summary>
        /// Same retry pattern as getDisplayName but without the try/catch, so an exception from
        /// Get_DisplaySN reaches the caller.
        /// </summary>
        public static int geSerialNumber(string dummy)
        {
            string name = "";
            for (int i = 0; i < 5; ++i)
            {
                if (DDCCI.Get_DisplaySN(ref name) == true)
                {
                    writeString(name);
                    return 0;
                }
                System.Threading.Thread.Sleep(30);
            }
            writeString("");
            log("***error: getSerialNumber failed\n");
            return -1;
        }

        /// <summary>
        /// Encodes nine coefficients, row by row, as 18 bytes with the low byte at the even index.
        /// Diagonal entries lose 1 first, so the identity matrix encodes as all zeros. The
        /// magnitude's fraction times 1024 is split so that hi holds bits 3..10 and the top three
        /// bits of lo hold bits 0..2. Bit 7 of hi marks a whole 1, and bit 0 of lo marks a negative
        /// value. For example, 1.25 on the diagonal becomes 0.25, u=256, hi=0x20, lo=0. An
        /// off-diagonal -0.5 gives u=512, hi=0x40, lo=0x01.
        /// </summary>
        private static bool _setMatrix(float[] imatrix)
        {
            byte[] br = new byte[18];
            for (int i = 0; i < 9; ++i)
            {
                float v = imatrix[i];
                if (i == 0 || i == 4 || i == 8)
                {
                    v = v - 1;
                }

                bool minus = v < 0;
                if (minus == true)
                {
                    v = -v;
                }

                bool carry = v >= 1;
                if (carry == true)
                {
                    v = v - 1;
                }

                UInt32 u = (UInt32)(v * 1024);


                u = u & 0x3FFF;
                // A magnitude that rounds to zero without a carry drops its sign, so -0.0004 is
                // sent as plain zero.
                if (u == 0 && !carry)
                    minus = false;
                byte hi = (byte)((u >> 3) & 0xFF);
                byte lo = (byte)((u & 0x7) << 5);
                if (carry)
                    hi |= 0x80;

                if (minus)
                    lo |= 1;

                br[i * 2 + 1] = hi;
                br[i * 2] = lo;
            }

            // These combined values go only to the log. They place the even (lo) byte high, which
            // is the opposite of the order _getMatrix reads.
            for (int i = 0; i < 3; ++i)
            {
                log("---raw: [" + imatrix[i * 3] + "][" + imatrix[i * 3 + 1] + "][" + imatrix[i * 3 + 2] + "]\n");
                UInt32 r = (UInt32)((br[i * 3 * 2] << 8) + br[i * 3 * 2 + 1]);
                UInt32 g = (UInt32)((br[(i * 3 + 1) * 2] << 8) + br[(i * 3 + 1) * 2 + 1]);
                UInt32 b = (UInt32)((br[(i * 3 + 2) * 2] << 8) + br[(i * 3 + 2) * 2 + 1]);
                log("---compressed: [" + r + "][" + g + "][" + b + "]\n");
            }

            // Retries back off at 30, 60, 90, 120 and 150 ms. A successful set is followed by the
            // EEPROM store, whose result is not checked. The 500 ms wait runs whether the set
            // succeeded or not.
            bool error = true;
            for (int i = 0; i < 5; i++)
            {
                if (DDCCI.Set_CalModeGamutMatrix(br) == true)
                {
                    DDCCI.Set_CalModeGamutMatrixToEEPROM();
                    error = false;
                    break;
                }
                System.Threading.Thread.Sleep(30 * (i + 1));
            }
            System.Threading.Thread.Sleep(500);
            if (error == true)
            {
                log("***error: _setMatrix failed\n");
            }
            return !error;
        }

        /// <summary>
        /// Reverses _setMatrix: u = hi&lt;&lt;3 plus the top three bits of lo, divided by 1024 and
        /// negated if bit 0 of lo is set. A carry in bit 7 of hi lands at bit 10 of u, so it
        /// decodes as +1.0. With hi=0x20 and lo=0 on the diagonal, the result is 256/1024 + 1 =
        /// 1.25. If all five reads fail, every entry stays 0, including the diagonal.
        /// </summary>
        private static void _getMatrix(out float[] omatrix)
        {
            omatrix = new float[9];
            byte[] br = null;
            bool error = true;
            for (int v = 0; v < 5; ++v)
            {
                if (DDCCI.Get_CalModeGamutMatrix(ref br) == true)
                {
                    for (int i = 0; i < 9; ++i)
                    {
                        byte hi = br[i * 2 + 1];
                        byte lo = br[i * 2];
                        bool sign = (lo & 0x1) == 0x1;
                        UInt32 u = ((UInt32)hi) << 3;
                        u += (UInt32)(lo >> 5);
                        omatrix[i] = sign ? -u / 1024f : u / 1024f;
                        if (i == 0 || i == 4 || i == 8)
                            omatrix[i] += 1;
                    }
                    error = false;
                    break;
                }
                System.Threading.Thread.Sleep(30);
            }
            if (error == true)
            {
                log("***error: _getMatrix failed\n");
            }
        }

        public static int setMatrix(string str)
        {
            float[] imatrix = new float[9];
            System.IO.StringReader sr = new System.IO.StringReader(str);
            for (int i = 0; i < 9;)
            {
                string v = sr.ReadLine();
                if (v == null)
                {
                    break;
                }
                imatrix[i++] = (float)System.Convert.ToDouble(v);
            }
            writeBool(_setMatrix(imatrix));
            return 0;
        }

        /// <summary>
        /// Writes the nine decoded values space-separated; they are all 0 when every read failed.
        /// </summary>
        public static int getMatrix(string dummy)
        {
            float[] omatrix = null;
            _getMatrix(out omatrix);
            writeFloatArray(omatrix);
            return 0;
        }

        /// <summary>
        /// Every coefficient is zero, so all 18 bytes sent are zero. _getMatrix reads that buffer
        /// back as the identity, because it adds 1 to each diagonal entry. The bool &amp;= does not
        /// short-circuit, so the EEPROM store runs even when the set fails. Nothing is written to
        /// the cache file and the method returns 0.
        /// </summary>
        public static int clearGamutMatrix(string dummy)
        {
            byte[] bytes = new byte[18];
            int rr = 0;
            int rg = 0;
            int rb = 0;
            int gr = 0;
            int gg = 0;
            int gb = 0;
            int br = 0;
            int bg = 0;
            int bb = 0;
            bytes[0] = (byte)(rr & 0xF);
            bytes[1] = (byte)((rr & 0xF0) >> 8);
            bytes[2] = (byte)(rg & 0xF);
            bytes[3] = (byte)((rg & 0xF0) >> 8);
            bytes[4] = (byte)(rb & 0xF);
            bytes[5] = (byte)((rb & 0xF0) >> 8);
            bytes[6] = (byte)(gr & 0xF);
            bytes[7] = (byte)((gr & 0xF0) >> 8);
            bytes[8] = (byte)(gg & 0xF);
            bytes[9] = (byte)((gg & 0xF0) >> 8);
            bytes[10] = (byte)(gb & 0xF);
            bytes[11] = (byte)((gb & 0xF0) >> 8);
            bytes[12] = (byte)(br & 0xF);
            bytes[13] = (byte)((br & 0xF0) >> 8);
            bytes[14] = (byte)(bg & 0xF);
            bytes[15] = (byte)((bg & 0xF0) >> 8);
            bytes[16] = (byte)(bb & 0xF);
            bytes[17] = (byte)((bb & 0xF0) >> 8);

            bool wr = DDCCI.Set_CalModeGamutMatrix(bytes);
            wr &= DDCCI.Set_CalModeGamutMatrixToEEPROM();
            if (wr == false)
            {
                log("***error: clearGamutMatrix failed\n");
            }
            return 0;
        }

        /// <summary>
        /// The file receives b even when every read fails; b starts at 0, and the failure is
        /// reported only in the log.
        /// </summary>
        public static int getBrightness(string dummy)
        {
            int b = 0;
            bool error = true;
            for (int i = 0; i < 5; ++i)
            {
                if (DDCCI.Get_Brightness(ref b) == true)
                {
                    error = false;
                    break;
                }
                System.Threading.Thread.Sleep(30);
            }
            writeInt(b);
            if (error == true)
            {
                log("***error: getBrightness failed\n");
            }
            return 0;
        }

        /// <summary>
        /// int.Parse throws on bad text; the file gets 1 if any of the five tries succeeded and 0
        /// otherwise.
        /// </summary>
        public static int setBrightness(string v)
        {
            int b = int.Parse(v);
            bool error = true;
            for (int i = 0; i < 5; ++i)
            {
                if (DDCCI.Set_Brightness(b) == true)
                {
                    error = false;
                    break;
                }
                System.Threading.Thread.Sleep(30);
            }
            writeBool(!error);
            if (error == true)
            {
                log("***error: setBrightness failed\n");
            }
            return 0;
        }

        /// <summary>
        /// If every read fails, the default 100 100 100 is written. A successful read is followed
        /// by a 300 ms pause.
        /// </summary>
        public static int getGains(string dummy)
        {
            byte[] br = new byte[] { 100, 100, 100 };
            for (int i = 0; i < 5; ++i)
            {
                if (DDCCI.Get_CalModeRGBGain(ref br) == true)
                {
                    System.Threading.Thread.Sleep(300);
                    break;
                }
                System.Threading.Thread.Sleep(30);
            }
            writeByteArray(br);
            return 0;
        }

        /// <summary>
        /// Expects bytes separated by single spaces, e.g. "255 250 240" gives {255,250,240}.
        /// Byte.Parse throws on a value above 255 or on the empty token left by a double space. The
        /// count is passed to the library unchecked.
        /// </summary>
        public static int setGains(string v)
        {
            bool b = false;
            string[] svals = v.Split(' ');
            byte[] bytes = new byte[svals.Length];
            for (int i = 0; i < svals.Length; ++i)
            {
                bytes[i] = Byte.Parse(svals[i]);
            }

            for (int i = 0; i < 5; ++i)
            {
                if (DDCCI.Set_CalModeRGBGain(bytes) == true)
                {
                    System.Threading.Thread.Sleep(300);
                    b = true;
                    break;
                }
                System.Threading.Thread.Sleep(30);
            }
            writeBool(b);
            return 0;
        }

        /// <summary>
        /// Splits on '_' and sends each part to setLUTPage, continuing after a failure. Each call
        /// overwrites the file, then the final write replaces it with 1 only if every page returned
        /// 0.
        /// </summary>
        public static int setLUTPages(string lutList)
        {
            if (lutList == "")
            {
                Console.WriteLine("setLUTPages error: empty string");
                writeBool(false);
                return 1;
            }

            string[] setList = lutList.Split('_');
            bool b = true;
            foreach (string lut in setList)
            {
                b &= (setLUTPage(lut) == 0);
            }
            writeBool(b);
            return b ? 0 : -1;
        }

        /// <summary>
        /// Input lines, in order, are: total LUT size, page size, channel 0..2, page index, then
        /// entries of four hex digits. The page count is rounded up; with total 1000 and page 256,
        /// 1000/256=3 remainder 232, giving 4 pages, so page indices 0..3 are valid. getInt turns
        /// unparsable text into 0, and a page size of 0 makes the division throw
        /// DivideByZeroException.
        /// </summary>
        public static int setLUTPage(string lutList)
        {
            if (lutList == "")
            {
                log("setLUTPage error: empty string\n");
                writeBool(false);
                return 1;
            }
            System.IO.StringReader sr = new System.IO.StringReader(lutList);
            string s = sr.ReadLine();
            if (s == null)
            {
                log("setLUTPage error: empty gamma entry size\n");
                writeBool(false);
                return -1;
            }
            int gammaEntrySize = getInt(s);

            s = sr.ReadLine();
            if (s == null)
            {
                log("setLUTPage error: empty page size\n");
                writeBool(false);
                return -1;
            }
            int pgSize = getInt(s);
            int xfer = pgSize;

            int gammaTotalSize = gammaEntrySize;
            int gamTypeFactor = (gammaEntrySize == 0x804) ? 4 : 0;
            int gammaEntryPer1024 = gammaTotalSize / xfer;

            double check = gammaTotalSize % xfer;
            if (check > 0.0) ++gammaEntryPer1024;

            s = sr.ReadLine();
            if (s == null)
            {
                log("setLUTPage error: empty idx\n");
                writeBool(false);
                return -1;
            }
            int idx = getInt(s);
            if (idx < 0 || idx > 2)
            {
                log("setLUTPage error: idx out of range:" + idx.ToString() + "\n");
                writeBool(false);
                return -1;
            }


            s = sr.ReadLine();
            if (s == null)
            {
                log("setLUTPage error: empty page index\n");
                writeBool(false);
                return -1;
            }
            int pageIdx = getInt(s);
            if (pageIdx < 0 || pageIdx >= gammaEntryPer1024)
            {
                log("-------------------setLUTPage error: page index out of range:" + pageIdx.ToString() + "\n");
                writeBool(false);
                return -1;
            }

            log("Setting LUT Page..." + idx.ToString() + "." + pageIdx.ToString() + "\n");
            // Each entry line fills two bytes, first two digits high: "03FF" gives 0x03 then 0xFF.
            // Reading stops when xfer bytes are filled (128 lines for 256) or the input ends. In
            // the second case the buffer is cut to the bytes actually read. Lines shorter than
            // four characters make Substring throw.
            byte[] bd = new byte[xfer];
            int posLut = 0;
            while (true)
            {
                s = sr.ReadLine();
                if (s == null)
                {
                    byte[] bdd = new byte[posLut];
                    for (int i = 0; i < bdd.Length; ++i)
                        bdd[i] = bd[i];
                    bd = bdd;
                    break;
                }


                byte hi = System.Convert.ToByte(s.Substring(0, 2), 16);
                byte lo = System.Convert.ToByte(s.Substring(2, 2), 16);
                bd[posLut] = hi;
                bd[posLut + 1] = lo;
                posLut += 2;
                if (posLut >= xfer)
                    break;
            }

            // Up to three tries with 150 ms between them. A success also pauses 150 ms before
            // writing 1 and returning 0.
            bool error = true;
            for (int i = 0; i < 3; i++)
            {
                if (DDCCI.Set_CalModePostGammaLut(pageIdx, idx, bd)) 
                {
                    System.Threading.Thread.Sleep(150);


                    if (i > 0)
                    {
                        log("-------------------post gamma success after " + (i + 1) + " tries\n");
                    }
                    error = false;
                    break;
                }
                System.Threading.Thread.Sleep(150);
            }
            if(error == true)
            {
                log("post gamma failure...\n");
            }
            log("-------------------Done Setting LUT Page...\n");

            writeBool(!error);

            return error ? -1 : 0;
        }
        /// <summary>
        /// Reads the post-gamma fields at the same offsets CMonitorInfo uses: depth at 7,
        /// big-endian entry count at 8..9 and page size at 10. It writes count, 2^depth-1 and page
        /// size. For example, depth 10, bytes 0x04 0x00 and page 64 give "1024 1023 64 ". This
        /// method does not touch mMonitorInfo.
        /// </summary>
        public static int getLUTInfo(string dummy)
        {
            byte[] byLutInfo = new byte[0];
            bool b = false;
            for (int i = 0; i < 5; ++i)
            {
                if (DDCCI.Get_LutInfo(out byLutInfo) == true)
                {
                    b = true;
                    break;
                }
                System.Threading.Thread.Sleep(30);
            }
            if (b == false)
            {
                writeBool(false);
                return -1;
            }

            int postGammaDepth = byLutInfo[7];
            int postGammaEntry = byLutInfo[8] << 8 | byLutInfo[9];
            int postGammaPgSize = byLutInfo[10];
            int[] iaRet = new int[] { postGammaEntry, ((1 << postGammaDepth) - 1), postGammaPgSize };
            writeIntArray(iaRet);
            return 0;
        }

        /// <summary>
        /// File.Delete does nothing when the log file does not exist.
        /// </summary>
        private static void initLog()
        {
            File.Delete(mCacheFilePath + ".log");
        }

        /// <summary>
        /// Opens, appends and closes the log on every call. Messages that already end in "\n"
        /// therefore also leave a blank line.
        /// </summary>
        private static void log(string str)
        {
            using (var sw = File.AppendText(mCacheFilePath + ".log"))
            {
                sw.WriteLine(str);
                sw.Close();
            }
        }

        /// <summary>
        /// Returns 0 after logging when parsing fails, so "abc" and "0" give the same value.
        /// </summary>
        private static double getDouble(string line)
        {
            double v = 0;
            if(double.TryParse(line, out v))
                return v;
            log("double value was not able to be parsed:" + line + "\n");
            return 0;
        }

        /// <summary>
        /// Like getDouble: unparsable text logs a message and yields 0, which setLUTPage's range
        /// checks then treat as a real value.
        /// </summary>
        private static int getInt(string line)
        {
            int v = 0;
            if (int.TryParse(line, out v))
                return v;
            log("integer value was not able to be parsed:" + line + "\n");
            return 0;
        }

       /// <summary>
       /// The single library manager created at type initialisation and shared by every command.
       /// </summary>
       private static BenQDDCCIMANAGER DDCCI = new BenQDDCCIMANAGER();
        /// <summary>
        /// Filled by getLUT's first successful readLUTInfo; later getLUT calls reuse it without
        /// reading the monitor again.
        /// </summary>
        private static CMonitorInfo mMonitorInfo = null;
        private static bool mIsConnected;
        private static string mCacheFilePath = "";


        private static string mDisplayName = "";
        private static string mSerialNumber = "";

        private static string mCacheFilePath2 = "C:/Users/belvavia/AppData/LocalLow/rd/benq/ret2.txt";

        /// <summary>
        /// Reads every page of all three channels and writes one line of four hex digits per byte
        /// pair to lutListOut, the same format setLUTPage consumes. The page count is rounded up
        /// and the last page is trimmed. With 1000 entries and page 256, page 3 starts at 768, so
        /// transferEntry=232 and it writes 116 lines, 500 lines per channel. Progress goes to the
        /// console, not to the log file.
        /// </summary>
        public static int getLUT(string lutListOut)
        {
            if (mMonitorInfo == null && readLUTInfo() == false)
            {
                System.Console.WriteLine("post gamma failure...");
                return -1;
            }
            System.Console.WriteLine("Getting LUTS...");
            int postGammaEntry = mMonitorInfo.PostGammaEntry;
            int postGammaPgSize = mMonitorInfo.PostGammaPgSize;
            int gamTypeFactor = (postGammaEntry == 0x804) ? 4 : 0;
            int gammaEntryPer1024 = postGammaEntry / postGammaPgSize;

            byte[,] br_gammaLut = new byte[3, postGammaEntry];
            int posLut = 0;
            int transferSize = postGammaPgSize;

            int gammaTotalSize = postGammaEntry;
            int gammaEntrySize = postGammaEntry + gamTypeFactor;

            int rgb = 3;

            gammaEntryPer1024 = gammaTotalSize / transferSize;
            double check = gammaTotalSize % transferSize;
            if (check > 0.0) ++gammaEntryPer1024;


            // CreateText replaces any existing file. On a failure the partly written file is
            // closed and left in place.
            System.IO.StreamWriter stOut = System.IO.File.CreateText(lutListOut);

            for (int rgbIdx = 0; rgbIdx < rgb; ++rgbIdx)
            {
                System.Console.WriteLine("rgb LUTS start...");
                posLut = 0;
                for (int pageIdx = 0; pageIdx < gammaEntryPer1024; ++pageIdx)
                {
                    int transferEntry = transferSize;

                    if (posLut + transferEntry > postGammaEntry) transferEntry = postGammaEntry - posLut;

                    bool error = true;
                    byte[] readLut = new byte[transferSize];
                    for (int i = 0; i < 5; ++i)
                    {
                        if (DDCCI.Get_CalModePostGammaLut(pageIdx, rgbIdx, ref readLut))
                        {
                            if (i > 0)
                            {
                                System.Console.WriteLine("post gamma success after " + (i + 1) + " tries");
                            }
                            error = false;
                            break;
                        }
                        System.Threading.Thread.Sleep(50);
                    }
                    if (error == true)
                    {
                        System.Console.WriteLine("post gamma failure...");
                        stOut.Close();
                        return -1;
                    }

                    // A null buffer after a successful call only prints a message; that page
                    // contributes no lines.
                    if (readLut == null)
                    {
                        System.Console.WriteLine("data from gamma read is empty...");
                    }
                    else
                    {


                        for (int lutIdx = 0; lutIdx < transferEntry; lutIdx += 2)
                        {
                            string entry = readLut[lutIdx].ToString("X2") + readLut[lutIdx + 1].ToString("X2");
                            stOut.WriteLine(entry);

                        }
                        if (posLut >= postGammaEntry) break;
                    }
                    posLut += transferSize;

                }
            }

            stOut.Close();

            System.Console.WriteLine("Done Getting LUTS...");
            return 0;
        }
    }

    /// <summary>
    /// Holds the LUT info block, which has three groups of six bytes (pre-gamma, post-gamma and
    /// 3D). Each group is quantity, depth, a big-endian two-byte entry count, page size and type.
    /// Resolution is set separately by readLUTInfo.
    /// </summary>
    internal class CMonitorInfo
    {
        private int mPreGammaQty = 0;
        private int mPreGammaDepth = 0;
        private int mPreGammaEntry = 0;
        private int mPreGammaPgSize = 0;
        private _LUT_TYPE mPreGammaLutType = 0;
        private int mPostGammaQty = 0;
        private int mPostGammaDepth = 0;
        private int mPostGammaEntry = 0;
        private int mPostGammaPgSize = 0;
        private _LUT_TYPE mPostGammaLutType = 0;
        private int mLut3DQty = 0;
        private int mLut3DDepth = 0;
        private int mLut3DEntry = 0;
        private int mLut3DPgSize = 0;
        private _LUT_TYPE mLut3DType = 0;
        private int[] mResolution = null;
        public int PreGammaQty
        {
            get
            {
                return mPreGammaQty;
            }
            set
            {
                mPreGammaQty = value;
            }
        }
        public int PreGammaDepth
        {
            get
            {
                return mPreGammaDepth;
            }
            set
            {
                mPreGammaDepth = value;
            }
        }
        public int PreGammaEntry
        {
            get
            {
                return mPreGammaEntry;
            }
            set
            {
                mPreGammaEntry = value;
            }
        }
        public int PreGammaPgSize
        {
            get
            {
                return mPreGammaPgSize;
            }
            set
            {
                mPreGammaPgSize = value;
            }
        }
        public _LUT_TYPE PreGammaLutType
        {
            get
            {
                return mPreGammaLutType;
            }
            set
            {
                mPreGammaLutType = value;
            }
        }
        public int PostGammaQty
        {
            get
            {
                return mPostGammaQty;
            }
            set
            {
                mPostGammaQty = value;
            }
        }
        public int PostGammaDepth
        {
            get
            {
                return mPostGammaDepth;
            }
            set
            {
                mPostGammaDepth = value;
            }
        }
        public int PostGammaEntry
        {
            get
            {
                return mPostGammaEntry;
            }
            set
            {
                mPostGammaEntry = value;
            }
        }
        public int PostGammaPgSize
        {
            get
            {
                return mPostGammaPgSize;
            }
            set
            {
                mPostGammaPgSize = value;
            }
        }
        public _LUT_TYPE PostGammaLutType
        {
            get
            {
                return mPostGammaLutType;
            }
            set
            {
                mPostGammaLutType = value;
            }
        }
        public int Lut3DQty
        {
            get
            {
                return mLut3DQty;
            }
            set
            {
                mLut3DQty = value;
            }
        }
        public int Lut3DDepth
        {
            get
            {
                return mLut3DDepth;
            }
            set
            {
                mLut3DDepth = value;
            }
        }
        public int Lut3DEntry
        {
            get
            {
                return mLut3DEntry;
            }
            set
            {
                mLut3DEntry = value;
            }
        }
        public int Lut3DPgSize
        {
            get
            {
                return mLut3DPgSize;
            }
            set
            {
                mLut3DPgSize = value;
            }
        }
        public _LUT_TYPE Lut3DType
        {
            get
            {
                return mLut3DType;
            }
            set
            {
                mLut3DType = value;
            }
        }
        public int[] Resolution
        {
            get
            {
                return mResolution;
            }
            set
            {
                mResolution = value;
            }
        }

        /// <summary>
        /// pLutInfo needs at least 18 bytes or the indexing throws. For example, bytes 8 and 9 of
        /// 0x04 and 0x00 give PostGammaEntry = 1024.
        /// </summary>
        public CMonitorInfo(byte[] pLutInfo)
        {

            PreGammaQty = pLutInfo[0];
            PreGammaDepth = pLutInfo[1];
            PreGammaEntry = pLutInfo[2] << 8 | pLutInfo[3];
            PreGammaPgSize = pLutInfo[4];
            PreGammaLutType = (_LUT_TYPE)pLutInfo[5];

            PostGammaQty = pLutInfo[6];
            PostGammaDepth = pLutInfo[7];
            PostGammaEntry = pLutInfo[8] << 8 | pLutInfo[9];
            PostGammaPgSize = pLutInfo[10];
            PostGammaLutType = (_LUT_TYPE)pLutInfo[11];

            Lut3DQty = pLutInfo[12];
            Lut3DDepth = pLutInfo[13];
            Lut3DEntry = pLutInfo[14] << 8 | pLutInfo[15];
            Lut3DPgSize = pLutInfo[16];
            Lut3DType = (_LUT_TYPE)pLutInfo[17];
        }

        /// <summary>
        /// Bytes are cast straight to this enum, so values above 3 become unnamed values without
        /// any error.
        /// </summary>
        public enum _LUT_TYPE
        {
            Dif_Without_SignBit,
            Dif_With_SignBit,
            RawData,
            CompressedData,
        }
    }

}
