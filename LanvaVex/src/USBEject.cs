/*
 * Ejects the media of a drive through Win32. EjectDrive opens the volume by its letter, sends the
 * storage eject control code and closes the handle. On failure it returns false and puts the Win32
 * error code into the ref argument, which stays unchanged on success.
 */
using System;
using System.Runtime.InteropServices;

namespace LanvaVex
{
    public static class USBEject
    {
        [DllImport("kernel32", SetLastError = true)]
        static extern int CloseHandle(IntPtr handle);
        [DllImport("kernel32", SetLastError = true)]
        static extern int DeviceIoControl
            (IntPtr deviceHandle, uint ioControlCode,
              IntPtr inBuffer, int inBufferSize,
              IntPtr outBuffer, int outBufferSize,
              ref int bytesReturned, IntPtr overlapped);
        [DllImport("kernel32", SetLastError = true)]
        static extern IntPtr CreateFile
            (string filename, uint desiredAccess,
              uint shareMode, IntPtr securityAttributes,
              int creationDisposition, int flagsAndAttributes,
              IntPtr templateFile);

        const int OPEN_EXISTING = 3;
        const uint GENERIC_READ = 0x80000000;
        const uint GENERIC_WRITE = 0x40000000;
        const uint IOCTL_STORAGE_EJECT_MEDIA = 0x2D4808;

        public static bool EjectDrive(char driveLetter, ref int error)
        {
            // For letter E the path is \\.\E:. Share mode 0 asks for exclusive access, so the open
            // fails while another handle holds the volume.
            var handle = CreateFile(@"\\.\" + driveLetter + @":", GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            // CreateFile signals failure with INVALID_HANDLE_VALUE, which is -1.
            if ((long)handle == -1)
            {
                error = Marshal.GetLastWin32Error();
                return false;
            }

            int dwBytesReturned = 0;
            if (DeviceIoControl(handle, IOCTL_STORAGE_EJECT_MEDIA, IntPtr.Zero, 0, IntPtr.Zero, 0, ref dwBytesReturned, IntPtr.Zero) == 0)
            {
                // The error is read before CloseHandle so that call cannot replace the last-error
                // value.
                error = Marshal.GetLastWin32Error();
                CloseHandle(handle);
                return false;
            }

            CloseHandle(handle);
            return true;
        }
    }
}
