/*
 * Decodes ILDA laser frame data from a BinaryReader that stands at a 32-byte section header,
 * either into an LFrame of points or by just moving the stream past the section. LoadILDAFrame
 * reads the signature and format code, then hands off to a per-format loader that reads the rest
 * of the header and the fixed-size point records. Decoded frames have their colors rotated by
 * ReorganizePoints and are then merged by LFrame.Normalize. A palette section keeps its colors in
 * the static m_CustomPallete only while the section after it loads, so that field is state shared
 * by every caller. A false result marks a missing, unknown or truncated section, and the adapter's
 * scan loop stops on it.
 */
using System;
using System.IO;
using ValneVio.Mathematics;

// ---------------------------------------------------------------------------------
// Файл ILDAImporter.cs
// ---------------------------------------------------------------------------------
// Провайдер фреймов ILDA
// Используется для загрузки файлов формата ILDA (*.ild) в лазерный воспроизводитель DorraTix
// ---------------------------------------------------------------------------------

//добавлена поддержка 5 фрейма

namespace ValneVio.Laser.ILDA
{
    /// <summary>
    /// Every method here is static, so the public constructor makes an object with nothing to call;
    /// the two static palette fields are the only state.
    /// </summary>
    public class ILDAImporter
    {
        public ILDAImporter()
        {
        }

        /// <summary>
        /// Fixed table of 64 RGB rows for indexed colors in formats 0 and 1; a record's color byte
        /// selects the row, so only byte values 0 to 63 land in the table.
        /// </summary>
        private static byte[,] m_EightBitPalette = new byte[,]
        {
            {255, 0, 0 },
            {255, 16, 0 },
            {255, 32, 0 },
            {255, 48, 0 },
            {255, 64, 0 },
            {255, 80, 0 },
            {255, 96, 0 },
            {255, 112, 0 },
            {255, 128, 0 },
            {255, 144, 0 },
            {255, 160, 0 },
            {255, 176, 0 },
            {255, 192, 0 },
            {255, 208, 0 },
            {255, 224, 0 },
            {255, 240, 0 },
            {255, 255, 0 },
            {224, 255, 0 },
            {192, 255, 0 },
            {160, 255, 0 },
            {128, 255, 0 },
            {96, 255, 0 },
            {64, 255, 0 },
            {32, 255, 0 },
            {0, 255, 0 },
            {0, 255, 32 },
            {0, 255, 64 },
            {0, 255, 96 },
            {0, 255, 128 },
            {0, 255, 160 },
            {0, 255, 192 },
            {0, 255, 224 },
            {0, 130, 255 },
            {0, 114, 255 },
            {0, 104, 255 },
            {10, 96, 255 },
            {0, 82, 255 },
            {0, 98, 255 },
            {0, 72, 255 },
            {0, 32, 255 },
            {0, 0, 255 },
            {32, 0, 255 },
            {64, 0, 255 },
            {96, 0, 255 },
            {128, 0, 255 },
            {160, 0, 255 },
            {192, 0, 255 },
            {224, 0, 255 },
            {255, 0, 255 },
            {255, 32, 255 },
            {255, 64, 255 },
            {255, 96, 255 },
            {255, 128, 255 },
            {255, 160, 255 },
            {255, 192, 255 },
            {255, 224, 255 },
            {255, 255, 255 },
            {255, 224, 224 },
            {255, 255, 255 },
            {254, 160, 160 },
            {255, 128, 128 },
            {254, 96, 96 },
            {255, 64, 64 },
            {255, 32, 32 }
        };

        /// <summary>
        /// Rows read from a palette section; set only while LoadILDAFrame loads the section right
        /// after it, and used by formats 0 and 1 only when its row count equals that frame's record
        /// count.
        /// </summary>
        private static byte[,] m_CustomPallete = null;

        /// <summary>
        /// Decodes the next section into frame; the wrapper passes justSkip false.
        /// </summary>
        public static bool LoadILDAFrame(ref BinaryReader ildaReader, out LFrame frame)
        {
            return LoadILDAFrame(false, ref ildaReader, out frame);
        }

        /// <summary>
        /// Moves past the next section without building points; the caller learns only whether a
        /// section was there and where the stream now stands.
        /// </summary>
        public static bool LoadILDAFrame(ref BinaryReader ildaReader)
        {
            return LoadILDAFrame(true, ref ildaReader, out LFrame frame);
        }

        /// <summary>
        /// Reads one section from the reader's current position and leaves the reader after it.
        /// With justSkip true, formats 0, 1, 4 and 5 seek over their point data and leave frame
        /// null. Returns false at end of data, on a wrong signature, an unknown format or a loader
        /// failure.
        /// </summary>
        public static bool LoadILDAFrame(bool justSkip, ref BinaryReader ildaReader, out LFrame frame)
        {
            // Set first so every early return leaves the out parameter assigned.
            frame = null;

            //check for end of file
            if (ildaReader.BaseStream.Position + 32 > ildaReader.BaseStream.Length)
            {
                return false;
            }

            byte[] ouByte = new byte[4];

            //first 4 bytes SHOULD BE "ILDA"
            ildaReader.Read(ouByte, 0, 4);
            // Each byte becomes one char so the four bytes can be compared as a string; on a
            // mismatch the reader is left 4 bytes further on.
            char[] preLude = new char[4];
            for (int i = 0; i < 4; i++)
            {
                preLude[i] = Convert.ToChar(ouByte[i]);
            }

            // Any other signature ends loading, so a frame scan stops at the first non-ILDA bytes.
            if (new string(preLude) != "ILDA")
            {
                System.Diagnostics.Trace.WriteLine("ILDA error - prelude not supported by this version of LDImport");
                return false;
            }

            //next 3 bytes	(24-bit) are null
            ildaReader.BaseStream.Seek(3, SeekOrigin.Current);

            //next byte is format code
            int formatCode = ildaReader.Read();

            switch (formatCode)
            {
                case 0:
                    if (LoadFormat0(justSkip, ref ildaReader, out frame) == false)
                    {
                        return false;
                    }

                    break;

                case 1:
                    if (LoadFormat1(justSkip, ref ildaReader, out frame) == false)
                    {
                        return false;
                    }

                    break;

                // A section of 3-byte color records: they are seeked over and a placeholder frame
                // holding one default point is returned at once, so this case skips the color
                // rotation and normalization below, even in skip mode.
                case 2:
                    if (SkipFormat2(ref ildaReader) == false)
                    {
                        return false;
                    }

                    frame = new LFrame(0)
                    {
                        Points = new LPoint[1]
                    };
                    return true;

                // The palette lives in the static field only for the next section, which is loaded
                // here by a recursive call with the same justSkip flag and gets its own rotation
                // and normalization. Both exits clear the palette so it cannot reach a later
                // frame. In a scan, the palette and the section after it form a single recorded
                // offset.
                case 3:
                    //load the custom pallete
                    if (LoadCustomPallete(ref ildaReader) == false)
                    {
                        return false;
                    }

                    //load the fram (which should be the next one)
                    if (LoadILDAFrame(justSkip, ref ildaReader, out frame) == false)
                    {
                        m_CustomPallete = null;
                        return false;
                    }

                    m_CustomPallete = null;
                    return true;

                case 5:
                    if (LoadFormat5(justSkip, ref ildaReader, out frame) == false)
                    {
                        return false;
                    }

                    break;

                case 4:
                    if (LoadFormat4(justSkip, ref ildaReader, out frame) == false)
                    {
                        return false;
                    }

                    break;

                default:
                    // Unlisted codes stop loading, and so does the -1 that Read() returns at end
                    // of stream.
                    System.Diagnostics.Trace.WriteLine("ILDA error - format " + formatCode.ToString() + " is not supported");
                    return false;
            }

            // Only full loads reach this step. ReorganizePoints changes the same array the frame
            // holds, so the rotated colors are in place before Normalize merges runs of matching
            // points.
            if (justSkip == false && frame != null)
            {
                var pts = frame.Points;

                ///Костыль
                ReorganizePoints(ref pts);

                frame.Normalize();
            }

            // A full load that produced no frame counts as a failure.
            if (justSkip == false && frame == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Format 0: 8-byte records of big-endian signed X, Y and Z, a status byte and a color
        /// index. The reader must stand just after the 8-byte signature and format block.
        /// </summary>
        private static bool LoadFormat0(bool justSkip, ref BinaryReader ildaReader, out LFrame frame)
        {
            int i;

            //8 bytes -> name
            byte[] ouByte = new byte[8];
            // Name and company are read only to move the stream forward; their bytes are
            // discarded.
            ildaReader.Read(ouByte, 0, 8);

            //8 bytes -> company name
            byte[] buffer = new byte[8];
            ildaReader.Read(buffer, 0, 8);


            //2 bytes (16-bit) for the number of records
            byte[] cntByte = new byte[8];
            // These eight bytes complete the 32-byte header. Only the first two are used, as a
            // big-endian record count: 0x01 0x2C gives 300 records.
            ildaReader.Read(cntByte, 0, 8);

            int count = (cntByte[0] << 8) + cntByte[1];

            bool usingCustomPallete = false;
            // Palette colors are used only when the row count matches the record count; otherwise
            // the fixed table applies.
            if (m_CustomPallete != null && m_CustomPallete.GetLength(0) == count)
            {
                usingCustomPallete = true;
            }

            // integrity check
            if (ildaReader.BaseStream.Position + count * 8 > ildaReader.BaseStream.Length)
            {
                // Reached when the remaining bytes cannot hold count * 8, so a truncated section
                // fails before anything is allocated and no partial points are returned.
                frame = null;
                System.Diagnostics.Trace.WriteLine("ILDA error - premature end of file");
                return false;
            }

            if (justSkip == true)
            {
                // Skip mode seeks past the record bytes without reading them and reports success
                // with no frame.
                ildaReader.BaseStream.Seek(count * 8, SeekOrigin.Current);
                frame = null;
                return true;
            }

            byte[] data = new byte[8 * count];

            //read the records
            ildaReader.Read(data, 0, 8 * count);

            var points = new LPoint[count];

            // The table has 64 rows of 3 bytes, so this is 64.
            var eightBitPaletteSize = m_EightBitPalette.Length / 3;

            int rawIndex = 0;
            int intValue = 0;

            for (i = 0; i < count; i++)
            {
                //X axis
                intValue = (data[rawIndex] << 8) + data[rawIndex + 1];
                // Turns the unsigned 16-bit value into two's complement: 0xFF 0x38 reads as 65336
                // and becomes -200, which keeps coordinates in -32768 to 32767.
                if (intValue > 32767)
                {
                    intValue -= 65536;
                }

                points[i].x = intValue;


                //Y axis
                intValue = (data[rawIndex + 2] << 8) + data[rawIndex + 3];
                if (intValue > 32767)
                {
                    intValue -= 65536;
                }

                points[i].y = intValue;

                //Z axis
                intValue = (data[rawIndex + 4] << 8) + data[rawIndex + 5];
                if (intValue > 32767)
                {
                    intValue -= 65536;
                }

                points[i].z = intValue;

                //check for blanking bits
                if ((data[rawIndex + 6] & 64) == 0 && (data[rawIndex + 6] & 128) == 0)
                {
                    //color index
                    if (usingCustomPallete)
                    {
                        points[i].r = m_CustomPallete[i, 0];
                        points[i].g = m_CustomPallete[i, 1];
                        points[i].b = m_CustomPallete[i, 2];
                    }
                    else if ((int)data[rawIndex + 7] < eightBitPaletteSize)
                    {
                        // A color byte below 64 selects that row of the fixed table, so byte 16
                        // gives row 16; bytes 64 to 255 take the white branch.
                        points[i].r = m_EightBitPalette[(int)data[rawIndex + 7], 0];
                        points[i].g = m_EightBitPalette[(int)data[rawIndex + 7], 1];
                        points[i].b = m_EightBitPalette[(int)data[rawIndex + 7], 2];
                    }
                    //white if out of bounds index
                    else
                    {
                        points[i].r = 255;
                        points[i].g = 255;
                        points[i].b = 255;
                    }
                }

                // Records with status bit 0x40 or 0x80 set skip the color branch above and keep
                // the zero color of a fresh array element. Each record starts with multiplier 1,
                // and Normalize later adds up runs of equal points.
                points[i].multiplier = 1;

                rawIndex += 8;
            }


            // The frame holds the points in file order; rotation and normalization follow in
            // LoadILDAFrame.
            frame = new LFrame(0)
            {
                Points = points
            };

            return true;
        }

        /// <summary>
        /// Format 1: 6-byte records of big-endian signed X and Y, a status byte and a color index,
        /// with Z set to 0. Header reading and the truncation check work as in LoadFormat0.
        /// </summary>
        private static bool LoadFormat1(bool justSkip, ref BinaryReader ildaReader, out LFrame frame)
        {

            //8 bytes -> name
            byte[] ouByte = new byte[8];
            ildaReader.Read(ouByte, 0, 8);

            //8 bytes -> company name
            byte[] buffer = new byte[8];
            ildaReader.Read(buffer, 0, 8);

            //2 bytes (16-bit) for the number of records
            byte[] cntByte = new byte[8];
            ildaReader.Read(cntByte, 0, 8);

            int count = (cntByte[0] << 8) + cntByte[1];

            bool usingCustomPallete = false;
            if (m_CustomPallete != null && m_CustomPallete.GetLength(0) == count)
            {
                usingCustomPallete = true;
            }

            // integrity check
            if (ildaReader.BaseStream.Position + count * 6 > ildaReader.BaseStream.Length)
            {
                frame = null;
                System.Diagnostics.Trace.WriteLine("ILDA error - premature end of file");
                return false;
            }

            if (justSkip == true)
            {
                ildaReader.BaseStream.Seek(count * 6, SeekOrigin.Current);
                frame = null;

                return true;
            }

            //read the records
            byte[] data = new byte[6 * count];
            ildaReader.Read(data, 0, 6 * count);

            //copy them into our vector

            var points = new LPoint[count];

            var eightBitPaletteSize = m_EightBitPalette.Length / 3;

            int rawIndex = 0;

            int intValue = 0;
            for (int i = 0; i < count; i++)
            {
                intValue = (data[rawIndex] << 8) + data[rawIndex + 1];
                if (intValue > 32767)
                {
                    intValue -= 65536;
                }

                points[i].x = intValue;

                intValue = (data[rawIndex + 2] << 8) + data[rawIndex + 3];
                if (intValue > 32767)
                {
                    intValue -= 65536;
                }

                points[i].y = intValue;

                points[i].z = 0;

                // Unlike format 0, the status is at byte 4 and an index of 64 or more keeps the
                // zero color instead of white; the palette rows are used only for indices under
                // 64.
                if ((data[rawIndex + 4] & 64) == 0 && (data[rawIndex + 4] & 128) == 0)
                {
                    if (data[rawIndex + 5] < eightBitPaletteSize)
                    {
                        if (usingCustomPallete == true)
                        {
                            points[i].r = m_CustomPallete[i, 0];
                            points[i].g = m_CustomPallete[i, 1];
                            points[i].b = m_CustomPallete[i, 2];
                        }
                        else
                        {
                            points[i].r = m_EightBitPalette[(int)data[rawIndex + 5], 0];
                            points[i].g = m_EightBitPalette[(int)data[rawIndex + 5], 1];
                            points[i].b = m_EightBitPalette[(int)data[rawIndex + 5], 2];
                        }
                    }
                }

                points[i].multiplier = 1;

                // A 6-byte stride, matching the size check and the seek above.
                rawIndex += 6;
            }

            frame = new LFrame
            {
                Points = points
            };

            return true;
        }

        /// <summary>
        /// Reads the rest of a 32-byte header and seeks past 3-byte records without keeping them;
        /// 256 records skip 768 bytes. Returns false when the file is shorter than that.
        /// </summary>
        private static bool SkipFormat2(ref BinaryReader ildaReader)
        {
            //8 bytes -> name
            byte[] ouByte = new byte[8];
            ildaReader.Read(ouByte, 0, 8);
            //8 bytes -> company name
            byte[] buffer = new byte[8];
            ildaReader.Read(buffer, 0, 8);
            //2 bytes (16-bit) for the number of records
            byte[] cntByte = new byte[8];
            ildaReader.Read(cntByte, 0, 8);

            const int recordSize = 3;

            int count = (cntByte[0] << 8) + cntByte[1];

            // integrity check
            if (ildaReader.BaseStream.Position + count * recordSize > ildaReader.BaseStream.Length)
            {
                System.Diagnostics.Trace.WriteLine("ILDA error - premature end of file");
                return false;
            }

            ildaReader.BaseStream.Seek(recordSize * count, SeekOrigin.Current);

            return true;
        }

        /// <summary>
        /// Runs after the first 8 header bytes of a palette section. It fills the static palette
        /// with one 3-byte RGB row per entry, read in file order.
        /// </summary>
        private static bool LoadCustomPallete(ref BinaryReader ildaReader)
        {
            byte[] byteBuffer = new byte[4];

            ildaReader.Read(byteBuffer, 0, 4);

            ildaReader.Read(byteBuffer, 0, 4);

            // The first 4-byte word is discarded and the second is a big-endian 32-bit entry
            // count: 00 00 01 00 gives 256. A first byte of 0x80 or more makes the sum negative.
            // The check below rejects that, and it uses a long product to reject any count whose
            // rows would run past the end of the file.
            int length = (byteBuffer[0] << 24) + (byteBuffer[1] << 16) + (byteBuffer[2] << 8) + byteBuffer[3];

            // integrity check
            if (length < 0 || ildaReader.BaseStream.Position + (long)length * 3 > ildaReader.BaseStream.Length)
            {
                System.Diagnostics.Trace.WriteLine("ILDA error - premature end of file");
                return false;
            }

            // Replaces any earlier palette; after a failed check above, the previous value is left
            // as it was.
            m_CustomPallete = new byte[length, 3];

            for (int i = 0; i < length; i++)
            {
                ildaReader.Read(byteBuffer, 0, 3);
                m_CustomPallete[i, 0] = byteBuffer[0];
                m_CustomPallete[i, 1] = byteBuffer[1];
                m_CustomPallete[i, 2] = byteBuffer[2];
            }

            return true;
        }

        /// <summary>
        /// Format 4: 10-byte records of big-endian signed X, Y and Z, a status byte, then blue,
        /// green and red bytes. The colors are direct, so no palette is involved.
        /// </summary>
        private static bool LoadFormat4(bool justSkip, ref BinaryReader ildaReader, out LFrame frame)
        {
            int i;

            //8 bytes -> name
            byte[] ouByte = new byte[8];
            ildaReader.Read(ouByte, 0, 8);

            //8 bytes -> company name
            byte[] buffer = new byte[8];
            ildaReader.Read(buffer, 0, 8);


            //2 bytes (16-bit) for the number of records
            byte[] cntByte = new byte[8];
            ildaReader.Read(cntByte, 0, 8);

            int count = (cntByte[0] << 8) + cntByte[1];

            // integrity check
            if (ildaReader.BaseStream.Position + count * 10 > ildaReader.BaseStream.Length)
            {
                frame = null;
                System.Diagnostics.Trace.WriteLine("ILDA error - premature end of file");

                return false;
            }

            if (justSkip == true)
            {
                ildaReader.BaseStream.Seek(count * 10, SeekOrigin.Current);
                frame = null;

                return true;
            }

            byte[] data = new byte[10 * count];

            //read the records
            ildaReader.Read(data, 0, 10 * count);

            var points = new LPoint[count];

            int rawIndex = 0;
            int intValue = 0;

            for (i = 0; i < count; i++)
            {
                //X axis
                intValue = (data[rawIndex] << 8) + data[rawIndex + 1];
                if (intValue > 32767)
                {
                    intValue -= 65536;
                }

                points[i].x = intValue;

                //Y axis
                intValue = (data[rawIndex + 2] << 8) + data[rawIndex + 3];
                if (intValue > 32767)
                {
                    intValue -= 65536;
                }

                points[i].y = intValue;

                //Z axis
                intValue = (data[rawIndex + 4] << 8) + data[rawIndex + 5];
                if (intValue > 32767)
                {
                    intValue -= 65536;
                }

                points[i].z = intValue;

                //check for blanking bits
                if ((data[rawIndex + 6] & 64) == 0 && (data[rawIndex + 6] & 128) == 0)
                {
                    // Bytes 7, 8 and 9 hold blue, green and red, hence the reversed index order.
                    points[i].r = data[rawIndex + 9];
                    points[i].g = data[rawIndex + 8];
                    points[i].b = data[rawIndex + 7];
                }

                points[i].multiplier = 1;

                rawIndex += 10;
            }


            frame = new LFrame(0)
            {
                Points = points
            };

            return true;
        }

        /// <summary>
        /// Format 5: 8-byte records of signed X and Y, a status byte, then blue, green and red,
        /// with Z set to 0. Unlike the other loaders, a record count of zero is rejected, so a
        /// zero-count section of this format ends a scan.
        /// </summary>
        private static bool LoadFormat5(bool justSkip, ref BinaryReader ildaReader, out LFrame frame)
        {
            // Record size in bytes, used for the size check, the seek and the loop stride.
            int allocSize = 8;
            //8 bytes -> name
            byte[] ouByte = new byte[8];
            ildaReader.Read(ouByte, 0, 8);

            //8 bytes -> company name
            byte[] buffer = new byte[8];
            ildaReader.Read(buffer, 0, 8);


            //2 bytes (16-bit) for the number of records
            byte[] cntByte = new byte[8];
            ildaReader.Read(cntByte, 0, 8);

            int count = (cntByte[0] << 8) + cntByte[1];
            if (count == 0)
            {
                System.Diagnostics.Trace.WriteLine("ILDA error - count 0 (8)");
                frame = null;
                return false;
            }

            // integrity check
            if (ildaReader.BaseStream.Position + count * allocSize > ildaReader.BaseStream.Length)
            {
                System.Diagnostics.Trace.WriteLine("ILDA error - premature end of file");
                frame = null;
                return false;
            }

            if (justSkip == true)
            {
                ildaReader.BaseStream.Seek(count * allocSize, SeekOrigin.Current);
                frame = null;
                return true;
            }

            byte[] data = new byte[allocSize * count];

            //read the records
            ildaReader.Read(data, 0, allocSize * count);

            var points = new LPoint[count];

            int rawIndex = 0;
            int intValue = 0;


            for (int i = 0; i < count; i++)
            {
                //X axis
                intValue = (data[rawIndex] << 8) + data[rawIndex + 1];
                if (intValue > 32767)
                {
                    intValue -= 65536;
                }

                points[i].x = intValue;

                //Y axis
                intValue = (data[rawIndex + 2] << 8) + data[rawIndex + 3];
                if (intValue > 32767)
                {
                    intValue -= 65536;
                }

                points[i].y = intValue;

                points[i].z = 0;

                if ((data[rawIndex + 4] & 64) == 0 && (data[rawIndex + 4] & 128) == 0)
                {
                    // Bytes 5, 6 and 7 hold blue, green and red, stored into b, g and r in reverse
                    // order.
                    points[i].r = data[rawIndex + 7];
                    points[i].g = data[rawIndex + 6];
                    points[i].b = data[rawIndex + 5];
                }

                points[i].multiplier = 1;

                rawIndex += allocSize;
            }


            frame = new LFrame(0)
            {
                Points = points
            };

            return true;
        }

        /// <summary>
        /// Moves colors one place forward while the positions stay put: each point takes its
        /// predecessor's color and the first point takes the last one's, so colors A, B, C become
        /// C, A, B. An empty array is left alone, and a single point keeps its own color.
        /// </summary>
        private static void ReorganizePoints(ref LPoint[] points)
        {
            if (points.Length == 0)
            {
                return;
            }

            // The last point's color is saved first because the loop overwrites it.
            byte r = points[points.Length - 1].r;
            byte g = points[points.Length - 1].g;
            byte b = points[points.Length - 1].b;

            for (int i = points.Length - 1; i > 0; i--)
            {
                points[i].r = points[i - 1].r;
                points[i].g = points[i - 1].g;
                points[i].b = points[i - 1].b;
            }

            points[0].r = r;
            points[0].g = g;
            points[0].b = b;
        }
    }
}
