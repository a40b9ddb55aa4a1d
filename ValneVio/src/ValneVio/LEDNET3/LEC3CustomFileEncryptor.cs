/*
 * Packs data into an encrypted file for one device key. A DataReadyToCrypt header records the raw
 * size, its checksum and the compressed size. That header and the compressed bytes are encrypted
 * together through the key's RSA routine. The result is written after a
 * LEC3SpecialSettingsFileHeader that holds the key's serial number, the encrypted length and a
 * checksum of the encrypted bytes.
 */
using ValneVio.LEDNET3.LEC3Keys;
using ValneVio.SystemUtils;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValneVio.LEDNET3
{
    public class LEC3CustomFileEncryptor
    {
        #region Constructors
        public LEC3CustomFileEncryptor()
        {
        }
        #endregion
        #region Properties
        #endregion

        #region Methods
        public static bool GenerateCustomEncryptedFile(string filename,LEC3Key key,byte[] originalData)
        {
            if(key==null)
            {
                EZLogger.Error("invalid key!");
                return false;
            }
            LEC3Structs.DataReadyToCrypt d;
            d = new LEC3Structs.DataReadyToCrypt();
            byte[] dataForCrypt = originalData;
            d.rawSize = (UInt32)dataForCrypt.Length;
            // rawSize and checksum describe the uncompressed input, while comressedSize describes
            // the bytes that follow this header.
            d.checksum = LEC3Utils.CountChecksum(dataForCrypt);

            byte[] compreesed = LEC3Utils.CompressFrame(dataForCrypt);
            d.comressedSize = (UInt32)compreesed.Length;

            byte[] resultPackage = MarshalUtils.ConvertStructureToByte(d);
            byte[] tempRes = new byte[resultPackage.Length + compreesed.Length];
            resultPackage.CopyTo(tempRes, 0);
            compreesed.CopyTo(tempRes, resultPackage.Length);
            // Header bytes come first, then the compressed data, and both go through one RSA call.
            byte[] finalCrypted = key.CryptOverRSA(tempRes);

            // Both failures return before File.Create. No file is written, and an existing file of
            // that name is replaced only on success.
            if (finalCrypted == null)
            {
                EZLogger.Error("nepodarilo sa zakryptovat data nad RSA!");
                return false;
            }

            using (BinaryWriter bw = new BinaryWriter(File.Create(filename)))
            {
                LEC3PixelCountSet.LEC3SpecialSettingsFileHeader head;
                head = new LEC3PixelCountSet.LEC3SpecialSettingsFileHeader();
                    head.Init(key.SerialNumberUInt32, LEC3Utils.CountChecksum(finalCrypted, (uint)finalCrypted.Length), (uint)finalCrypted.Length);

                    bw.Write(MarshalUtils.ConvertStructureToByte(head));
                    bw.Write(finalCrypted);
                }


            return true;
        }
        #endregion
    }
}
