/*
 * Part of the FTD2XX_NET stand-in: the I2C bus behind the simulated FT232H, with the two targets
 * that the FT232H library talks to, a 24-series EEPROM at 0xA0 and a DDC/CI display at 0x6E.
 * SCL is pin bit 0 and SDA bit 1 of the low byte.
 */
using System;
using System.Collections.Generic;

namespace FTD2XX_NET
{
    internal class I2CBus
    {
        private readonly I2CTarget[] targets = { new Eeprom(), new DdcciDisplay() };
        private bool scl = true;
        private bool sda = true;
        private bool addressNext;
        private I2CTarget selected;

        /// <summary>Whether the last byte clocked out was taken by a target.</summary>
        public bool Acknowledged { get; private set; }

        public void SetPins(byte value)
        {
            bool newScl = (value & 0x01) != 0;
            bool newSda = (value & 0x02) != 0;
            if (scl && newScl && sda != newSda)
            {
                // SDA falls while SCL is high: start. SDA rises while SCL is high: stop.
                if (selected != null)
                    selected.Stop();
                selected = null;
                addressNext = !newSda;
            }
            scl = newScl;
            sda = newSda;
        }

        public void WriteByte(byte value)
        {
            if (addressNext)
            {
                addressNext = false;
                selected = Array.Find(targets, t => t.Holds(value));
                if (selected != null)
                    selected.Start(value);
                Acknowledged = selected != null;
            }
            else
            {
                Acknowledged = selected != null && selected.Write(value);
            }
        }

        public byte ReadByte()
        {
            return selected == null ? (byte)0xFF : selected.Read();
        }
    }

    internal abstract class I2CTarget
    {
        public abstract bool Holds(byte address);
        public abstract void Start(byte address);
        public abstract bool Write(byte value);
        public abstract byte Read();
        public virtual void Stop() { }
    }

    /// <summary>
    /// 256 KB: address bits 16 and 17 ride in bits 1 and 2 of the device byte, of a write and a
    /// read alike, then a write's two address bytes follow. A write wraps within its 256-byte
    /// page, a read runs on through the memory.
    /// </summary>
    internal class Eeprom : I2CTarget
    {
        private readonly byte[] memory = new byte[0x40000];
        private int pointer;
        private int headerBytes;

        public override bool Holds(byte address)
        {
            return (address & 0xF8) == 0xA0;
        }

        public override void Start(byte address)
        {
            headerBytes = 0;
            pointer = (pointer & 0xFFFF) | (address & 0x06) << 15;
        }

        public override bool Write(byte value)
        {
            if (headerBytes == 0)
                pointer = (pointer & 0x30000) | value << 8;
            else if (headerBytes == 1)
                pointer |= value;
            else
            {
                memory[pointer] = value;
                pointer = (pointer & ~0xFF) | ((pointer + 1) & 0xFF);
            }
            headerBytes++;
            return true;
        }

        public override byte Read()
        {
            byte value = memory[pointer];
            pointer = (pointer + 1) % memory.Length;
            return value;
        }
    }

    /// <summary>
    /// Takes the frames written to 0x6E (0x51, 0x80 | length, payload, checksum of 0x6E and every
    /// byte before it). A VCP Set Feature (0x03 code hi lo) keeps the value; a VCP Get Feature
    /// (0x01 code) makes the VCP Feature Reply that the next read from 0x6F returns.
    /// </summary>
    internal class DdcciDisplay : I2CTarget
    {
        private readonly List<byte> frame = new List<byte>();
        private readonly Dictionary<byte, int> vcpValues = new Dictionary<byte, int>();
        private byte[] reply = Checksummed(new byte[] { 0x6E, 0x80, 0 });
        private int replyIndex;
        private bool writing;

        public override bool Holds(byte address)
        {
            return (address & 0xFE) == 0x6E;
        }

        public override void Start(byte address)
        {
            writing = (address & 0x01) == 0;
            frame.Clear();
            replyIndex = 0;
        }

        public override bool Write(byte value)
        {
            frame.Add(value);
            return true;
        }

        public override byte Read()
        {
            return replyIndex < reply.Length ? reply[replyIndex++] : (byte)0xFF;
        }

        public override void Stop()
        {
            if (!writing || frame.Count < 3 || frame.Count != (frame[1] & 0x7F) + 3)
                return;
            byte check = 0x6E;
            for (int i = 0; i < frame.Count - 1; i++)
                check ^= frame[i];
            if (check != frame[frame.Count - 1])
                return;

            if (frame[2] == 0x03 && frame.Count == 7)
            {
                vcpValues[frame[3]] = frame[4] << 8 | frame[5];
            }
            else if (frame[2] == 0x01 && frame.Count == 5)
            {
                int value;
                vcpValues.TryGetValue(frame[3], out value);
                reply = Checksummed(new byte[] { 0x6E, 0x88, 0x02, 0x00, frame[3], 0x00, 0xFF, 0xFF, (byte)(value >> 8), (byte)value, 0 });
            }
        }

        // A reply's checksum starts from the host's address 0x50.
        private static byte[] Checksummed(byte[] message)
        {
            byte check = 0x50;
            for (int i = 0; i < message.Length - 1; i++)
                check ^= message[i];
            message[message.Length - 1] = check;
            return message;
        }
    }
}
