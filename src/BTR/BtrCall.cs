/*
 * Declares four P/Invoke overloads of the BTRCALLID entry point in w3btrv7.dll. They differ only
 * in how the data buffer is passed: as a raw pointer for records and for calls with no data, or as
 * a struct marshalled by reference for version, file statistics and file creation. Every overload
 * returns the engine's status as a short and updates dataLength in place.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace BTR
{
    /// <summary>
    /// Holds only the native declarations; callers pick an overload through the type of their data
    /// argument.
    /// </summary>
    public class BtrCall
    {
        /// <summary>
        /// Takes the data buffer as a pointer, so the caller owns that memory and must pass a
        /// dataLength no larger than it; IntPtr.Zero with a length of 0 serves calls that move no
        /// data. With CharSet.Ansi, keyNum is marshalled as a single ANSI byte.
        /// </summary>
        [DllImport("w3btrv7.dll", CharSet = CharSet.Ansi)]
        public static extern short BTRCALLID(ushort    operation,
                                            [MarshalAs(UnmanagedType.LPArray, SizeConst = 128)]   byte[] posBlk,
                                            IntPtr      dataBuffer,
                                            ref uint    dataLength,
                                            [MarshalAs(UnmanagedType.LPArray, SizeConst = 255)]   byte[] keyBuffer,
                                            byte        keyLength,
                                            char        keyNum,
                                            ref BTR_CLIENT_ID clientid);
        /// <summary>
        /// Passes BTR_VERSION by reference, so what the engine writes comes back in the caller's
        /// struct.
        /// </summary>
        [DllImport("w3btrv7.dll", CharSet = CharSet.Ansi)]
        public static extern short BTRCALLID(ushort    operation,
                                            [MarshalAs(UnmanagedType.LPArray, SizeConst = 128)]   byte[] posBlk,
                                            ref BTR_VERSION dataBuffer,
                                            ref uint    dataLength,
                                            [MarshalAs(UnmanagedType.LPArray, SizeConst = 255)]   byte[] keyBuffer,
                                            byte        keyLength,
                                            char        keyNum,
                                            ref BTR_CLIENT_ID clientid);
        /// <summary>
        /// Same shape, for the statistics struct that the status call fills.
        /// </summary>
        [DllImport("w3btrv7.dll", CharSet = CharSet.Ansi)]
        public static extern short BTRCALLID(ushort    operation,
                                            [MarshalAs(UnmanagedType.LPArray, SizeConst = 128)]   byte[] posBlk,
                                            ref BTR_FILE_STATS dataBuffer,
                                            ref uint    dataLength,
                                            [MarshalAs(UnmanagedType.LPArray, SizeConst = 255)]   byte[] keyBuffer,
                                            byte        keyLength,
                                            char        keyNum,
                                            ref BTR_CLIENT_ID clientid);
        /// <summary>
        /// Same shape, for the create layout that the engine reads to build the new file.
        /// </summary>
        [DllImport("w3btrv7.dll", CharSet = CharSet.Ansi)]
        public static extern short BTRCALLID(ushort    operation,
                                            [MarshalAs(UnmanagedType.LPArray, SizeConst = 128)]   byte[] posBlk,
                                            ref BTR_FILE_CREATE dataBuffer,
                                            ref uint    dataLength,
                                            [MarshalAs(UnmanagedType.LPArray, SizeConst = 255)]   byte[] keyBuffer,
                                            byte        keyLength,
                                            char        keyNum,
                                            ref BTR_CLIENT_ID clientid);
    }
}
