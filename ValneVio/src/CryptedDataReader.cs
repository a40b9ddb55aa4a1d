using System;

using System.IO;


using System.Windows;

using ValneVio.LEDNET3;

using ValneVio.Laser.Models;
using ValneVio.Laser.Output;
using ValneVio.Laser.IO;
using System.Windows.Controls;

using System.Drawing.Imaging;

using ValneVio.WPF.GUI;


/// <summary>
/// This class allows access to a crypted and/or compressed file.
/// </summary>
unsafe sealed class CryptedDataReader
{
    #region Class Attributes

    /// <summary>
    /// Null until a header has been read; GetDecompressedData relies on it when decompressing.
    /// </summary>
    ValneVio.LEDNET3.LEC3Structs.CryptedDataHeader? header = null;

    /// <summary>
    /// The compressed data. Used only if the file is compressed
    /// </summary>
    byte[] compressedData;

    /// <summary>
    /// The rawdata.
    /// </summary>
    byte[] rawData;

    #endregion


    #region Constructors / Destructors
    
    /// <summary>
    /// Constructor
    /// </summary>
    public CryptedDataReader()
    {
    }


    #endregion
    #region Open/Close file

    /// <summary>
    /// Open a file (Header analysis + Data read)
    /// </summary>
    /// <param name="strm">The data stream</param>
    public void ReadFromStream(Stream strm)
    {
        // close the file if it was opened.
        ResetHeader();

        // read the header
        header = (ValneVio.LEDNET3.LEC3Structs.CryptedDataHeader)ValneVio.SystemUtils.MarshalFileUtils.ReadStructFromStream(strm, typeof (ValneVio.LEDNET3.LEC3Structs.CryptedDataHeader));

        // check the header
        if (!header.HasValue || !header.Value.IsHeaderOk)
            throw new Exception("Can't read crypted and/or compressed data file header at # " + strm.Position.ToString());

        // we don't support ciphered file yet... but be ready for future release!.
        if (header.Value.IsCrypted)
            throw new Exception("CryptedCompressedDataFile can't read crypted data!");

        // load data
        if (header.Value.IsCompressed)
        {
            // load compressed data
            CheckAvailable(strm, (long)header.Value.compressedSize);
            // Only one of compressedData and rawData is filled per read, which is how
            // GetDecompressedData tells whether decompression is still needed.
            compressedData = new byte[header.Value.compressedSize];
            // A single Read may return fewer bytes than asked, and a short read is treated as a
            // failure.
            if (strm.Read(compressedData, 0, compressedData.Length) != compressedData.Length)
                throw new Exception("Can't read compressed data!");
        }
        else
        {
            // just load the raw data
            CheckAvailable(strm, (long)header.Value.rawSize);
            rawData = new byte[header.Value.rawSize];
            if (strm.Read(rawData, 0, rawData.Length) != rawData.Length)
                throw new Exception("Can't read compressed data!");
        }
    }


    /// <summary>
    /// Ensure that the announced data size can be present in the stream
    /// </summary>
    private static void CheckAvailable(Stream strm, long size)
    {
        // A negative size or more bytes than remain are rejected before allocating; streams that
        // cannot seek skip the length test and fail on a short read instead.
        if (size < 0 || (strm.CanSeek && strm.Length - strm.Position < size))
            throw new Exception("Can't read compressed data!");
    }

    /// <summary>
    /// Decompresses on first call and caches the result in rawData; returns null when no data was
    /// read.
    /// </summary>
    public byte[] GetDecompressedData()
    {
        if (rawData != null)    // All the file has been decompressed and is in memory...
            return rawData;     

        if (compressedData == null)  // there is no data in this file.                
            return null;

        // The buffer size comes from the header, so it must match the decompressed length.
        rawData = new byte[header.Value.rawSize];

        ValneVio.Cryptography.MiniLZO.Decompress(compressedData, rawData);

        return rawData;
    }

    /// <summary>
    /// Close the reference to the file and invalidate all data
    /// </summary>
    public void ResetHeader()
    {
        header = null;
        compressedData = null;
        rawData = null;
    }

    #endregion

};
