/*
 * Wraps the engine's BTRCALLID entry point so that one object manages one file. OpenBTRFile or
 * CreateBTRFile puts the file name in the key buffer, and later reads, inserts and status calls
 * reuse the same 128-byte position block, which the open call fills to identify the file and its
 * current record. Records move through one unmanaged buffer of the constructor's size and are
 * copied to and from .NET strings one byte per character. Each call leaves its status in bStat,
 * where 0 means success. The record methods refuse to run until a successful open has set
 * fileOpened, so the order is open, then reads or inserts, then close or reset.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

namespace BTR
{
    /// <summary>
    /// Every method overwrites keyLen, keyNum, dataLen and bStat before calling the engine, so
    /// these fields carry no meaning between calls except bStat, the last status.
    /// </summary>
    internal class BTR
    {
        private const int MAX_REC = 10;
        /// <summary>
        /// Position block filled by the open call and passed unchanged to every later call on the
        /// file, so reads continue from the last record and close finds the file.
        /// </summary>
        private byte[] posBlock;
        /// <summary>
        /// Holds the file name for open, create and version calls, and the key value the engine
        /// returns on reads; its 255 bytes bound both the name length and keyLen.
        /// </summary>
        private byte[] keyBuffer;
        private BTR_CLIENT_ID clientid;
        private byte keyLen = 255;
        /// <summary>
        /// In/out length for each call: set to the bytes offered or sent, and replaced by the
        /// engine with the bytes returned.
        /// </summary>
        private uint dataLen = 1024;
        /// <summary>
        /// Size in bytes of the unmanaged record buffer, fixed by the constructor; reads offer this
        /// much, and inserts longer than it are refused.
        /// </summary>
        private uint memorySz = 0;
        private char keyNum = '\0';
        private IntPtr dataBuffer = IntPtr.Zero;
        private short bStat = 0;
        private bool fileOpened = false;
        private string fullFilePath = string.Empty;
        /// <summary>
        /// Shared counter that gives each new object its own thread ID: the first object gets 99,
        /// the next 100, and so on.
        /// </summary>
        private static ushort nextThreadID = 99;
        /// <summary>
        /// _datalen sizes both the record buffer and the default read length; the buffer itself is
        /// allocated only when OpenBTRFile runs.
        /// </summary>
        public BTR(uint _datalen)
        {
            posBlock = new byte[128];
            keyBuffer = new byte[255];
            dataLen = _datalen;
            memorySz = _datalen;
            // Every call passes this same client ID, so the engine treats all calls from this
            // object as one client. Each object has its own thread ID, so a reset releases only
            // the files this object opened.
            clientid.applicationID = "MJ";
            clientid.threadID = nextThreadID++;
        }
        /// <summary>
        /// Resets the engine for this client while a file is still open, then frees the record
        /// buffer; both steps are skipped once done, so a second call does nothing.
        /// </summary>
        public void Finalize()
        {
            if (fileOpened)
            {
                ResetBTR();
                fileOpened = false;
                fullFilePath = string.Empty;
            }
            if (dataBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(dataBuffer);
                dataBuffer = IntPtr.Zero;
            }
        }
        private void showExceptionMsg(string msg, string caption, MessageBoxIcon icon)
        {
        }
        /// <summary>
        /// Allocates only when no buffer exists yet, memorySz bytes: the size given to the
        /// constructor. Out-of-memory returns false.
        /// </summary>
        private bool alloc()
        {
            if (dataBuffer == IntPtr.Zero)
            {
                try
                {
                    dataBuffer = Marshal.AllocHGlobal((int)memorySz);
                }
                catch (OutOfMemoryException memException)
                {
                    showExceptionMsg(memException.Message, "AllocaHGlobal Exception", MessageBoxIcon.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces dest with sz characters, each byte widened to the char of the same value (0 to
        /// 255), so the bytes 41 42 00 become "AB" followed by a '\0'; zero bytes stay in the
        /// string.
        /// </summary>
        private void readBytes(ref string dest, int offset, int sz)
        {
            if (dest.Length > 0)
            {
                dest = "";
            }
            for (int i = 0; i < sz; i++)
            {
                dest += ((char)Marshal.ReadByte(dataBuffer, offset + i)).ToString();
            }
        }
        /// <summary>
        /// Copies sz bytes from offset into dest, which must hold at least sz elements.
        /// </summary>
        private void readBytes(byte[] dest, int offset, int sz)
        {
            for (int i = 0; i < sz; i++)
            {
                dest[i] = Marshal.ReadByte(dataBuffer, offset + i);
            }
        }
        /// <summary>
        /// Writes sz bytes, one per character and keeping only its low byte, and pads with zero
        /// bytes once src runs out: src "AB" with sz 4 writes 41 42 00 00.
        /// </summary>
        private void writeBytes(string src, int offset, int sz)
        {
            int i;
            int l = src.Length;
            for (i = 0; i < sz; i++)
            {
                if (i < l)
                {
                    Marshal.WriteByte(dataBuffer, offset + i, (byte)src[i]);
                }
                else
                {
                    Marshal.WriteByte(dataBuffer, offset + i, 0);
                }
            }
        }
        /// <summary>
        /// Copies the first sz bytes of the array into the record buffer at offset; the array must
        /// hold at least sz bytes.
        /// </summary>
        private void writeBytes(byte[] dest, int offset, int sz)
        {
            for (int i = 0; i < sz; i++)
            {
                Marshal.WriteByte(dataBuffer, offset + i, dest[i]);
            }
        }
        /// <summary>
        /// Name of the file last created or opened successfully; empty after close, reset, or any
        /// create or open that threw or returned a non-zero status.
        /// </summary>
        public string FileName
        {
            get { return fullFilePath; }
        }
        /// <summary>
        /// Creates a file from the layout in Create, which the engine receives as the data buffer.
        /// The new file is not marked open, so the record methods still need OpenBTRFile
        /// afterwards. Returns false on an empty name, an exception or a non-zero status, and
        /// clears FileName in the last two cases.
        /// </summary>
        public bool CreateBTRFile(ref BTR_FILE_CREATE Create, string fn)
        {
            if (fn != string.Empty && fn.Length > 0)
            {
                // A name equal to FileName is taken to be in the key buffer already, so the copy
                // is skipped.
                if (!fn.Equals(fullFilePath))
                {
                    for (int i = 0; i < fn.Length; i++)
                    {
                        keyBuffer[i] = (byte)fn[i];
                    }
                }
                keyLen = (byte)fn.Length;
                keyNum = '\0';
                bStat = 0;
                // The data length is the marshalled size of BTR_FILE_CREATE, looked up by its
                // namespace-qualified name.
                dataLen = (ushort)Marshal.SizeOf(System.Type.GetType("BTR.BTR_FILE_CREATE"));
                try
                {
                    bStat = BtrCall.BTRCALLID(BTR_CODE.B_CREATE, posBlock, ref Create, ref dataLen, keyBuffer, keyLen, keyNum, ref clientid);
                }
                catch (Exception errX)
                {
                    showExceptionMsg(errX.Message, "BTRCALL Exception", MessageBoxIcon.Error);
                    fullFilePath = string.Empty;
                    return false;
                }
                if (bStat == 0)
                {
                    fullFilePath = fn;
                    return true;
                }
                fullFilePath = string.Empty;
                showExceptionMsg("B_OPEN - Btrieve code: " + bStat, "BTRCALL Error", MessageBoxIcon.Error);
            }
            return false;
        }
        /// <summary>
        /// Opens fn and makes it this object's current file. The record buffer is allocated first,
        /// so reads and inserts have a target once fileOpened is set. fn must fit the 255-byte key
        /// buffer. Returns false when allocation fails, fn is empty, the call throws or the engine
        /// returns a non-zero status.
        /// </summary>
        public bool OpenBTRFile(string fn)
        {
            fileOpened = false;
            if (dataBuffer == IntPtr.Zero)
            {
                if (!alloc())
                {
                    return false;
                }
            }
            // Zeroing the whole key buffer keeps bytes left over from a longer earlier name from
            // following this one.
            for (int i = 0; i < keyBuffer.Length; i++) keyBuffer[i] = 0;
            if (fn != string.Empty && fn.Length > 0)
            {
                for (int i = 0; i < fn.Length; i++)
                {
                    keyBuffer[i] = (byte)fn[i];
                }
                keyLen = (byte)fn.Length;
                keyNum = '\0';
                // The open passes no data buffer, so its length is 0.
                dataLen = 0;
                bStat = 0;
                try
                {
                    bStat = BtrCall.BTRCALLID(BTR_CODE.B_OPEN, posBlock, IntPtr.Zero, ref dataLen, keyBuffer, keyLen, keyNum, ref clientid);
                }
                catch (Exception errX)
                {
                    showExceptionMsg(errX.Message, "BTRCALL Exception", MessageBoxIcon.Error);
                    fullFilePath = string.Empty;
                    return false;
                }
                if (bStat == 0)
                {
                    fileOpened = true;
                    fullFilePath = fn;
                    return true;
                }
                fullFilePath = string.Empty;
                showExceptionMsg("B_OPEN - Btrieve code: " + bStat, "BTRCALL Error", MessageBoxIcon.Error);
            }
            return false;
        }
        /// <summary>
        /// Closes the current file through its position block. FileName is cleared and fileOpened
        /// reset before the call, so even a failed close leaves the object treated as closed.
        /// Returns true at once when no file was open.
        /// </summary>
        public bool CloseBTRFile()
        {
            fullFilePath = string.Empty;
            if (!fileOpened)
            {
                return true;
            }
            keyLen = 0;
            keyNum = '\0';
            dataLen = 0;
            bStat = 0;
            fileOpened = false;
            posBlock.Initialize();
            keyBuffer.Initialize();
            try
            {
                bStat = BtrCall.BTRCALLID(BTR_CODE.B_CLOSE, posBlock, IntPtr.Zero, ref dataLen, keyBuffer, keyLen, keyNum, ref clientid);
            }
            catch (Exception errX)
            {
                showExceptionMsg(errX.Message, "BTRCALL Exception", MessageBoxIcon.Error);
                return false;
            }
            if (bStat != 0)
            {
                showExceptionMsg("B_CLOSE - Btrieve code: " + bStat, "BTRCALL Error", MessageBoxIcon.Error);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Resets the engine for this object's client ID after clearing all local file state.
        /// Exceptions are swallowed and the status is not checked, so it always returns true.
        /// </summary>
        public bool ResetBTR()
        {
            keyLen = 0;
            keyNum = '\0';
            dataLen = 0;
            bStat = 0;
            fileOpened = false;
            fullFilePath = string.Empty;
            posBlock.Initialize();
            keyBuffer.Initialize();
            try
            {
                bStat = BtrCall.BTRCALLID(BTR_CODE.B_RESET, posBlock, IntPtr.Zero, ref dataLen, keyBuffer, keyLen, keyNum, ref clientid);
            }
            catch (Exception)
            {
            }
            return true;
        }
        /// <summary>
        /// Fills ver with version data from the engine for a file name given in the key buffer. It
        /// needs no open file but still passes the shared position block. Returns false on an empty
        /// name, an exception or a non-zero status.
        /// </summary>
        public bool GetBTRVersion(string fn, ref BTR_VERSION ver)
        {
            bStat = 0;
            if (fn == string.Empty || fn.Length == 0)
                return false;
            // dataLen offers exactly the marshalled size of BTR_VERSION.
            dataLen = (uint)Marshal.SizeOf(System.Type.GetType("BTR.BTR_VERSION"));
            for (int i = 0; i < keyBuffer.Length; i++) keyBuffer[i] = 0;
            for (int i = 0; i < fn.Length; i++)
            {
                keyBuffer[i] = (byte)fn[i];
            }
            keyLen = (byte)fn.Length;
            keyNum = '\0';
            try
            {
                bStat = BtrCall.BTRCALLID(BTR_CODE.B_VERSION, posBlock, ref ver, ref dataLen, keyBuffer, keyLen, keyNum, ref clientid);
            }
            catch (Exception errX)
            {
                showExceptionMsg(errX.Message, "BTRCALL Exception", MessageBoxIcon.Error);
                return false;
            }
            if (bStat == 0)
            {
                return true;
            }
            showExceptionMsg("B_VERSION - Btrieve code: " + bStat, "BTRCALL Error", MessageBoxIcon.Error);
            return false;
        }
        /// <summary>
        /// Fills stats for the open file. key goes to the engine as the key number, keyLen is 0,
        /// and the key buffer is passed as it stands.
        /// </summary>
        public bool GetBTRStatus(ref BTR_FILE_STATS stats, short key)
        {
            bStat = 0;
            if (!fileOpened) return false;
            dataLen = (ushort)Marshal.SizeOf(System.Type.GetType("BTR.BTR_FILE_STATS"));
            keyLen = 0;
            keyNum = (char)key;
            try
            {
                bStat = BtrCall.BTRCALLID(BTR_CODE.B_STATUS, posBlock, ref stats, ref dataLen, keyBuffer, keyLen, keyNum, ref clientid);
            }
            catch (Exception errX)
            {
                showExceptionMsg(errX.Message, "BTRCALL Exception", MessageBoxIcon.Error);
                return false;
            }
            if (bStat == 0)
            {
                return true;
            }
            showExceptionMsg("B_STATUS - Btrieve code: " + bStat, "BTRCALL Error", MessageBoxIcon.Error);
            return false;
        }
        /// <summary>
        /// dataLen goes in as the data buffer's size and comes back as the actual record length,
        /// which is then the number of bytes read.
        /// </summary>
        public bool GetBTRFirstRec(ref string outBuffer)
        {
            bStat = 0;
            if (!fileOpened) return false;
            // Offers the whole buffer: with memorySz 1024 and a 300-byte record, dataLen comes
            // back as 300 and outBuffer gets 300 characters.
            dataLen = memorySz;
            // keyLen 255 lets the engine return the found record's key in the full key buffer;
            // keyNum 0 reads by key 0.
            keyLen = 255;
            keyNum = '\0';
            try
            {
                bStat = BtrCall.BTRCALLID(BTR_CODE.B_GET_FIRST, posBlock, dataBuffer, ref dataLen, keyBuffer, keyLen, keyNum, ref clientid);
            }
            catch (Exception errX)
            {
                showExceptionMsg(errX.Message, "BTRCALL Exception", MessageBoxIcon.Error);
                return false;
            }
            if (bStat == 0)
            {
                readBytes(ref outBuffer, 0, (int)dataLen);
                return true;
            }
            showExceptionMsg("B_GET_FIRST - Btrieve code: " + bStat, "BTRCALL Error", MessageBoxIcon.Error);
            return false;
        }
        /// <summary>
        /// Reads the record after the current one in key 0 order, continuing from the position
        /// block left by GetBTRFirstRec or an earlier call. Returns 0 with outBuffer filled, -1
        /// when no file is open, -2 when the call throws, or else the engine's non-zero status. No
        /// message is shown for that status, so callers can stop on it.
        /// </summary>
        public int GetBTRNextRec(ref string outBuffer)
        {
            bStat = 0;
            if (!fileOpened)
                return -1;
            dataLen = memorySz;
            keyLen = 255;
            keyNum = '\0';
            try
            {
                bStat = BtrCall.BTRCALLID(BTR_CODE.B_GET_NEXT, posBlock, dataBuffer, ref dataLen, keyBuffer, keyLen, keyNum, ref clientid);
            }
            catch (Exception errX)
            {
                showExceptionMsg(errX.Message, "BTRCALL Exception", MessageBoxIcon.Error);
                return -2;
            }
            if (bStat == 0)
            {
                readBytes(ref outBuffer, 0, (int)dataLen);
                return 0;
            }
            return bStat;
        }
        /// <summary>
        /// Inserts data as one record inside a transaction: begin, then insert, then end on success
        /// or abort on any failure. Returns false without calling the engine when no file is open
        /// or data is longer than the buffer.
        /// </summary>
        public bool InsertBTRRec(string data)
        {
            bStat = 0;
            if (!fileOpened)
            {
                return false;
            }
            // A record longer than the data buffer would be written past its end.
            if (data.Length > memorySz)
            {
                return false;
            }
            dataLen = 0;
            keyLen = 0;
            keyNum = '\0';
            // The transaction calls get their own fresh position and key blocks, so the file's
            // posBlock and keyBuffer are left for the insert.
            byte[] pb = new byte[128];
            byte[] kb = new byte[255];
            try
            {
                bStat = BtrCall.BTRCALLID(BTR_CODE.B_BEGIN_TRANSACTION, pb, IntPtr.Zero, ref dataLen, kb, keyLen, keyNum, ref clientid);
                if (bStat == 0)
                {
                    // dataLen is exactly the record length, because each character becomes one
                    // byte with no padding.
                    dataLen = (uint)data.Length;
                    keyLen = 255;
                    writeBytes(data, 0, data.Length);
                    bStat = BtrCall.BTRCALLID(BTR_CODE.B_INSERT, posBlock, dataBuffer, ref dataLen, keyBuffer, keyLen, keyNum, ref clientid);
                }
            }
            catch (Exception errX)
            {
                showExceptionMsg(errX.Message, "BTRCALL Exception", MessageBoxIcon.Error);
                // -2 marks an exception, so the code below takes the abort path.
                bStat = -2;
            }
            // Begin, end and abort carry no data or key, so both lengths go back to 0.
            dataLen = 0;
            keyLen = 0;
            if (bStat == 0)
            {
                // Ends the transaction begun above, using the same scratch blocks.
                BtrCall.BTRCALLID(BTR_CODE.B_END_TRANSACTION, pb, IntPtr.Zero, ref dataLen, kb, keyLen, keyNum, ref clientid);
                return true;
            }
            else
            {
                // Abort runs whether begin, the insert or the call itself failed, and the message
                // reports whichever status was set last, or -2.
                BtrCall.BTRCALLID(BTR_CODE.B_ABORT_TRANSACTION, pb, IntPtr.Zero, ref dataLen, kb, keyLen, keyNum, ref clientid);
                showExceptionMsg("B_INSERT - Btrieve code: " + bStat, "BTRCALL Error", MessageBoxIcon.Error);
            }
            return false;
        }
    }
}
