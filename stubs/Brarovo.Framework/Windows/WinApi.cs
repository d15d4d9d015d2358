// Stand-in for Brarovo.Framework.Windows.WinApi of the maker's framework: the kernel32 calls of overlapped
// port I/O. On Windows they are the real kernel32 functions. Elsewhere (Mono on Linux) a managed emulation
// plays them: "\\.\LPTn" is the file or pty named LPTn in the working folder, writes complete at once,
// a read completes in the background once all requested bytes are in, events are ManualResetEvents.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Brarovo.Framework.Windows
{
    public static class WinApi
    {
        public const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        public const int ERROR_IO_PENDING = 997;
        public const uint WAIT_OBJECT_0 = 0;
        public const uint WAIT_TIMEOUT = 0x102;

        private static readonly bool IsWindows = Environment.OSVersion.Platform != PlatformID.Unix && Environment.OSVersion.Platform != PlatformID.MacOSX;

        public static SafeFileHandle CreateFile(string fileName, FileAccess access, FileShare share, IntPtr securityAttributes, FileMode creationDisposition, uint flagsAndAttributes, IntPtr templateFile)
        {
            if (IsWindows)
                return Kernel32.CreateFile(fileName, access, share, securityAttributes, creationDisposition, flagsAndAttributes, templateFile);
            return Emulation.CreateFile(fileName, access, share, creationDisposition);
        }

        public static IntPtr CreateEvent(IntPtr attributes, bool manualReset, bool initialState, string name)
        {
            return IsWindows ? Kernel32.CreateEvent(attributes, manualReset, initialState, name) : Emulation.CreateEvent(manualReset, initialState);
        }

        public static bool WriteFile(SafeFileHandle file, byte[] buffer, uint count, ref uint written, ref NativeOverlapped overlapped)
        {
            return IsWindows ? Kernel32.WriteFile(file, buffer, count, ref written, ref overlapped) : Emulation.WriteFile(file, buffer, count, ref written, overlapped.EventHandle);
        }

        public static bool ReadFile(SafeFileHandle file, byte[] buffer, uint count, ref uint read, ref NativeOverlapped overlapped)
        {
            return IsWindows ? Kernel32.ReadFile(file, buffer, count, ref read, ref overlapped) : Emulation.ReadFile(file, buffer, count, overlapped.EventHandle);
        }

        public static bool GetOverlappedResult(SafeFileHandle file, ref NativeOverlapped overlapped, out uint transferred, bool wait)
        {
            return IsWindows ? Kernel32.GetOverlappedResult(file, ref overlapped, out transferred, wait) : Emulation.GetOverlappedResult(file, overlapped.EventHandle, out transferred, wait);
        }

        public static bool CloseHandle(IntPtr handle)
        {
            return IsWindows ? Kernel32.CloseHandle(handle) : Emulation.CloseHandle(handle);
        }

        public static uint WaitForSingleObject(IntPtr handle, uint milliseconds)
        {
            return IsWindows ? Kernel32.WaitForSingleObject(handle, milliseconds) : Emulation.WaitForSingleObject(handle, milliseconds);
        }

        public static bool CancelIo(SafeFileHandle file)
        {
            return IsWindows ? Kernel32.CancelIo(file) : Emulation.CancelIo(file);
        }

        public static string GetLastErrorMessage()
        {
            return IsWindows ? new Win32Exception(Marshal.GetLastWin32Error()).Message : Emulation.LastErrorMessage;
        }

        private static class Kernel32
        {
            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern SafeFileHandle CreateFile(string fileName, [MarshalAs(UnmanagedType.U4)] FileAccess access, [MarshalAs(UnmanagedType.U4)] FileShare share,
                IntPtr securityAttributes, [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern IntPtr CreateEvent(IntPtr attributes, bool manualReset, bool initialState, string name);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool WriteFile(SafeFileHandle file, byte[] buffer, uint count, ref uint written, ref NativeOverlapped overlapped);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool ReadFile(SafeFileHandle file, byte[] buffer, uint count, ref uint read, ref NativeOverlapped overlapped);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool GetOverlappedResult(SafeFileHandle file, ref NativeOverlapped overlapped, out uint transferred, bool wait);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool CloseHandle(IntPtr handle);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern uint WaitForSingleObject(IntPtr handle, uint milliseconds);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool CancelIo(SafeFileHandle file);
        }

        private static class Emulation
        {
            private const string DevicePrefix = @"\\.\";
            private static readonly object Sync = new object();
            private static readonly Dictionary<IntPtr, FileStream> Files = new Dictionary<IntPtr, FileStream>();
            private static readonly Dictionary<IntPtr, ManualResetEvent> Events = new Dictionary<IntPtr, ManualResetEvent>();
            private static readonly Dictionary<IntPtr, uint> Transferred = new Dictionary<IntPtr, uint>();
            private static int lastEventId;

            [ThreadStatic]
            public static string LastErrorMessage;

            public static SafeFileHandle CreateFile(string fileName, FileAccess access, FileShare share, FileMode mode)
            {
                var path = fileName.StartsWith(DevicePrefix) ? fileName.Substring(DevicePrefix.Length) : fileName;
                try
                {
                    var stream = new FileStream(path, mode, access, share, 1);
                    // The caller owns the handle and closes it; the stream must not close or flush it later.
                    GC.SuppressFinalize(stream);
                    lock (Sync)
                        Files[stream.SafeFileHandle.DangerousGetHandle()] = stream;
                    return stream.SafeFileHandle;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
                {
                    LastErrorMessage = ex.Message;
                    return new SafeFileHandle(new IntPtr(-1), false);
                }
            }

            /// <summary>
            /// Unlike kernel32's CreateEvent, manualReset and the name are ignored, so an event
            /// asked for as auto-reset still stays signalled until it is reset. The handle is a
            /// counter value rather than a kernel handle, so only this emulation's calls accept it.
            /// </summary>
            public static IntPtr CreateEvent(bool manualReset, bool initialState)
            {
                lock (Sync)
                {
                    var handle = new IntPtr(++lastEventId);
                    Events[handle] = new ManualResetEvent(initialState);
                    return handle;
                }
            }

            /// <summary>
            /// The OVERLAPPED offset is not passed in, so the write goes to the stream's current
            /// position, whereas kernel32 writes a seekable file at the offset set in the
            /// OVERLAPPED.
            /// </summary>
            public static bool WriteFile(SafeFileHandle file, byte[] buffer, uint count, ref uint written, IntPtr eventHandle)
            {
                try
                {
                    var stream = GetFile(file);
                    stream.Write(buffer, 0, (int)count);
                    stream.Flush();
                    written = count;
                    lock (Sync)
                        Transferred[eventHandle] = count;
                    GetEvent(eventHandle).Set();
                    return true;
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is NotSupportedException)
                {
                    LastErrorMessage = ex.Message;
                    return false;
                }
            }

            /// <summary>
            /// Unlike kernel32's ReadFile, the event is not reset before the read starts, and false
            /// is returned without setting the Win32 last error, which kernel32 sets to
            /// ERROR_IO_PENDING. The read starts at the stream's position, not at the OVERLAPPED
            /// offset.
            /// </summary>
            public static bool ReadFile(SafeFileHandle file, byte[] buffer, uint count, IntPtr eventHandle)
            {
                var stream = GetFile(file);
                var done = GetEvent(eventHandle);
                new Thread(() =>
                {
                    try
                    {
                        var total = 0;
                        while (total < count)
                        {
                            var n = stream.Read(buffer, total, (int)count - total);
                            if (n <= 0)
                                return; // end of file: the read never completes, as with a silent device
                            total += n;
                        }
                        lock (Sync)
                            Transferred[eventHandle] = (uint)total;
                        done.Set();
                    }
                    catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                    {
                        // the device went away or the handle was closed: the read never completes
                    }
                }) { IsBackground = true }.Start();
                return false; // pending, like overlapped I/O
            }

            /// <summary>
            /// INFINITE (0xFFFFFFFF) is capped at int.MaxValue milliseconds, about 24.8 days, where
            /// kernel32 waits forever. An unknown handle throws KeyNotFoundException instead of
            /// giving WAIT_FAILED.
            /// </summary>
            public static uint WaitForSingleObject(IntPtr handle, uint milliseconds)
            {
                return GetEvent(handle).WaitOne((int)Math.Min(milliseconds, int.MaxValue)) ? WAIT_OBJECT_0 : WAIT_TIMEOUT;
            }

            public static bool GetOverlappedResult(SafeFileHandle file, IntPtr eventHandle, out uint transferred, bool wait)
            {
                // A cancelled read of the emulation never completes (see CancelIo): waiting for it ends at once, aborted.
                bool cancelled;
                lock (Sync)
                    cancelled = !Files.ContainsKey(file.DangerousGetHandle());
                transferred = 0;
                if (!GetEvent(eventHandle).WaitOne(wait && !cancelled ? Timeout.Infinite : 0))
                {
                    LastErrorMessage = cancelled ? "The I/O operation has been aborted." : "Overlapped I/O event is not in a signaled state.";
                    return false;
                }
                lock (Sync)
                    transferred = Transferred[eventHandle];
                return true;
            }

            /// <summary>
            /// Only event handles made by CreateEvent are closed here and any other handle gives
            /// false, where kernel32 closes any handle.
            /// </summary>
            public static bool CloseHandle(IntPtr handle)
            {
                ManualResetEvent done;
                lock (Sync)
                {
                    if (!Events.TryGetValue(handle, out done))
                        return false;
                    Events.Remove(handle);
                    Transferred.Remove(handle);
                }
                done.Close();
                return true;
            }

            /// <summary>
            /// Unlike kernel32's CancelIo, this leaves the handle unusable: later emulated reads
            /// and writes on it fail with "The handle is invalid."
            /// </summary>
            public static bool CancelIo(SafeFileHandle file)
            {
                // A pending read of the emulation ends with its device (the caller closes the handle next).
                lock (Sync)
                    return Files.Remove(file.DangerousGetHandle());
            }

            private static FileStream GetFile(SafeFileHandle file)
            {
                lock (Sync)
                {
                    FileStream stream;
                    if (!Files.TryGetValue(file.DangerousGetHandle(), out stream))
                        throw new IOException("The handle is invalid.");
                    return stream;
                }
            }

            private static ManualResetEvent GetEvent(IntPtr handle)
            {
                lock (Sync)
                    return Events[handle];
            }
        }
    }
}
