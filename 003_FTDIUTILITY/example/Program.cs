/*
 * Example in a calling program's place: opens the FT232H adapter, writes bytes to the EEPROM and
 * reads them back, sets a VCP code on the display and reads it back, printing each result.
 */
using System;
using System.Linq;
using FTDI_UTILITY;

class FTDIExample
{
    static int Main(string[] args)
    {
        if (args.Length != 4)
        {
            Console.WriteLine("usage: FTDIExample <eeprom address> \"<hex bytes>\" <vcp code> <vcp value>");
            return 1;
        }
        int address = Convert.ToInt32(args[0], 16);
        byte[] data = args[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(b => Convert.ToByte(b, 16)).ToArray();
        byte code = Convert.ToByte(args[2], 16);
        int value = int.Parse(args[3]);

        CUSBI2C_FTDI_232H adapter = new CUSBI2C_FTDI_232H();
        Console.WriteLine("OPEN_SUCCESS: " + adapter.OPEN_SUCCESS + ", I2C speed: " + adapter.GetI2CSpeed());

        Console.WriteLine("EEPROM_WriteEx: " + adapter.EEPROM_WriteEx(0xA0, address, ref data, data.Length));
        byte[] read;
        bool readOk = adapter.EEPROM_ReadEx(0xA0, address, data.Length, out read);
        Console.WriteLine("EEPROM_ReadEx: " + readOk + ", " + BitConverter.ToString(read).Replace('-', ' '));

        Console.WriteLine("DDCCI_CMD set: " + adapter.DDCCI_CMD(new byte[] { 0x03, code, (byte)(value >> 8), (byte)value }));
        Console.WriteLine("DDCCI_CMD get: " + adapter.DDCCI_CMD(new byte[] { 0x01, code }));
        byte[] reply;
        int received = adapter.DDCCI_Receive(out reply, 11);
        Console.WriteLine("DDCCI_Receive: " + received + ", " + BitConverter.ToString(reply).Replace('-', ' ') + ", value " + (reply[8] << 8 | reply[9]));

        adapter.Close();
        return 0;
    }
}
