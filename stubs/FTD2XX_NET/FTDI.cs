/*
 * Stand-in for FTDI's managed driver FTD2XX_NET, which no package registry serves. It holds only the
 * members that CUSBI2C_FTDI_232H calls. Behind them is a simulated FT232H: its device list holds one
 * FT232H, Write runs the MPSSE commands queued in the buffer, the bytes they answer wait for
 * GetRxBytesAvailable and Read, and Purge drops them. Each answered byte arrives once the bits before
 * it have been clocked at the rate the clock divisor sets. The chip's I2C bus carries a 24-series
 * EEPROM at 0xA0 and a DDC/CI display at 0x6E (I2CBus.cs).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
        }

        public enum FT_DEVICE
        {
            FT_DEVICE_232H,
        }

        public class FT_DEVICE_INFO_NODE
        {
            public uint Flags;
            public FT_DEVICE Type;
            public uint ID;
            public uint LocId;
            public string SerialNumber;
            public string Description;
        }

        private const uint SIMULATED_LOCATION = 0x0121;

        // One adapter is plugged in, so every driver object reaches the same bus and what it holds.
        private static readonly I2CBus Bus = new I2CBus();

        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        // Each answered byte with the time, in ms on Clock, at which it arrives.
        private readonly Queue<KeyValuePair<double, byte>> rxQueue = new Queue<KeyValuePair<double, byte>>();
        private double bitTime;
        private double busFreeAt;

        public bool IsOpen { get; private set; }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            devicelist[0] = new FT_DEVICE_INFO_NODE
            {
                Type = FT_DEVICE.FT_DEVICE_232H,
                ID = 0x04036014,
                LocId = SIMULATED_LOCATION,
                SerialNumber = "SIM232H1",
                Description = "Simulated FT232H",
            };
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenByLocation(uint location)
        {
            if (location != SIMULATED_LOCATION)
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            IsOpen = true;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            IsOpen = false;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS ResetDevice()
        {
            return Purge(1);
        }

        public FT_STATUS Purge(uint purgemask)
        {
            if ((purgemask & 1) != 0)
                rxQueue.Clear();
            return Status();
        }

        public FT_STATUS SetCharacters(byte eventChar, bool eventCharEnable, byte errorChar, bool errorCharEnable)
        {
            return Status();
        }

        public FT_STATUS SetTimeouts(uint readTimeout, uint writeTimeout)
        {
            return Status();
        }

        public FT_STATUS SetLatency(byte latency)
        {
            return Status();
        }

        public FT_STATUS SetBitMode(byte mask, byte bitMode)
        {
            return Status();
        }

        public FT_STATUS GetRxBytesAvailable(ref uint rxQueueCount)
        {
            rxQueueCount = (uint)rxQueue.TakeWhile(b => b.Key <= Clock.Elapsed.TotalMilliseconds).Count();
            return Status();
        }

        // The read timeout is left infinite, so Read waits for the bytes asked for that are on their way.
        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = 0;
            int count = (int)Math.Min(numBytesToRead, (uint)rxQueue.Count);
            if (count > 0)
                Thread.Sleep(TimeSpan.FromMilliseconds(Math.Max(0, rxQueue.ElementAt(count - 1).Key - Clock.Elapsed.TotalMilliseconds)));
            while (numBytesRead < count)
                dataBuffer[numBytesRead++] = rxQueue.Dequeue().Value;
            return Status();
        }

        /// <summary>
        /// Runs the MPSSE commands in the first numBytesToWrite bytes. Byte lengths are sent as
        /// count - 1, low byte first; a bit length is one byte, count - 1.
        /// </summary>
        public FT_STATUS Write(byte[] dataBuffer, uint numBytesToWrite, ref uint numBytesWritten)
        {
            if (!IsOpen)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            double at = Math.Max(Clock.Elapsed.TotalMilliseconds, busFreeAt);
            int i = 0;
            while (i < numBytesToWrite)
            {
                byte opcode = dataBuffer[i++];
                switch (opcode)
                {
                    case 0x80: // pin values and directions of the low byte
                        Bus.SetPins(dataBuffer[i]);
                        i += 2;
                        break;
                    case 0x86: // clock divisor: 60 MHz / ((1 + divisor) x 2), three half periods a bit with three-phase clocking
                        bitTime = ((dataBuffer[i] | dataBuffer[i + 1] << 8) + 1) / 20000.0;
                        i += 2;
                        break;
                    case 0x13: // bits clocked out: the master's acknowledge after a read
                        at += (dataBuffer[i] + 1) * bitTime;
                        i += 2;
                        break;
                    case 0x82: // high byte pins, drive-zero mask: nothing on the bus
                    case 0x9E:
                        i += 2;
                        break;
                    case 0x84: // loopback, clock modes, send immediate
                    case 0x85:
                    case 0x87:
                    case 0x8A:
                    case 0x8C:
                    case 0x8D:
                    case 0x97:
                        break;
                    case 0x11: // bytes clocked out
                        {
                            int count = (dataBuffer[i] | dataBuffer[i + 1] << 8) + 1;
                            i += 2;
                            at += count * 8 * bitTime;
                            for (int n = 0; n < count; n++)
                                Bus.WriteByte(dataBuffer[i++]);
                        }
                        break;
                    case 0x20: // bytes clocked in
                        {
                            int count = (dataBuffer[i] | dataBuffer[i + 1] << 8) + 1;
                            i += 2;
                            for (int n = 0; n < count; n++)
                                rxQueue.Enqueue(new KeyValuePair<double, byte>(at += 8 * bitTime, Bus.ReadByte()));
                        }
                        break;
                    case 0x22: // one bit clocked in: the target's acknowledge, low when given
                        at += (dataBuffer[i++] + 1) * bitTime;
                        rxQueue.Enqueue(new KeyValuePair<double, byte>(at, (byte)(Bus.Acknowledged ? 0x00 : 0x01)));
                        break;
                    default:
                        rxQueue.Enqueue(new KeyValuePair<double, byte>(at, 0xFA));
                        rxQueue.Enqueue(new KeyValuePair<double, byte>(at, opcode));
                        break;
                }
            }
            busFreeAt = at;
            numBytesWritten = numBytesToWrite;
            return FT_STATUS.FT_OK;
        }

        private FT_STATUS Status()
        {
            return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
        }
    }
}
