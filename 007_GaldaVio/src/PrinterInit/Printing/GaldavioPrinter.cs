/*
 * Wraps another IPrinter and turns printer-setting operations into fixed byte command sequences,
 * each sent through the wrapped printer's Print. Multi-part commands are built as a list of byte
 * arrays, joined into one array and sent in a single Print call. LastResponse exposes reply bytes
 * only when the wrapped printer is a SerialPrinter and is null for any other wrapped printer.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PrinterInit.Printing
{
    internal class GaldavioPrinter : IPrinter
    {
        private readonly IPrinter _printer;

        public GaldavioPrinter(IPrinter printer)
        {
            _printer = printer;
        }

        public byte[] LastResponse
        {
            get
            {
                var sPrinter = _printer as SerialPrinter;
                return sPrinter?.LastResponse;
            }
        }

        public void Print(byte[] data)
        {
            // Every command, list-based ones included, reaches this check, so all of them fail
            // with this exception when no printer was supplied.
            if (_printer == null)
            {
                throw new Exception("Printer not set.");
            }
            _printer.Print(data);
        }

        public void Print(List<byte[]> data)
        {
            // Null arrays in the list are skipped; a null or empty list combines to null, which is
            // still passed on to the wrapped printer.
            var rawDataToPrint = CombineByteArrays(data);
            Print(rawDataToPrint);
        }

        public void ResetFactoryDefaults()
        {
            var cmd = new byte[] { 0x1F, 0x1B, 0x19 };
            Print(cmd);
        }

        public void ResetFormatting()
        {
            var cmd = new byte[] { 0x1B, 0x40 };
            Print(cmd);
        }

        public void PrintSelfTestPage()
        {
            var cmd = new byte[] { 0x1F, 0x11, 0x04 };
            Print(cmd);
        }

        public void SetBluetoothName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Printer name cannot be empty.");
            }
            // header
            var cmd = new List<byte[]>();
            // The sent bytes are this header, one byte holding the name length, then the ASCII
            // name; for example, "AB" gives the header followed by 0x02, 0x41, 0x42.
            var hdr = new byte[] { 0x1F, 0x11, 0x08, 0x02 };
            cmd.Add(hdr);
            // length name
            cmd.Add(new [] { (byte)name.Length });
            // name in bytes
            cmd.Add(Encoding.ASCII.GetBytes(name));
            Print(cmd);
        }

        public void SetBluetoothPassword(string password)
        {
            // Needs a four-character string that int.TryParse accepts; for example, "1234" is sent
            // as 0x31 0x32 0x33 0x34 after the header.
            if (string.IsNullOrEmpty(password) ||  (password.Length != 4) || (!int.TryParse(password, out _)))
            {
                throw new ArgumentException("Password must consist of 4 digits.");
            }
            // header
            var cmd = new List<byte[]>();
            var hdr = new byte[] { 0x1F, 0x11, 0x09, 0x02, 0x04 };
            cmd.Add(hdr);
            // password in bytes
            cmd.Add(Encoding.ASCII.GetBytes(password.Substring(0,4)));
            Print(cmd);
        }

        public void QueryBluetoothPassword()
        {
            var cmd = new byte[] { 0x1F, 0x11, 0x0A, 0x02 };
            Print(cmd);
        }

        public void SetSerialPortBaudRateTo4800()
        {
            // This command and the 115200 command differ only in their final byte.
            var cmd = new byte[] { 0x1f, 0x1b, 0x1f, 0xfd, 0x00 };
            Print(cmd);
        }

        public void SetSerialPortBaudRateTo115200()
        {
            var cmd = new byte[] { 0x1F, 0x1B, 0x1F, 0xFD, 0x05 };
            Print(cmd);
        }

        private static byte[] CombineByteArrays(ICollection<byte[]> data)
        {
            // Returns null rather than an empty array when there is nothing to combine.
            if (data == null || data.Count < 1) return null;
            var combinedArray = new List<byte>();
            foreach (var arr in data)
            {
                if (arr == null) continue;
                combinedArray.AddRange(arr);
            }
            return combinedArray.ToArray();
        }
    }
}
