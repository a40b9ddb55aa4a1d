/*
 * Provides byte-level helpers for frame data. It computes an additive checksum over a prefix of a
 * buffer, compresses a frame with MiniLZO, and AES-encrypts a buffer into a new array. The methods
 * share no state.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

using ValneVio.Cryptography;


namespace ValneVio.LEDNET3
{
    public static class LEC3Utils
    {
        public static UInt32 CountChecksum( byte[] data)
        {
            return CountChecksum(data, (uint)data.Length);
        }

        /// <summary>
        /// Adds each byte plus its index into a signed sum and returns the bits as unsigned. For
        /// bytes {10, 20}: (0+10)+(1+20)=31. Only the first length bytes count, so length must not
        /// exceed data.Length.
        /// </summary>
        public static UInt32 CountChecksum( byte[] data, UInt32 length)
        {
            UInt32 i = 0;
            Int32 c = 0;
            Int32 checksum = 0;
            for (i = 0; i < length; i++)
            {
                c = (Int32)(i + (char)data[i]);
                checksum += c;
            }
            return (UInt32)checksum;
        }

        public static byte[] CompressFrame(byte[] frameData)
        {
            byte[] compData;
            MiniLZO.Compress(frameData, out compData);
            return compData;
        }

        /// <summary>
        /// An empty array is rejected with the same ArgumentNullException as null. The result holds
        /// only the ciphertext, not the IV.
        /// </summary>
        public static byte[] EncryptToBytes_Aes(byte[] data, byte[] Key, byte[] IV)
        {
            if( data == null || data.Length <= 0)
                throw new ArgumentNullException("data");

            if( Key == null || Key.Length <= 0)
                throw new ArgumentNullException("Key");

            using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                using (MemoryStream ms = new MemoryStream())
                using (CryptoStream cryptoStream = new CryptoStream((Stream)ms, encryptor, CryptoStreamMode.Write))
                {
                    using (BinaryWriter writer = new BinaryWriter((Stream)cryptoStream))
                    {
                        writer.Write(data);
                    }
                    // Disposing the writer first closes the crypto stream, which writes the final
                    // padded block into ms before ToArray.
                    return ms.ToArray();
                }
            }
        }
    }
}
