// Stand-in for the managed SLABHIDTOUART_DLL wrapper that WinBase's HID port readers call (the
// HID-to-UART bridge of CP2110 stations). It hands each call on to the driver stand-in in
// stubs/SlabHid (SLAB_HID_TO_UART.CP2110_DLL), which finds no HID device on this machine.
using System;
using System.Text;
using SLAB_HID_TO_UART;

namespace SLABHIDTOUART_DLL
{
    public static class SLABHIDTOUART
    {
        public enum ReturnCode
        {
            HID_UART_SUCCESS = e_Result.HID_UART_SUCCESS,
            HID_UART_DEVICE_NOT_FOUND = e_Result.HID_UART_DEVICE_NOT_FOUND,
            HID_UART_INVALID_DEVICE_OBJECT = e_Result.HID_UART_INVALID_DEVICE_OBJECT,
            HID_UART_INVALID_PARAMETER = e_Result.HID_UART_INVALID_PARAMETER,
            HID_UART_READ_TIMED_OUT = e_Result.HID_UART_READ_TIMED_OUT,
            HID_UART_DEVICE_IO_FAILED = e_Result.HID_UART_DEVICE_IO_FAILED,
            HID_UART_DEVICE_ACCESS_ERROR = e_Result.HID_UART_DEVICE_ACCESS_ERROR,
            HID_UART_DEVICE_NOT_SUPPORTED = e_Result.HID_UART_DEVICE_NOT_SUPPORTED,
        }

        public enum UART_Data : byte { DATA_BITS_5 = 0, DATA_BITS_6 = 1, DATA_BITS_7 = 2, DATA_BITS_8 = 3 }
        public enum UART_Parity : byte { NO_PARITY = 0, ODD_PARITY = 1, EVEN_PARITY = 2, MARK_PARITY = 3, SPACE_PARITY = 4 }
        public enum UART_StopBits : byte { SHORT_STOP_BIT = 0, LONG_STOP_BIT = 1 }
        public enum UART_FlowControl : byte { NO_FLOW_CONTROL = 0, RTS_CTS_FLOW_CONTROL = 1 }

        /// <summary>
        /// Throws with the message and the driver's code when a call did not succeed.
        /// </summary>
        public static void CheckReturnCode(int returnCode, string message)
        {
            if (returnCode != (int)ReturnCode.HID_UART_SUCCESS)
            {
                throw new InvalidOperationException(message + ": " + ((ReturnCode)returnCode).ToString());
            }
        }

        public static int HidUart_GetNumDevices(ref uint numDevices, ushort vid, ushort pid) { return CP2110_DLL.HidUart_GetNumDevices(ref numDevices, vid, pid); }
        public static int HidUart_GetString(uint deviceNum, ushort vid, ushort pid, StringBuilder deviceString, uint options) { return CP2110_DLL.HidUart_GetString(deviceNum, vid, pid, deviceString, options); }
        public static int HidUart_Open(ref IntPtr device, uint deviceNum, ushort vid, ushort pid) { return CP2110_DLL.HidUart_Open(ref device, deviceNum, vid, pid); }
        public static int HidUart_SetUartConfig(IntPtr device, uint baudRate, byte dataBits, byte parity, byte stopBits, byte flowControl) { return CP2110_DLL.HidUart_SetUartConfig(device, baudRate, dataBits, parity, stopBits, flowControl); }
        public static int HidUart_SetTimeouts(IntPtr device, uint readTimeout, uint writeTimeout) { return CP2110_DLL.HidUart_SetTimeouts(device, readTimeout, writeTimeout); }
        public static int HidUart_FlushBuffers(IntPtr device, bool flushTransmit, bool flushReceive) { return CP2110_DLL.HidUart_FlushBuffers(device, flushTransmit ? 1 : 0, flushReceive ? 1 : 0); }
        public static int HidUart_GetPartNumber(IntPtr device, ref byte partNumber, ref byte version) { return CP2110_DLL.HidUart_GetPartNumber(device, ref partNumber, ref version); }
        public static int HidUart_Read(IntPtr device, byte[] buffer, uint numBytesToRead, ref uint numBytesRead) { return CP2110_DLL.HidUart_Read(device, buffer, numBytesToRead, ref numBytesRead); }
        public static int HidUart_Write(IntPtr device, byte[] buffer, uint numBytesToWrite, ref uint numBytesWritten) { return CP2110_DLL.HidUart_Write(device, buffer, numBytesToWrite, ref numBytesWritten); }
        public static int HidUart_Close(IntPtr device) { return CP2110_DLL.HidUart_Close(device); }
    }
}
