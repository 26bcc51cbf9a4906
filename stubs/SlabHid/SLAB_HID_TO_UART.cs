// Stand-in for the HID-to-UART bridge driver library (CP2110 devices) that the communication
// library's UsbHidDevice calls. The driver is not available here, so this stand-in reports no
// attached HID device: enumeration finds none, and every call on a device fails as "not found".
using System;
using System.Text;

namespace SLAB_HID_TO_UART
{
    public enum e_Result
    {
        HID_UART_SUCCESS = 0,
        HID_UART_DEVICE_NOT_FOUND,
        HID_UART_INVALID_DEVICE_OBJECT,
        HID_UART_INVALID_PARAMETER,
        HID_UART_READ_TIMED_OUT,
        HID_UART_DEVICE_IO_FAILED,
        HID_UART_DEVICE_ACCESS_ERROR,
        HID_UART_DEVICE_NOT_SUPPORTED,
    }

    public enum HID_UART_DEVICE_CONFIG_STATUS
    {
        HID_UART_NO_ERROR = 0,
    }

    public enum HID_UART_GET_STRING_OPTIONS
    {
        HID_UART_GET_SERIAL_STR = 1,
        HID_UART_GET_PATH_STR = 2,
    }

    public static class CP2110_DLL
    {
        public const byte HID_UART_READ_PARITY_ERROR = 0x01;
        public const byte HID_UART_READ_OVERRUN_ERROR = 0x02;

        private const int NOT_FOUND = (int)e_Result.HID_UART_DEVICE_NOT_FOUND;

        public static int HidUart_GetNumDevices(ref uint numDevices, ushort vid, ushort pid)
        {
            numDevices = 0;
            return (int)e_Result.HID_UART_SUCCESS;
        }

        public static int HidUart_GetString(uint deviceNum, ushort vid, ushort pid, StringBuilder deviceString, uint options) => NOT_FOUND;
        public static int HidUart_Open(ref IntPtr device, uint deviceNum, ushort vid, ushort pid) => NOT_FOUND;
        public static int HidUart_Close(IntPtr device) => NOT_FOUND;
        public static int HidUart_IsOpened(IntPtr device, ref int opened)
        {
            opened = 0;
            return NOT_FOUND;
        }
        public static int HidUart_GetPartNumber(IntPtr device, ref byte partNumber, ref byte version) => NOT_FOUND;
        public static int HidUart_SetTimeouts(IntPtr device, uint readTimeout, uint writeTimeout) => NOT_FOUND;
        public static int HidUart_StartBreak(IntPtr device, byte duration) => NOT_FOUND;
        public static int HidUart_StopBreak(IntPtr device) => NOT_FOUND;
        public static int HidUart_SetUartConfig(IntPtr device, uint baudRate, byte dataBits, byte parity, byte stopBits, byte flowControl) => NOT_FOUND;
        public static int HidUart_GetUartConfig(IntPtr device, ref uint baudRate, ref byte dataBits, ref byte parity, ref byte stopBits, ref byte flowControl) => NOT_FOUND;
        public static int HidUart_FlushBuffers(IntPtr device, int flushTransmit, int flushReceive) => NOT_FOUND;
        public static int HidUart_Write(IntPtr device, byte[] buffer, uint numBytesToWrite, ref uint numBytesWritten) => NOT_FOUND;
        public static int HidUart_Read(IntPtr device, byte[] buffer, uint numBytesToRead, ref uint numBytesRead) => NOT_FOUND;
        public static int HidUart_GetUartStatus(IntPtr device, ref ushort txFifo, ref ushort rxFifo, ref byte errorStatus, ref byte breakStatus) => (int)e_Result.HID_UART_DEVICE_IO_FAILED;
        public static int HidUart_CancelIo(IntPtr device) => NOT_FOUND;
        /// <summary>
        /// In the real driver the version queries need no device and succeed. Here they fail as
        /// "not found" like every other call.
        /// </summary>
        public static int HidUart_GetLibraryVersion(ref byte major, ref byte minor, ref int release) => NOT_FOUND;
        public static int HidUart_GetHidLibraryVersion(ref byte major, ref byte minor, ref int release) => NOT_FOUND;
    }
}
