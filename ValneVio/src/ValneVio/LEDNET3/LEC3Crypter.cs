/*
 * Keeps a random ChaCha20 key, nonce and starting counter, and uses them to encrypt ByteArray
 * buffers. LZO compression is offered alongside. Init fills the key material, and EncryptFast
 * reads it on every call.
 */
using ValneVio.Cryptography;
using ValneVio.Performance;
using ValneVio.Performance.ByteArrays;
using ValneVio.SystemUtils;
using System;
using System.Text;

namespace ValneVio.LEDNET3
{
    public class LEC3Crypter
    {
        private UInt32 lsCounter = 0;
        private bool lsUseCrypt = true;
        private byte[] lsKey = new byte[32];
        private byte[] lsNonce = new byte[12];
        MiniLZO2 lzoCompress = new MiniLZO2();
        ByteArray cryptedConst = new ByteArray();
        ByteArray cryptedData = new ByteArray();
        #region Constructors
        public LEC3Crypter()
        {
        }
        #endregion
        #region Properties
        public bool UseCrypt { get { return lsUseCrypt; } set { lsUseCrypt = value; } }
        public byte[] Key { get { return lsKey; } }
        public byte[] Nonce { get { return lsNonce; } }
        public UInt32 Counter { get { return lsCounter; } }
        #endregion

        #region Methods
        /// <summary>
        /// The 32-byte key and 12-byte nonce sizes match what ChaCha20 takes.
        /// </summary>
        public void Init()
        {
            using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(lsNonce);
                rng.GetBytes(lsKey);
                byte[] counterBytes = new byte[4];
                rng.GetBytes(counterBytes);
                // Masking off the top bit keeps the starting block counter at or below 0x7FFFFFFF.
                // That leaves at least 2^31 block steps before the 32-bit counter wraps.
                lsCounter = BitConverter.ToUInt32(counterBytes, 0) & 0x7FFFFFFF;
            }
        }
        public ByteArray Compress(byte[] data)
        {
            return lzoCompress.Compress(data);
        }
        public void EncryptFast(ByteArray src, ByteArray dst)
        {
            // A new cipher is built from the stored key, nonce and counter on each call; this
            // method does not change them.
            ChaCha20Cipher ccc = new ChaCha20Cipher(lsKey, lsNonce, lsCounter);

            // dst only ever grows here, so one buffer can serve many calls.
            if (dst.MaxLength < src.UsedLength)
                dst.IncreaseMaxSize(src.UsedLength);
            dst.Clear();
            ccc.EncryptBytes(dst.Array, src.Array, src.UsedLength);
            // Set after encryption, so dst reports exactly the number of source bytes processed.
            dst.UsedLength = src.UsedLength;
        }
        #endregion
    }
}
