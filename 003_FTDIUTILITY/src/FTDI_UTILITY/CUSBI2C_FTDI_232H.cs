/*
 * Drives an FT232H adapter's MPSSE command engine as an I2C master. Each bus transaction is built
 * as a run of MPSSE command bytes in the shared OutputBuffer, sent in one USB write, and answered
 * with acknowledge bits and data bytes that land in the shared InputBuffer. The constructor calls
 * Open, which finds and prepares the chip through Get_FTDI_HANDLE and then applies the clock
 * divisor. After that, DDCCI_CMD, DDCCI_Receive, EEPROM_WriteEx and EEPROM_ReadEx compose start,
 * byte, read and stop sequences and call FTDI_Send_And_Read_ACK to flush the batch and collect the
 * reply. OutputBuffer, InputBuffer and the byte counters are instance fields reused by every call,
 * so transactions on one instance must not overlap. Failures come back as 0 or false and, while
 * debugMsg is 1, are written to a daily log file.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text;


namespace FTDI_UTILITY
{
    /// <summary>
    /// Owns one driver object plus the command and reply buffers that every transaction shares. The
    /// constructor opens the device and the finalizer closes it, so the lifetime of an instance
    /// follows the hardware handle unless Close is called directly.
    /// </summary>
    public class CUSBI2C_FTDI_232H
    {
        #region Private Constant and Type-def

        #region Private Constatnt
        private const int FT_OPEN_BY_SERIAL_NUMBER = 1;
        private const int FT_OPEN_BY_DESCRIPTION = 2;
        private const int FT_OPEN_BY_LOCATION = 4;
        private const uint FT_LIST_NUMBER_ONLY = 0x80000000;
        private const uint FT_LIST_BY_INDEX = 0x40000000;
        private const uint FT_LIST_ALL = 0x20000000;
        /// <summary>
        /// DDCCI_CMD and DDCCI_Receive OR these two flags into a single Purge call, value 3, which
        /// empties the receive and transmit queues together before a transaction is queued.
        /// </summary>
        private const int FT_PURGE_RX = 1;
        private const int FT_PURGE_TX = 2;
        private const int NO_WRITE_TYPE = 0;
        private const int BYTE_WRITE_TYPE = 1;
        private const int PAGE_WRITE_TYPE = 2;
        private const int BYTE_READ_TYPE = 1;
        private const int BLOCK_READ_TYPE = 2;
        private const int STANDARD_MODE = 1;
        private const int FAST_MODE = 2;
        private const int STRETCH_DATA_MODE = 4;

        private const int FTC_FAILED_TO_COMPLETE_COMMAND = 20;
        private const int FTC_FAILED_TO_SYNCHRONIZE_DEVICE_MPSSE = 21;
        private const int FTC_INVALID_DEVICE_NAME_INDEX = 22;
        private const int FTC_NULL_DEVICE_NAME_BUFFER_POINTER = 23;
        private const int FTC_DEVICE_NAME_BUFFER_TOO_SMALL = 24;
        private const int FTC_INVALID_DEVICE_NAME = 25;
        private const int FTC_INVALID_LOCATION_ID = 26;
        private const int FTC_DEVICE_IN_USE = 27;
        private const int FTC_TOO_MANY_DEVICES = 28;
        private const int FTC_NULL_CHANNEL_BUFFER_POINTER = 29;
        private const int FTC_CHANNEL_BUFFER_TOO_SMALL = 30;
        private const int FTC_INVALID_CHANNEL = 31;
        private const int FTC_INVALID_TIMER_VALUE = 32;
        private const int FTC_EXTERNAL_DEVICE_NOT_FOUND = 33;
        private const int FTC_INVALID_CLOCK_DIVISOR = 34;
        private const int FTC_NULL_INPUT_BUFFER_POINTER = 35;
        private const int FTC_NULL_INPUT_OUTPUT_BUFFER_POINTER = 36;
        private const int FTC_NULL_CONTROL_DATA_BUFFER_POINTER = 37;
        private const int FTC_INVALID_NUMBER_CONTROL_BYTES = 38;
        private const int FTC_CONTROL_ACKNOWLEDGE_TIMEOUT = 39;
        private const int FTC_NULL_WRITE_DATA_BUFFER_POINTER = 40;
        private const int FTC_INVALID_NUMBER_DATA_BYTES_WRITE = 41;
        private const int FTC_DATA_ACKNOWLEDGE_TIMEOUT = 42;
        private const int FTC_INVALID_WRITE_TYPE = 43;
        private const int FTC_NUMBER_BYTES_TOO_SMALL_PAGE_WRITE = 44;
        private const int FTC_NULL_PAGE_WRITE_BUFFER_POINTER = 45;
        private const int FTC_NULL_READ_DATA_BUFFER_POINTER = 46;
        private const int FTC_INVALID_NUMBER_DATA_BYTES_READ = 47;
        private const int FTC_INVALID_READ_TYPE = 48;
        private const int FTC_INVALID_COMMS_MODE = 49;
        private const int FTC_NULL_CLOSE_FINAL_STATE_BUFFER_POINTER = 50;
        private const int FTC_NULL_DLL_VERSION_BUFFER_POINTER = 51;
        private const int FTC_DLL_VERSION_BUFFER_TOO_SMALL = 52;
        private const int FTC_NULL_LANGUAGE_CODE_BUFFER_POINTER = 53;
        private const int FTC_NULL_ERROR_MESSAGE_BUFFER_POINTER = 54;
        private const int FTC_ERROR_MESSAGE_BUFFER_TOO_SMALL = 55;
        private const int FTC_INVALID_LANGUAGE_CODE = 56;
        private const int FTC_INVALID_STATUS_CODE = 57;

        /// <summary>
        /// Arguments to SetBitMode. Mode 0 resets the bit mode. Mode 2 switches the chip into
        /// MPSSE, so that later bytes are run as commands instead of being passed out as data.
        /// </summary>
        private const int MPSSE_INTERFACE_MASK = 0x00;
        private const int RESET_MPSSE_INTERFACE = 0x00;
        private const int ENABLE_MPSSE_INTERFACE = 0x02;

        private const int BIT0 = 0x01;
        private const int BIT1 = 0x02;
        private const int BIT2 = 0x04;
        private const int BIT3 = 0x08;
        private const int BIT4 = 0x10;
        private const int BIT5 = 0x20;
        private const int BIT6 = 0x40;
        private const int BIT7 = 0x80;
        /// <summary>
        /// Low-byte pin values used in the command streams follow from these bits. 0xfd clears only
        /// SDA_O, 0xfc clears SCL and SDA_O, 0xfe clears only SCL, and 0xff leaves every line high.
        /// The direction byte 0xfb makes SDA_I the only input among these bits.
        /// </summary>
        private const int SCL = BIT0;
        private const int SDA_O = BIT1;
        private const int SDA_I = BIT2;
        private const int USB_Notify = BIT0;

        /// <summary>
        /// OR-ed into the 8-bit device address as its lowest bit. For example, 0x6E | I2C_RD gives
        /// 0x6F for a read, while I2C_WR leaves the address unchanged.
        /// </summary>
        private const int I2C_WR = 0;
        private const int I2C_RD = 1;

        /// <summary>
        /// A byte opcode is followed by a two-byte length holding the count minus one, so 0x00 0x00
        /// moves exactly one byte. A bit opcode takes a single length byte, where 0x00 moves one
        /// bit.
        /// </summary>
        private const int MSB_RISING_EDGE_CLOCK_BYTE_OUT = 0x10;	// Write bytes on +ve clock with MSB first
        private const int MSB_FALLING_EDGE_CLOCK_BYTE_OUT = 0x11;	// Write bytes on -ve clock with MSB first
        private const int MSB_RISING_EDGE_CLOCK_BIT_OUT = 0x12;	// Write bits on +ve clock with MSB first
        private const int MSB_FALLING_EDGE_CLOCK_BIT_OUT = 0x13;	// Write bits on -ve clock with MSB first
        private const int MSB_RISING_EDGE_CLOCK_BYTE_IN = 0x20;	// Read bytes on +ve clock with MSB first 
        private const int MSB_FALLING_EDGE_CLOCK_BYTE_IN = 0x24;	// Read bytes on -ve clock with MSB first
        private const int MSB_RISING_EDGE_CLOCK_BIT_IN = 0x22;	// Read bits on +ve clock with MSB first
        private const int MSB_FALLING_EDGE_CLOCK_BIT_IN = 0x26;	// Read bits on -ve clock with MSB first
        private const int SET_DATA_BITS_LOW_BYTE = 0x80;	// Set Data bits LowByte
        private const int READ_DATA_BITS_LOW_BYTE = 0x81;	// Read Data bits LowByte
        private const int SET_DATA_BITS_HIGH_BYTE = 0x82;	// Set Data bits HighByte
        private const int READ_DATA_BITS_HIGH_BYTE = 0x83;	// Read Data bits HighByte
        private const int LOOPBACK_ENABLE = 0x84;	// Connect TDI to TDO for loopback
        private const int LOOPBACK_DISABLE = 0x85;	// Disconnect TDI to TDO for loopback
        private const int SET_CLK_DIVISOR = 0x86;	// Set TCK frequency
        /// <summary>
        /// Queued at the end of every acknowledge and read step. It makes the chip return the
        /// sampled bits to the host at once instead of holding them until the latency timer runs
        /// out.
        /// </summary>
        private const int SEND_ANSWER_BACK_IMMEDIATE = 0x87;	// Send answer back immediate command
        private const int DISABLE_CLK_DIVIDE_BY_5 = 0x8a;	// Disable divide 5 for 30MHz
        private const int ENABLE_CLK_DIVIDE_BY_5 = 0x8b;	// Enable divide 5 for 6MHz Clock
        private const int ENABLE_3_PHASE_DATA_CLOCKING = 0x8c;	// 3-phase data clock for I2C
        private const int DISABLE_3_PHASE_DATA_CLOCKING = 0x8d;	// Disable 3-phase data clock for I2C
        private const int ENABLE_ADAPTIVE_CLOCKING = 0x96;	// Adaptive clock for ARM Cortex-M CoreSight based cores
        private const int DISABLE_ADAPTIVE_CLOCKING = 0x97;	// Disable Adaptive clock for ARM Cortex-M CoreSight based cores

        /// <summary>
        /// The engine answers an opcode it does not know with BAD_COMMAND_RETURN followed by that
        /// opcode. Sending 0xAA should therefore return 0xFA 0xAA, and Get_FTDI_HANDLE uses this
        /// pair to confirm that commands and replies line up.
        /// </summary>
        private const int BAD_COMMAND = 0xAA; //An invalid Command
        private const int BAD_COMMAND_RETURN = 0xFA;

        private const int USB_INPUT_BUFFER_SIZE = 65536; 	// USB input buffer size of 64KB 
        private const int USB_OUTPUT_BUFFER_SIZE = 65536; 	// USB output buffer size of 64KB 

        private const int DEVICE_READ_TIMEOUT_INFINITE = 0; // Defines the read timeout period of the FTDI device as 0 seconds for Infinity. 
        private const int DEVICE_WRITE_TIMEOUT = 5000; // Defines the write timeout period of the FTDI device as 5 seconds. 

        private const int DEVICE_LATENCY_TIMER_VALUE = 8; // Defines the latency of the FTDI device as 8 milliseconds. 

        /// <summary>
        /// STOP_HOLD_SETUP_TIME is the repeat count of the last loop in I2C_Stop. The released bus
        /// is held for 50 pin-state commands before the next start can be clocked.
        /// </summary>
        private const int START_HOLD_SETUP_TIME = 50; 	/* I2C Start and Stop condition hold and setup times up to 50 times slower than the nominal I2C clock. */
        private const int STOP_HOLD_SETUP_TIME = 50; 	/* I2C Start and Stop condition hold and setup times up to 50 times slower than the nominal I2C clock. */
        private const int HOLD_SETUP_TIME = 0x00; 	//!< I2C Start and Stop condition hold and setup times at the nominal I2C clock rate. 

        private const int START_CMD_BUFFER_SIZE = 3000; // Total commands to send out for single I2C Start operation.
        private const int STOP_CMD_BUFFER_SIZE = 3000; // Total commands to send out for single I2C Stop operation.
        private const int NORMAL_CMD_BUFFER_SIZE = 3000;

        #endregion

        /// <summary>
        /// Raw clock divisors: 60 MHz / ((1 + 299) x 2) = 100 kHz.
        /// </summary>
        public enum FT_I2C_Speed
        {
            I2C_Speed_100KHz = 299,
        }

        #endregion
//---------------------------------------------------------
        #region Globle Variable

        //--------------------------------------------------
        #region Variable for LOG file
        private LogFile_utility.LogFile DEBUG = new LogFile_utility.LogFile();
        /// <summary>
        /// Built once when the instance is created. The date in the file name therefore stays fixed
        /// for the life of the object, and every line goes to the Log folder beside the executable.
        /// </summary>
        private string LogPath = System.Windows.Forms.Application.StartupPath + "\\Log\\Log_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
        /// <summary>
        /// Any value other than 1 turns off all logging here, including the per-page EEPROM dumps.
        /// </summary>
        private int debugMsg = 1;
        /// <summary>
        /// Reused for each EEPROM chunk dump and cleared before each one, so only the current chunk
        /// is ever formatted.
        /// </summary>
        private StringBuilder eepromStr = new StringBuilder();
        #endregion       

        /// <summary>
        /// Set from Get_FTDI_HANDLE's result in Open and read by callers. It is true only after
        /// every opening and setup step has passed.
        /// </summary>
        public bool OPEN_SUCCESS = false;
        
        #region Variable for IIC control
        /// <summary>
        /// Holds the raw value last used as a clock setting, not a frequency. It is 2999 after
        /// Get_FTDI_HANDLE, then whatever FT_I2C_Speed value SetI2CSpeed received. MPSSE_Settings
        /// maps it to the divisor finally sent.
        /// </summary>
        int I2C_Speed;
        /// <summary>
        /// Counters shared by every USB call. dwNumBytesToSend is the write cursor into
        /// OutputBuffer, and dwNumBytesToReply the reply bytes that the queued commands ask for.
        /// dwNumBytesRead is left by FTDI_Send_And_Read_ACK for callers that then check
        /// acknowledge bits.
        /// </summary>
        private uint dwNumBytesToRead;
        private uint dwNumBytesRead;
        private uint dwNumBytesToSend;
        private uint dwNumBytesSend;
        private uint dwNumBytesToReply;

        /// <summary>
        /// Shared reply buffer of 65535 bytes. After FTDI_Send_And_Read_ACK it holds one byte per
        /// acknowledge check and one per byte read, in the order they were queued.
        /// </summary>
        private byte[] InputBuffer = new byte[USB_INPUT_BUFFER_SIZE - 1];
        /// <summary>
        /// Shared command buffer of 327675 bytes. A start, one sent byte and a stop already take
        /// 360 + 10 + 480 = 850 bytes, and each further byte sent or read adds 10. Writing past the
        /// end throws IndexOutOfRangeException.
        /// </summary>
        private byte[] OutputBuffer = new byte[(USB_OUTPUT_BUFFER_SIZE - 1) * 5];

        /// <summary>
        /// Milliseconds FTDI_Send_And_Read_ACK waits after writing a batch before it starts polling
        /// for the reply. It is public, so callers can change it per instance.
        /// </summary>
        public int AfterWriteDelay = 40;
#endregion

        #region Variable for FTDI begin
        //Define an instance of the FTDI232H class. 
        FTD2XX_NET.FTDI tFTDI232H = null;
        //Define an instance of the FTDI32H Status class         
        FTD2XX_NET.FTDI.FT_STATUS F_STATUS;
        #endregion

        #endregion

        #region Contructor and Destructor
        /// <summary>
        /// Opening happens during construction, so creating the object already reaches for the
        /// hardware. Check OPEN_SUCCESS afterwards to learn whether an FT232H was found and
        /// prepared.
        /// </summary>
        public CUSBI2C_FTDI_232H()
        {
            Open();
        }

        /// <summary>
        /// Closes the handle when the object is collected. Calling Close directly frees the adapter
        /// at a known point instead.
        /// </summary>
        ~CUSBI2C_FTDI_232H()
        {
            Close();
        }
        #endregion

        #region Public Method

        #region Function basis
        /// <summary>
        /// Win32 Sleep, used for every fixed wait in this class. It blocks the calling thread, so a
        /// UI thread stops responding for the whole of a transfer.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern void Sleep(int dwMilliseconds);
        #endregion

        /// <summary>
        /// Order matters here. SetI2CSpeed writes the raw FT_I2C_Speed value as a divisor, then
        /// MPSSE_Settings writes the divisor mapped from that value, so MPSSE_Settings' divisor is
        /// the one in effect afterwards. MPSSE_Settings runs whether or not opening succeeded.
        /// </summary>
        public bool Open()
        {
            // Check if a device connect and MPSSE interface has be Enable           
            if (Get_FTDI_HANDLE() == 1)
                OPEN_SUCCESS = true;
            else
                OPEN_SUCCESS = false;

            //Settig the default I2C bit mode
            if (OPEN_SUCCESS)
                SetI2CSpeed(FT_I2C_Speed.I2C_Speed_100KHz);

            // When opening failed, SetI2CSpeed was skipped, so I2C_Speed still holds its earlier
            // value (0 on a fresh instance). In that case the switch in MPSSE_Settings takes its
            // default branch.
            int ClockSpeed;
            // Get I2C speed
            ClockSpeed = GetI2CSpeed();
            // Init FTDI Device Setting (USB)
            MPSSE_Settings(ClockSpeed);

            return OPEN_SUCCESS;
        }

        /// <summary>
        /// Appends one command byte at the dwNumBytesToSend cursor. Passing true first rewinds the
        /// cursor and the reply count to 0, which drops everything queued since the last write.
        /// Nothing reaches the device until a caller hands OutputBuffer and the cursor to Write.
        /// </summary>
        private void FTC_AddByteToOutputBuffer(byte dwOutputByte, bool bClearOutputBuffer) 
        {
        	if (bClearOutputBuffer)
        	{
        		dwNumBytesToSend = 0;
        		dwNumBytesToReply = 0;
        	}
         		
        	OutputBuffer[dwNumBytesToSend] = dwOutputByte;
        	dwNumBytesToSend++;
        }
        
        // Init FTDI Device Setting
        private int MPSSE_Settings(int ClockSpeed)
        {
            // Maps the stored value to the divisor actually sent: 2999 gives 1999, 299 gives 199,
            // 145 gives 99, and anything else gives 199. The 16-bit divisor goes out low byte
            // first, so 1999 (0x07CF) is sent as 0xCF then 0x07.
            int divisor;
            switch (ClockSpeed)
            {
                case 2999:
                    divisor = 1999;
                    break;
                case 299:
                    divisor = 199;
                    break;
                case 145:
                    divisor = 99;
                    break;
                default:
                    divisor = 199;
                    break;
            }

            // These setup opcodes and the loopback-off opcode go out in one write. This enables
            // three-phase data clocking, replacing the disabled setting that Get_FTDI_HANDLE made.
            FTC_AddByteToOutputBuffer(DISABLE_CLK_DIVIDE_BY_5, true);
            FTC_AddByteToOutputBuffer(DISABLE_ADAPTIVE_CLOCKING, false);
            FTC_AddByteToOutputBuffer(ENABLE_3_PHASE_DATA_CLOCKING, false);

            FTC_AddByteToOutputBuffer(0x9e, false);
            FTC_AddByteToOutputBuffer(0x07, false);
            FTC_AddByteToOutputBuffer(0x00, false);

            FTC_AddByteToOutputBuffer(LOOPBACK_DISABLE, false);

            // A failed write is only logged, and the divisor is still sent afterwards. The method
            // returns 1 in every case, so its result carries no status.
            F_STATUS = tFTDI232H.Write(OutputBuffer, dwNumBytesToSend, ref dwNumBytesSend);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR] MPSSE set command fail");
            }

            FTC_AddByteToOutputBuffer(SET_CLK_DIVISOR, true);
            FTC_AddByteToOutputBuffer((byte)(divisor & 0xff), false);
            FTC_AddByteToOutputBuffer((byte)((divisor >> 8) & 0xff), false);

            F_STATUS = tFTDI232H.Write(OutputBuffer, dwNumBytesToSend, ref dwNumBytesSend);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR] MPSSE set 0x86 command fail");
            }

            return 1;
        }

        /// <summary>
        /// Queues a start condition as repeated pin-state commands. The repetition stretches the
        /// timing inside the device instead of on the host. Its first command clears OutputBuffer,
        /// so every call begins a new batch of 360 bytes.
        /// </summary>
        private void I2C_Start()
        {
            //--Start Sequence--
            //Set data line high
            //Clock line high
            //Hold the bus for a period of time  	

            for (int i = 0; i < 100; i++)
            {
                // First loop: 100 copies of SCL high with SDA_O low. SDA falls while the clock is
                // high, which is the start edge.
                if (i == 0)
                    FTC_AddByteToOutputBuffer(SET_DATA_BITS_LOW_BYTE, true);
                else
                    FTC_AddByteToOutputBuffer(SET_DATA_BITS_LOW_BYTE, false);

                FTC_AddByteToOutputBuffer(0xfd, false);
                FTC_AddByteToOutputBuffer(0xfb, false);
            }

            // Second loop: 20 copies of both lines low. The clock drops, ready for the first data
            // bit.
            for (int i = 0; i < 20; i++)
            {
                FTC_AddByteToOutputBuffer(SET_DATA_BITS_LOW_BYTE, false);
                FTC_AddByteToOutputBuffer(0xfc, false);
                FTC_AddByteToOutputBuffer(0xfb, false);
            }
        }

        /// <summary>
        /// Queues a stop without clearing the buffer. It sends 10 copies of both lines low, then
        /// 100 of SCL high with SDA_O low, then 50 of both high, so SDA rises while SCL is high.
        /// Together these add 480 bytes.
        /// </summary>
        private void I2C_Stop()
        {
            //----Stop Sequence----
            //Set data line low
            //Clock line high
            //Hold the bus for a period of time
            //Release both lines           		
            for (int i = 0; i < 10; i++)
            {
                FTC_AddByteToOutputBuffer(SET_DATA_BITS_LOW_BYTE, false);
                FTC_AddByteToOutputBuffer(0xfc, false);
                FTC_AddByteToOutputBuffer(0xfb, false);
            }

            for (int i = 0; i < 100; i++)
            {
                FTC_AddByteToOutputBuffer(SET_DATA_BITS_LOW_BYTE, false);
                FTC_AddByteToOutputBuffer(0xfd, false);
                FTC_AddByteToOutputBuffer(0xfb, false);
            }

            for (int i = 0; i < STOP_HOLD_SETUP_TIME; i++)
            {
                FTC_AddByteToOutputBuffer(SET_DATA_BITS_LOW_BYTE, false);
                FTC_AddByteToOutputBuffer(0xff, false);
                FTC_AddByteToOutputBuffer(0xfb, false);
            }
        }

        /// <summary>
        /// Queues one byte clocked out MSB first on the falling edge. It then sets SCL low and
        /// SDA_O high to release the data line, and clocks in one bit on the rising edge. That bit
        /// is the target's acknowledge and comes back as one reply byte; callers treat bit 0 clear
        /// as acknowledged.
        /// </summary>
        private void I2C_Send_Byte_And_Check_ACK(byte value)
        {
            FTC_AddByteToOutputBuffer(MSB_FALLING_EDGE_CLOCK_BYTE_OUT, false);
            FTC_AddByteToOutputBuffer(0x00, false);
            FTC_AddByteToOutputBuffer(0x00, false);
            FTC_AddByteToOutputBuffer(value, false);
            // Change Direction for Get ACK
            FTC_AddByteToOutputBuffer(SET_DATA_BITS_LOW_BYTE, false);	//command for set data bits low byte
            FTC_AddByteToOutputBuffer(0xfe, false);	//SDA as output
            FTC_AddByteToOutputBuffer(0xfb, false);

            // The single sampled bit becomes one byte in the reply. Because of this, each call
            // adds exactly one byte to what FTDI_Send_And_Read_ACK will read.
            FTC_AddByteToOutputBuffer(MSB_RISING_EDGE_CLOCK_BIT_IN, false);//command for read bits byte on rising clock edge
            FTC_AddByteToOutputBuffer(0x00, false);//length of 0x00,means 1 bit
            FTC_AddByteToOutputBuffer(SEND_ANSWER_BACK_IMMEDIATE, false);
            dwNumBytesToReply++;
        }


        /// <summary>
        /// Repeats the single-byte sequence for each element, 10 command bytes apiece, so n bytes
        /// yield n acknowledge reply bytes in send order. Acknowledges are checked only after the
        /// whole batch returns, so every byte is clocked out even if an earlier one was refused.
        /// </summary>
        private void I2C_Send_Muliti_Byte_And_Check_ACK(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                FTC_AddByteToOutputBuffer(MSB_FALLING_EDGE_CLOCK_BYTE_OUT, false);
                FTC_AddByteToOutputBuffer(0x00, false);
                FTC_AddByteToOutputBuffer(0x00, false);
                FTC_AddByteToOutputBuffer(data[i], false);

                FTC_AddByteToOutputBuffer(SET_DATA_BITS_LOW_BYTE, false);	//command for set data bits low byte
                FTC_AddByteToOutputBuffer(0xfe, false);	//SDA as output
                FTC_AddByteToOutputBuffer(0xfb, false);

                FTC_AddByteToOutputBuffer(MSB_RISING_EDGE_CLOCK_BIT_IN, false);//command for read bits byte on rising clock edge
                FTC_AddByteToOutputBuffer(0x00, false);//length of 0x00,means 1 bit
                FTC_AddByteToOutputBuffer(SEND_ANSWER_BACK_IMMEDIATE, false);
            }
            dwNumBytesToReply += (uint)data.Length;
        }

        /// <summary>
        /// Flushes the queued batch in one Write, then waits AfterWriteDelay ms. It polls up to 500
        /// times, 1 ms apart, for a first reply byte, then reads the whole reply of
        /// dwNumBytesToReply bytes into InputBuffer, waiting, with the infinite read timeout, for
        /// those still on their way. With the default delay the wait for the first byte runs from
        /// about 40 to about 540 ms. Returns 1 when the whole reply was read.
        /// </summary>
        private int FTDI_Send_And_Read_ACK()
        {
            int loopCount = 0;

            F_STATUS = tFTDI232H.Write(OutputBuffer, dwNumBytesToSend, ref dwNumBytesSend);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR] Send I2C_Start,I2C_Send_Muliti_Byte_And_Check_ACK, I2C_STOP command fail");
                return 0;
            }

            Sleep(AfterWriteDelay);

            loopCount = 0;
            F_STATUS = tFTDI232H.GetRxBytesAvailable(ref dwNumBytesToRead);
            // Polling stops at the first nonzero count, a driver error, or after 500 tries.
            while ((dwNumBytesToRead < 1) && (F_STATUS == FTD2XX_NET.FTDI.FT_STATUS.FT_OK) && (loopCount < 500))
            {
                F_STATUS = tFTDI232H.GetRxBytesAvailable(ref dwNumBytesToRead);
                loopCount++;
                Sleep(1);
            }

            if ((F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) || (dwNumBytesToRead < 1))
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR] Get Rx Bytes Available fail in FTDI_Send_And_Read_ACK()");
                return 0;
            }

            // Reads the count the batch asks for, and leaves that number in dwNumBytesRead for the
            // caller's acknowledge checks.
            F_STATUS = tFTDI232H.Read(InputBuffer, dwNumBytesToReply, ref dwNumBytesRead);
            if ((F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) || (dwNumBytesRead < dwNumBytesToReply))
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR] Send command and no ack feedback.");
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Queues DataLength reads. Each is one byte clocked in on the rising edge, followed by one
        /// bit clocked out on the falling edge. Every read returns one reply byte, and a DataLength
        /// of 0 queues nothing.
        /// </summary>
        private void I2C_Read_Bytes_Send_NACK(int DataLength)
        {
            int i;

            for (i = 0; i < DataLength; i++)
            {
                //Read a byte from device

                FTC_AddByteToOutputBuffer(MSB_RISING_EDGE_CLOCK_BYTE_IN, false);
                FTC_AddByteToOutputBuffer(0x00, false);
                FTC_AddByteToOutputBuffer(0x00, false);

                // The acknowledge bit is the MSB of the data byte. Sending 0x00 acknowledges every
                // byte except the last; sending 0xff on the last byte leaves SDA high, telling the
                // target to stop sending.
                FTC_AddByteToOutputBuffer(MSB_FALLING_EDGE_CLOCK_BIT_OUT, false);//command for write bits on falling clock edge
                FTC_AddByteToOutputBuffer(0x00, false);
                if (i < DataLength - 1)
                    FTC_AddByteToOutputBuffer(0x00, false);
                else
                    FTC_AddByteToOutputBuffer(0xff, false);

                // Puts SCL low and SDA_O high, leaving the data line free for the target to drive
                // the next byte.
                FTC_AddByteToOutputBuffer(SET_DATA_BITS_LOW_BYTE, false);	//command for set data bits low byte
                FTC_AddByteToOutputBuffer(0xfe, false);	//SDA as output
                FTC_AddByteToOutputBuffer(0xfb, false);

                FTC_AddByteToOutputBuffer(SEND_ANSWER_BACK_IMMEDIATE, false);
            }
            dwNumBytesToReply += (uint)DataLength;
        }

        /// <summary>
        /// Initial the I2C FTDI232H device and set the device open status, the name of the device which will be openned is :  FT232H device
        /// </summary>
        /// <returns>1 success, 0 fail</returns>
        private int Get_FTDI_HANDLE()
        {
            // Creates the driver object and picks an FT232H from the device list. It then opens
            // and resets it, drains stale input, sets timeouts and latency, and resets then
            // enables MPSSE. Next it checks command alignment with the bad-command echo in
            // loopback, and finally sets pins and a first divisor. Any failed step logs and
            // returns 0, and the device may already be open at that point.
            int i;
            uint DeviceIndex = 0;
            uint SelectDeviceLocID = 0;
            string deviceInfo = "";
            bool bDeviceFound = false;

            // Create new instance of the FTDI device class, closing the one an earlier Open held
            if (tFTDI232H != null)
                Close();
            tFTDI232H = new FTD2XX_NET.FTDI();
            // Room for 15 entries. Slots the list does not fill stay null, and the loop skips
            // them.
            FTD2XX_NET.FTDI.FT_DEVICE_INFO_NODE[] device_list = new FTD2XX_NET.FTDI.FT_DEVICE_INFO_NODE[15];

            // Enumerate Devices
            F_STATUS = tFTDI232H.GetDeviceList(device_list);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR] Get FTDI device fail.");
                return 0;
            }

            bDeviceFound = false;
            for (i = 0; i < device_list.Length; i++)
            {
                if (device_list[i] == null)
                    continue;

                if (debugMsg == 1)
                {
                    deviceInfo += "[Device] Description:" + device_list[i].Description.ToString() + "\t";
                    deviceInfo += "[Device] Flags:" + device_list[i].Flags.ToString() + "\t";
                    deviceInfo += "[Device] ID:" + device_list[i].ID.ToString() + "\t";
                    deviceInfo += "[Device] LocID:" + device_list[i].LocId.ToString() + "\t";
                    deviceInfo += "[Device] SerialNumber:" + device_list[i].SerialNumber.ToString() + "\t";
                    deviceInfo += "[Device] Type:\t" + device_list[i].Type.ToString() + "\t";
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t" + deviceInfo);
                }

                // Each match overwrites the previous one. With several FT232H adapters attached,
                // the last one listed is opened, chosen by its location ID.
                if (device_list[i].Type == FTD2XX_NET.FTDI.FT_DEVICE.FT_DEVICE_232H) // Get The Index FT232
                {
                    DeviceIndex = Convert.ToUInt32(i);
                    SelectDeviceLocID = device_list[i].LocId;
                    bDeviceFound = true;
                }
            }

            if (!bDeviceFound)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Not find FT232H device.");
                return 0;
            }

            // Open Selected Device By Location
            F_STATUS = tFTDI232H.OpenByLocation(SelectDeviceLocID);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Open by location fail.");
                return 0;
            }

            // Reset the USB device 
            F_STATUS = tFTDI232H.ResetDevice();
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Reset USB device fail.");
                return 0;
            }

            // Check Device Status
            F_STATUS = tFTDI232H.GetRxBytesAvailable(ref dwNumBytesToRead);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Get the number of bytes in the USB input buffer fail.");
                return 0;
            }

            // Any bytes left from earlier use are read and thrown away, so they cannot be mistaken
            // for the sync echo.
            if (dwNumBytesToRead != 0)
                tFTDI232H.Read(InputBuffer, dwNumBytesToRead, ref dwNumBytesRead);

            // Disable event and error characters
            F_STATUS = tFTDI232H.SetCharacters(0, false, 0, false);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Set Device Special Characters fail.");
                return 0;
            }

            // Set the read timeout to infinite and the write timeout to 5 seconds
            F_STATUS = tFTDI232H.SetTimeouts(DEVICE_READ_TIMEOUT_INFINITE, DEVICE_WRITE_TIMEOUT);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Set Read Write Device Timeouts fail.");
                return 0;
            }

            // Set the latency time of the FTDI device to 8 ms
            F_STATUS = tFTDI232H.SetLatency(DEVICE_LATENCY_TIMER_VALUE);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Set Device Latency Timer fail.");
                return 0;
            }

            // Rest MPSSE interface to protect from bad data/state
            F_STATUS = tFTDI232H.SetBitMode(MPSSE_INTERFACE_MASK, RESET_MPSSE_INTERFACE);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Rest MPSSE interface fail.");
                return 0;
            }

            // Enable the MPSSE interface
            F_STATUS = tFTDI232H.SetBitMode(MPSSE_INTERFACE_MASK, ENABLE_MPSSE_INTERFACE);
            // The 50 ms pause comes before the status is examined, and it always takes place
            // before the first command is sent in MPSSE mode.
            Sleep(50);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Enable MPSSE interface fail.");
                return 0;
            }

            // Enable internal loop-back
            FTC_AddByteToOutputBuffer(LOOPBACK_ENABLE, true);

            // With loopback on, the test command that follows stays inside the chip and never
            // reaches the I2C pins.
            F_STATUS = tFTDI232H.Write(OutputBuffer, dwNumBytesToSend, ref dwNumBytesSend);

            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Enable internal loop-back write command fail.");
                return 0;
            }

            F_STATUS = tFTDI232H.GetRxBytesAvailable(ref dwNumBytesToRead);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Check revice buffer fail.");
                return 0;
            }

            // Synchronize the MPSSE interface by sending bad command 
            FTC_AddByteToOutputBuffer(BAD_COMMAND, true);

            F_STATUS = tFTDI232H.Write(OutputBuffer, dwNumBytesToSend, ref dwNumBytesSend);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Synchronize MPSSE by send Bad command fail.");
                return 0;
            }

            // Waits for the echo with no pause and no iteration limit. It ends only when bytes
            // arrive or the driver reports an error.
            do
            {
                F_STATUS = tFTDI232H.GetRxBytesAvailable(ref dwNumBytesToRead);
                if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                {
                    if (debugMsg == 1)
                        DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Get Rx Bytes Available in Synchronize MPSSE by send Bad command fail" + "\tdwNumBytesToRead = " + dwNumBytesToRead.ToString());
                }
            } while ((F_STATUS == FTD2XX_NET.FTDI.FT_STATUS.FT_OK) && (dwNumBytesToRead == 0)); // Wait for the response from the device

            F_STATUS = tFTDI232H.Read(InputBuffer, dwNumBytesToRead, ref dwNumBytesRead);  // Read the response from the device
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Synchronize MPSSE Interfacee read fail");
                return 0;
            }

            // Check the response from the device
            for (i = 0; i < (dwNumBytesToRead - 1); i++)
            {
                // Accepts only when the first two reply bytes are 0xFA 0xAA. Any other first pair
                // returns 0 at once. A one-byte reply skips the loop entirely and passes.
                if ((InputBuffer[i] == BAD_COMMAND_RETURN) && (InputBuffer[i + 1] == BAD_COMMAND))
                {
                    break;
                }
                else
                {
                    if (debugMsg == 1)
                    {
                        DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]InputBuffer[" + i.ToString() + "]is not BAD_COMMAND_RETURN");
                        DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]InputBuffer[" + i.ToString() + "+1]is not BAD_COMMAND");
                    }
                    return 0;
                }
            }

            // Disable internal loop-back
            FTC_AddByteToOutputBuffer(LOOPBACK_DISABLE, true);

            F_STATUS = tFTDI232H.Write(OutputBuffer, dwNumBytesToSend, ref dwNumBytesSend);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Disable internal loop-back write command fail");
                return 0;
            }

            // Check the receive buffer - it should be empty
            F_STATUS = tFTDI232H.GetRxBytesAvailable(ref dwNumBytesToRead);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Check receive buffer fail in 1-9 bottom");
                return 0;
            }

            /* Init DataInOut Clock Frequency  */
            FTC_AddByteToOutputBuffer(DISABLE_CLK_DIVIDE_BY_5, true);
            FTC_AddByteToOutputBuffer(DISABLE_ADAPTIVE_CLOCKING, false);
            FTC_AddByteToOutputBuffer(DISABLE_3_PHASE_DATA_CLOCKING, false);

            // This write sends divide-by-5 off, adaptive clocking off and three-phase clocking
            // off. MPSSE_Settings turns three-phase clocking back on later.
            F_STATUS = tFTDI232H.Write(OutputBuffer, dwNumBytesToSend, ref dwNumBytesSend);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Init DataInOut Clock Frequency write command fail");
                return 0;
            }

            // Initial pins. Low byte value 0x03 with direction 0x03 drives SCL and SDA_O high as
            // outputs and leaves SDA_I as an input, which is an idle bus. High byte direction 0x01
            // makes only its bit 0 an output, driven low by value 0xFE.
            FTC_AddByteToOutputBuffer(SET_DATA_BITS_LOW_BYTE, true);
            FTC_AddByteToOutputBuffer(0x03, false);
            FTC_AddByteToOutputBuffer(0x03, false);

            FTC_AddByteToOutputBuffer(SET_DATA_BITS_HIGH_BYTE, false);
            FTC_AddByteToOutputBuffer(0xFE, false);
            FTC_AddByteToOutputBuffer(0x01, false);

            F_STATUS = tFTDI232H.Write(OutputBuffer, dwNumBytesToSend, ref dwNumBytesSend);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Init DataInOut Clock Frequency waveform fail");
                return 0;
            }

            // Divisor 2999 goes out as 0xB7 then 0x0B. Open replaces it afterwards through
            // SetI2CSpeed and MPSSE_Settings.
            I2C_Speed = 2999;
            FTC_AddByteToOutputBuffer(SET_CLK_DIVISOR, true);
            FTC_AddByteToOutputBuffer((byte)(I2C_Speed & 0xff), false);
            FTC_AddByteToOutputBuffer((byte)((I2C_Speed >> 8) & 0xff), false);

            F_STATUS = tFTDI232H.Write(OutputBuffer, dwNumBytesToSend, ref dwNumBytesSend);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Set CLK divisor fail");
                return 0;
            }

            // Pauses 20 ms, then drains whatever the setup produced, so the first transaction's
            // reply starts from an empty queue.
            Sleep(20);// Wait some time
            F_STATUS = tFTDI232H.GetRxBytesAvailable(ref dwNumBytesToRead); // Check receive buffer          
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Get the number of bytes in the Empty Device input buffer fail");
                return 0;
            }

            if (dwNumBytesToRead != 0)
                F_STATUS = tFTDI232H.Read(InputBuffer, dwNumBytesToRead, ref dwNumBytesRead);   // Empty the USB input buffer

            // When nothing was read, F_STATUS still holds the GetRxBytesAvailable result. A
            // failure at this point is only logged, and setup continues.
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Read InputBuffer fail");
            }

            // This repeats the earlier setting. Failure is only logged.
            F_STATUS = tFTDI232H.SetTimeouts(DEVICE_READ_TIMEOUT_INFINITE, DEVICE_WRITE_TIMEOUT);       //Set Read timeout to infinite and Write timeout to 5 seconds
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Set read/write(0/5000) timeouts fail");
            }

            OPEN_SUCCESS = true;

            return 1;
        }

        private int Send_Bad_Command()
        {
            // Clears the buffer and sends only BAD_COMMAND. The 0xFA 0xAA answer is not read here;
            // DDCCI_CMD purges right after, which drops it.
            FTC_AddByteToOutputBuffer(BAD_COMMAND, true);
            F_STATUS = tFTDI232H.Write(OutputBuffer, dwNumBytesToSend, ref dwNumBytesSend);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Send BAD_COMMAND fail");
                return 0;
            }

            return 1;
        }

        #endregion

        #region Set Parameter
        public int SetI2CSpeed(FT_I2C_Speed pI2CSpeed)
        {
            // Stores the enum's integer and writes it directly as the 16-bit divisor, low byte
            // first, then pauses 20 ms. On a failed write, 0 is returned with I2C_Speed already
            // updated.
            I2C_Speed = (int)pI2CSpeed;

            FTC_AddByteToOutputBuffer(SET_CLK_DIVISOR, true);
            FTC_AddByteToOutputBuffer((byte)(I2C_Speed & 0xff), false);
            FTC_AddByteToOutputBuffer((byte)((I2C_Speed >> 8) & 0xff), false);

            F_STATUS = tFTDI232H.Write(OutputBuffer, dwNumBytesToSend, ref dwNumBytesSend);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                if (debugMsg == 1)
                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t[ERROR]Set I2C Speed command fail");
                return 0;
            }

            Sleep(20);

            return 1;
        }

        /// <summary>
        /// Returns the stored divisor-style value, not a converted or measured bus frequency.
        /// </summary>
        public int GetI2CSpeed()
        {
            return I2C_Speed;
        }

        #endregion

        #region Function items

        public void Close()
        {
            // Closes only while the driver reports the handle open, so a second call does nothing.
            // The constructor has already created tFTDI232H through Get_FTDI_HANDLE.
            if (tFTDI232H.IsOpen)
            {
                tFTDI232H.Close();
            }
        }

        /// <summary>
        /// Frames CMD as a monitor command and writes it in one I2C transaction. For example, CMD
        /// {0x01, 0x10} gives 0x6E 0x51 0x82 0x01 0x10 followed by checksum 0xAC. Returns 1 only
        /// when the transfer succeeds and every acknowledge byte has bit 0 clear.
        /// </summary>
        public int DDCCI_CMD(byte[] CMD)
        {
            int ret = 0;
            int badCmdRet;

            //Construct the entire command
            byte[] tempCMD = new byte[4 + CMD.Length];
            byte checksum = 0;

            tempCMD[0] = 0x6E;
            tempCMD[1] = 0x51;
            // The length byte is 0x80 plus the payload count. A 128-byte payload would wrap this
            // byte cast to 0x00.
            tempCMD[2] = (byte)(0x80 + CMD.Length);

            for (int i = 0; i < CMD.Length; i++)
                tempCMD[3 + i] = CMD[i];

            // The XOR runs over every slot except the last, including the 0x6E address. Traced:
            // 0x6E^0x51=0x3F, ^0x82=0xBD, ^0x01=0xBC, ^0x10=0xAC, and the result fills the last
            // slot.
            for (int i = 0; i < tempCMD.Length - 1; i++)
                checksum = (byte)(checksum ^ tempCMD[i]);

            tempCMD[3 + CMD.Length] = checksum;

            // The bad command goes out first, and Purge then empties both queues. This drops its
            // echo and any stale bytes before the transaction starts.
            badCmdRet = Send_Bad_Command();
            if (badCmdRet == 0)
                return 0;

            F_STATUS = tFTDI232H.Purge(FT_PURGE_RX | FT_PURGE_TX);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                return 0;

            // I2C_Start clears the buffer, so the batch holds only this start, the framed bytes
            // with their acknowledge reads, and the stop.
            I2C_Start();
            I2C_Send_Muliti_Byte_And_Check_ACK(tempCMD);
            I2C_Stop();

            ret = FTDI_Send_And_Read_ACK();
            if (ret == 0)
                return 0;

            bool check = true;
            // One acknowledge byte is expected per framed byte. A set bit 0 in any returned byte
            // means a refused byte, and the call fails.
            for (int cnt = 0; cnt < dwNumBytesRead; cnt++)
            {
                check &= ((InputBuffer[cnt] & 0x01) == 0);
            }
            if (!check)
                return 0;

            return 1;
        }

        /// <returns> 0 fail, 1 success</returns>
        public int DDCCI_Receive(out byte[] ReadBuffer, int DataLength)
        {
            // Reads DataLength bytes from address 0x6E in a single read transaction, using address
            // byte 0x6F. DataLength + 1 must fit in InputBuffer.
            int ret = 0;
            byte DeviceAddr = 0x6E; // Customizatble
            ReadBuffer = new byte[DataLength];
            byte ReadAddr = (byte)(DeviceAddr | I2C_RD);

            F_STATUS = tFTDI232H.Purge(FT_PURGE_RX | FT_PURGE_TX);
            if (F_STATUS != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                return 0;

            I2C_Start();
            I2C_Send_Byte_And_Check_ACK(ReadAddr);

            I2C_Read_Bytes_Send_NACK(DataLength);
            I2C_Stop();

            ret = FTDI_Send_And_Read_ACK();
            // The first reply byte is the address acknowledge, so data starts at InputBuffer[1].
            // For DataLength 5 the reply holds 6 bytes, and elements 1 through 5 are copied.
            for (int i = 0; i < DataLength; i++)
                ReadBuffer[i] = InputBuffer[i + 1];

            if (ret == 0 || (InputBuffer[0] & 0x01) != 0)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }


        #region EEPROM Basis
        /// <summary>
        /// Byte-address form. It queues the device write address and the start address, then
        /// another start, the read address and Length reads, and copies Length bytes starting at
        /// InputBuffer[1].
        /// </summary>
        private int EEPROM_IIC_Read(byte DeviceAddr, byte StartAddr, int Length, ref byte[] ReadArray)
        {
            int ret = 0;
            int badCmdRet;

            badCmdRet = Send_Bad_Command();
            tFTDI232H.Purge(FT_PURGE_RX | FT_PURGE_TX);
            I2C_Start();
            byte WriteAddr = (byte)(DeviceAddr | I2C_WR);

            I2C_Send_Byte_And_Check_ACK(WriteAddr);
            I2C_Send_Byte_And_Check_ACK(StartAddr);
            I2C_Stop();

            // I2C_Start clears OutputBuffer on its first step, so the address phase is sent
            // before the second start condition.
            ret = FTDI_Send_And_Read_ACK();
            if (ret == 0 || ((InputBuffer[0] | InputBuffer[1]) & 0x01) != 0)
                return 0;

            I2C_Start();
            byte ReadAddr = (byte)(DeviceAddr | I2C_RD);
            I2C_Send_Byte_And_Check_ACK(ReadAddr);

            I2C_Read_Bytes_Send_NACK(Length);

            I2C_Stop();

            ret = FTDI_Send_And_Read_ACK();
            for (int i = 0; i < Length; i++)
                ReadArray[i] = InputBuffer[i + 1];

            if (ret == 0 || (InputBuffer[0] & 0x01) != 0)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Byte-address write. It sends the write address, the one-byte start address and every
        /// element of WriteArray in one transaction, then requires every acknowledge bit clear.
        /// </summary>
        private int EEPROM_IIC_Write(byte DeviceAddr, byte StartAddr, int Length, ref byte[] WriteArray)
        {
            int ret = 0;
            int badCmdRet;

            badCmdRet = Send_Bad_Command();
            byte WriteAddr = (byte)(DeviceAddr | I2C_WR);

            // WriteArray.Length decides how many data bytes follow the two header bytes.
            byte[] tempCMD = new byte[2 + WriteArray.Length];

            for (int i = 0; i < tempCMD.Length; i++)
            {
                if (i == 0)
                    tempCMD[i] = WriteAddr;
                else if (i == 1)
                    tempCMD[i] = StartAddr;
                else
                    tempCMD[i] = WriteArray[i - 2];
            }

            I2C_Start();
            I2C_Send_Muliti_Byte_And_Check_ACK(tempCMD);
            I2C_Stop();

            ret = FTDI_Send_And_Read_ACK();
            if (ret == 0)
                return 0;

            bool check = true;
            for (uint cnt = 0; cnt < dwNumBytesRead; cnt++)
            {
                check &= ((InputBuffer[cnt] & 0x01) == 0);
            }
            if (!check)
                return 0;

            return 1;
        }
        #endregion

        #region EEPROM Combine
        private int EEPROM_IIC_Read(byte DeviceAddr, int StartAddr, int Length, ref byte[] ReadArray)
        {
            int ret = 0;
            int badCmdRet;

            badCmdRet = Send_Bad_Command();
            tFTDI232H.Purge(FT_PURGE_RX | FT_PURGE_TX);

            byte[] tempCMD = new byte[3];
            // The caller's DeviceAddr is replaced here, so this form always targets 0xA0-based
            // addresses.
            DeviceAddr = 0xA0;

            // Address bits 16 and 17 move into bits 1 and 2 of the device byte, and & 0xFE forces
            // write direction. For example, StartAddr 0x12345 gives 0xA2, 0x23, 0x45.
            tempCMD[0] = (byte)((DeviceAddr + (((StartAddr & 0x30000) >> 15)) & 0xFE));
            tempCMD[1] = (byte)((StartAddr & 0xFF00) >> 8);
            tempCMD[2] = (byte)(StartAddr & 0xFF);

            // The first transaction only sets the chip's address pointer and ends with a stop. The
            // second, after the next I2C_Start, reads from that pointer, in the same block.
            I2C_Start();
            I2C_Send_Muliti_Byte_And_Check_ACK(tempCMD);

            I2C_Stop();

            ret = FTDI_Send_And_Read_ACK();
            if (ret == 0 || ((InputBuffer[0] | InputBuffer[1] | InputBuffer[2]) & 0x01) != 0)
                return 0;

            I2C_Start();
            byte ReadAddr = (byte)(tempCMD[0] | I2C_RD);
            I2C_Send_Byte_And_Check_ACK(ReadAddr);

            I2C_Read_Bytes_Send_NACK(Length);

            I2C_Stop();

            // The reply holds the read-address acknowledge and then Length data bytes, hence the
            // offset of 1.
            ret = FTDI_Send_And_Read_ACK();
            for (int i = 0; i < Length; i++)
                ReadArray[i] = InputBuffer[i + 1];

            if (ret == 0 || (InputBuffer[0] & 0x01) != 0)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        private int EEPROM_IIC_Write(byte DeviceAddr, int StartAddr, int ArrayLength, ref byte[] WriteArray)
        {

            int ret = 0;

            byte[] EEPROM = new byte[3];
            // As in the read form, the device byte is always built from 0xA0.
            DeviceAddr = 0xA0;

            // OR-ing I2C_WR adds nothing because it is 0. For example, StartAddr 0x200 gives the
            // header 0xA0, 0x02, 0x00.
            EEPROM[0] = (byte)((DeviceAddr + (((StartAddr & 0x30000) >> 15))) | I2C_WR);
            EEPROM[1] = (byte)((StartAddr & 0xFF00) >> 8);
            EEPROM[2] = (byte)(StartAddr & 0xFF);

            int i;
            byte[] tempCMD = new byte[EEPROM.Length + WriteArray.Length];
            for (i = 0; i < tempCMD.Length; i++)
            {
                if (i < EEPROM.Length)
                    tempCMD[i] = EEPROM[i];
                else
                    tempCMD[i] = WriteArray[i - EEPROM.Length];
            }

            I2C_Start();
            I2C_Send_Muliti_Byte_And_Check_ACK(tempCMD);
            I2C_Stop();

            ret = FTDI_Send_And_Read_ACK();
            if (ret == 0)
                return 0;

            // A full transfer returns 3 + WriteArray.Length acknowledge bytes, and any with bit 0
            // set fails the write.
            bool check = true;
            for (i = 0; i < dwNumBytesRead; i++)
            {
                check &= ((InputBuffer[i] & 0x01) == 0);
            }
            if (!check)
                return 0;

            return 1;
        }

        /// <summary>
        /// Splits pCmd into chunks that never cross a 256-byte page boundary and writes each
        /// through the int-address EEPROM_IIC_Write. The byte count comes from pCmd.Length. Returns
        /// true when every chunk was written and acknowledged.
        /// </summary>
        public bool EEPROM_WriteEx(byte pDEVAdd, int pWORDAdd, ref byte[] pCmd, int dwNumDataBytesToWrite)
        {
            int eeprom_PageSize = 256;
            int OffSetAdd = 0;
            int WriteNum;

            int retDataLen;

            retDataLen = pCmd.Length;

            //Alignment 
            int remainder = eeprom_PageSize - pWORDAdd % eeprom_PageSize;
            int PackageCnt = 0;

            // For a non-negative address, remainder lies between 1 and 256, so one chunk is always
            // counted. With an empty pCmd that chunk has length 0, and only the address header is
            // sent.
            if (remainder > 0)
                PackageCnt = 1;

            if (retDataLen > remainder)
                PackageCnt += (int)Math.Ceiling((decimal)(retDataLen - remainder) / (decimal)eeprom_PageSize);

            int tempAdd = pWORDAdd;

            // The first chunk is limited by both the data left and the room in the start page.
            int tempLength = Math.Min(retDataLen, remainder);

            int cnt = 0;
            bool bWriteOK = true;

            if (debugMsg == 1)
            {
                DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t============Write EEPROM  Start============");
            }

            while (PackageCnt > 0)
            {
                byte[] data = new byte[tempLength];

                for (int i = 0; i < tempLength; i++)
                    data[i] = pCmd[OffSetAdd + i];

                WriteNum = EEPROM_IIC_Write(pDEVAdd, tempAdd, data.Length, ref data);
                bWriteOK &= (WriteNum == 1);

                if (debugMsg == 1)
                {
                    // Logs the device byte, the chunk address (at least two hex digits) and the
                    // chunk bytes, 16 per line.
                    string mess = "0x" + pDEVAdd.ToString("X2");
                    string mess1 = "0x" + tempAdd.ToString("X2");

                    eepromStr.Clear();
                    int ccnt = 0;

                    for (int i = 0; i < data.Length; i++)
                    {
                        eepromStr.Append("0x" + data[i].ToString("X2").ToUpper() + "\t");
                        ccnt++;
                        if (ccnt % 16 == 0)
                        {
                            eepromStr.Append("\n\t\t");
                            ccnt = 0;
                        }
                    }

                    DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\tEEPROM Info:\t" + mess + "\t" + mess1 + "\n\t\t" + eepromStr.ToString());
                }

                cnt++;
                retDataLen -= tempLength;
                OffSetAdd += tempLength;
                // The next address follows the bytes already sent. After the first chunk it is
                // page-aligned, so later chunks fill whole pages until the tail.
                tempAdd = pWORDAdd + OffSetAdd;

                // Only the last chunk can be shorter than a page.
                if (retDataLen > eeprom_PageSize)
                    tempLength = eeprom_PageSize;
                else
                    tempLength = retDataLen;

                PackageCnt--;

                // A 75 ms pause follows every chunk, including the last, so N chunks take at least
                // 75·N ms.
                Sleep(75);
            }

            if (debugMsg == 1)
            {
                DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t============Write EEPROM  End============");
            }

            return bWriteOK;
        }

        public bool EEPROM_ReadEx(byte pDEVAdd, int Add, int dwNumDataBytesToRead, out byte[] pReadbuffer)
        {
            // Allocated here with dwNumDataBytesToRead bytes and handed back even when the read
            // fails.
            pReadbuffer = new byte[dwNumDataBytesToRead];

            if (debugMsg == 1)
            {
                DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t============Read EEPROM  Start============");
            }
            // Reads the whole range in one transaction through the int-address EEPROM_IIC_Read,
            // with no page splitting.
            int wFlag = EEPROM_IIC_Read(pDEVAdd, Add, dwNumDataBytesToRead, ref pReadbuffer);

            if (debugMsg == 1)
            {
                DEBUG.WriteTextFile(LogPath, DateTime.Now.ToString("HH:mm:ss") + "\t============Read EEPROM  End============");
            }
            return (wFlag == 1);
        }
        #endregion

        #endregion
    }
}
