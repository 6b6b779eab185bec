/*
 * Operation codes and byte-exact buffer layouts for Btrieve calls: a client ID, the engine
 * version, and the file-statistics and file-creation blocks.
 */
using System;
using System.Runtime.InteropServices;

namespace BTR
{
    /// <summary>
    /// The Btrieve operation codes that BTR passes to BTRCALLID.
    /// </summary>
    public static class BTR_CODE
    {
        public const ushort B_OPEN = 0;
        public const ushort B_CLOSE = 1;
        public const ushort B_INSERT = 2;
        public const ushort B_GET_NEXT = 6;
        public const ushort B_GET_FIRST = 12;
        public const ushort B_CREATE = 14;
        public const ushort B_STATUS = 15;
        public const ushort B_BEGIN_TRANSACTION = 19;
        public const ushort B_END_TRANSACTION = 20;
        public const ushort B_ABORT_TRANSACTION = 21;
        public const ushort B_VERSION = 26;
        public const ushort B_RESET = 28;
    }

    /// <summary>
    /// Pack = 1 lays fields out with no padding, so each struct's size is the plain sum of its
    /// fields, here 12 + 2 + 2 = 16 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct BTR_CLIENT_ID
    {
        /// <summary>
        /// Marshalled inline as exactly 12 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] networkAndNode;
        /// <summary>
        /// Marshalled as 2 inline ANSI bytes, and the marshaller counts the terminating null within
        /// that SizeConst.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
        public string applicationID;
        public ushort threadID;
    }

    /// <summary>
    /// Five bytes in all: two ushorts followed by MKDEId.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BTR_VERSION
    {
        public ushort version;
        public ushort revision;
        public byte MKDEId;
    }

    /// <summary>
    /// 16 bytes; numberOfRecords sits at offset 6, right after the two single-byte fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BTR_FILE_STATS
    {
        public ushort recordLength;
        public ushort pageSize;
        public byte numberOfIndexes;
        public byte fileVersion;
        public uint numberOfRecords;
        public ushort fileFlags;
        public byte duplicatePointers;
        public byte reserved;
        public ushort unusedPages;
    }

    /// <summary>
    /// Same 16-byte size as BTR_FILE_STATS, with reserved at offset 6 where the statistics block
    /// carries numberOfRecords.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BTR_FILE_CREATE
    {
        public ushort recordLength;
        public ushort pageSize;
        public byte numberOfIndexes;
        public byte fileVersion;
        public uint reserved;
        public ushort fileFlags;
        public byte duplicatePointers;
        public byte reserved2;
        public ushort allocation;
    }
}
