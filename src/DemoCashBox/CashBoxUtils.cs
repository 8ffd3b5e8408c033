/*
 * Turns a turnover counter into a short Base64 string. The cash box ID and receipt identifier are
 * hashed with SHA-256, and the first 16 bytes of the hash serve as the init value. The counter is
 * written big-endian into a 16-byte block, encrypted by AES256 with the ASCII bytes of the key
 * string, truncated to the counter length and Base64-encoded. ByteBuffer is a small fixed-size
 * big-endian writer used to build these blocks. makeSalt returns the same 16 hash bytes that
 * encryptTurnOverCounter uses.
 */
using System;
using System.Text;
using Registrierkassa.Signatur;

namespace Registrierkassa.DemoCashBox
{
    /// <summary>
    /// A fixed-size byte array with a write position. Writes advance offset, and writing past the
    /// capacity throws IndexOutOfRangeException.
    /// </summary>
    public class ByteBuffer
    {
        byte[] hb;
        int offset;

        internal static ByteBuffer allocate(int p)
        {
            ByteBuffer bb = new ByteBuffer();
            bb.offset = 0;
            bb.hb = new byte[p];
            return bb;
        }

        /// <summary>
        /// Always writes the most significant byte first. For example, 1 becomes 00 00 00 00 00 00
        /// 00 01 on any host.
        /// </summary>
        internal void putLong(long value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes); // big-endian, as a ByteBuffer writes a long

            for(int i=0;i<bytes.Length;i++)
            {
                hb[offset + i] = bytes[i];
            }

            offset = offset + 8; //64 bit
        }

        /// <summary>
        /// Returns the backing array itself, including any bytes that were never written and are
        /// still zero.
        /// </summary>
        internal byte[] array()
        {
            return hb;
        }

        internal void put(byte[] another)
        {
            for (int i = 0; i < another.Length; i++)
            {
                hb[offset] = another[i];
                offset++;
            }
        }
    }
    class CashBoxUtils
    {
        /// <summary>
        /// Keeps the lowest N bytes of the big-endian form. For example, 300 with N=2 gives 01 2C,
        /// and -2 with N=3 gives FF FF FE. Higher bytes are dropped, so a value that does not fit
        /// in N bytes comes back changed.
        /// </summary>
        public static byte[] get2ComplementRepForLong(long value, int numberOfBytesFor2ComplementRepresentation)
        {
            if ((numberOfBytesFor2ComplementRepresentation < 1)
            || (numberOfBytesFor2ComplementRepresentation > 8))
            {
                throw new Exception("IllegalArgumentException");
            }

            ByteBuffer byteBuffer = ByteBuffer.allocate(8);
            byteBuffer.putLong(value);
            byte[] values = byteBuffer.array();
            if (numberOfBytesFor2ComplementRepresentation == 8)
            {
                return values;
            }
            else
            {
                byte[] result = new byte[numberOfBytesFor2ComplementRepresentation];
                Array.Copy(values, 8 - numberOfBytesFor2ComplementRepresentation, result, 0, numberOfBytesFor2ComplementRepresentation);
                return result;
            }
        }

        internal static string base64Encode(byte[] encryptedTurnOverValue, bool urlEncode)
        {
            return Signatur.Base64Util.Base64Encode(encryptedTurnOverValue, urlEncode);
        }
    }

    class CryptoUtil
    {
        public static String encryptCTR(byte[] concatenatedHashValue, long turnoverCounter, String symmetricKey, int turnOverCounterLengthInBytes)
        {
            ByteBuffer byteBufferTemp = ByteBuffer.allocate(16);
            // The init value array has 16 bytes, so concatenatedHashValue must be at most 16 bytes
            // long.
            byteBufferTemp.put(concatenatedHashValue);
            byte[] initValue = byteBufferTemp.array();

            ByteBuffer byteBuffer = ByteBuffer.allocate(16);
            byteBuffer.putLong(turnoverCounter);
            byte[] turnOverBytes = byteBuffer.array();
            byte[] tmpArray = CashBoxUtils.get2ComplementRepForLong(turnoverCounter, turnOverCounterLengthInBytes);
            // putLong fills bytes 0–7 and the copy then overwrites the first N. For example, with
            // counter 300 and N=5, bytes 0–4 become 00 00 00 01 2C, bytes 5–7 keep 00 01 2C and
            // bytes 8–15 stay 0.
            Array.Copy(tmpArray, 0, turnOverBytes, 0, tmpArray.Length);

            AES256 aes256 = new AES256(); 
            // The key bytes are the ASCII bytes of the string, so the key length equals the
            // string's length.
            byte[] symKeyBinary = Encoding.ASCII.GetBytes(symmetricKey);
            byte[] encryptedTurnOver = aes256.AES_Encrypt(turnOverBytes, symKeyBinary, initValue);
            byte[] encryptedTurnOverValue = new byte[turnOverCounterLengthInBytes];
            // Only the first N bytes of the ciphertext are kept, which makes the result as long as
            // the counter representation.
            Array.Copy(encryptedTurnOver, 0, encryptedTurnOverValue, 0, turnOverCounterLengthInBytes);

            String base64EncodedString = CashBoxUtils.base64Encode(encryptedTurnOverValue,false);

            return base64EncodedString;
        }
    }

    class DemoCashBox
    {
        public static string encryptTurnOverCounter(long turnoverCounter, string turnOverCounterAESKey, string cashBoxIDUTF8String, string receiptIdentifierUTF8String, int turnOverCounterLengthInBytes)
        {
            // The two strings are joined with no separator before hashing, so different ID pairs
            // that concatenate to the same text give the same hash.
            string msgHashConcatenationString = cashBoxIDUTF8String + receiptIdentifierUTF8String;
            byte[] concatenatedHashValue = Signatur.SHA256.ComputeHash(msgHashConcatenationString);
            byte[] first16Bytes = new byte[16];
            Array.Copy(concatenatedHashValue, 0, first16Bytes, 0, 16);
            return CryptoUtil.encryptCTR(first16Bytes, turnoverCounter, turnOverCounterAESKey, turnOverCounterLengthInBytes);
        }

        /// <summary>
        /// Uses the same derivation as encryptTurnOverCounter, so the two return matching 16-byte
        /// values for the same inputs.
        /// </summary>
        public static byte[] makeSalt(string cashBoxIDUTF8String, string receiptIdentifierUTF8String)
        {
            string msgHashConcatenationString = cashBoxIDUTF8String + receiptIdentifierUTF8String;
            byte[] concatenatedHashValue = Signatur.SHA256.ComputeHash(msgHashConcatenationString);
            byte[] first16Bytes = new byte[16];
            Array.Copy(concatenatedHashValue, 0, first16Bytes, 0, 16);
            return first16Bytes;
        }
    }
}
