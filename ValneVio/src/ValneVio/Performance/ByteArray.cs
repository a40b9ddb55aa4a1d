/*
 * Keeps a byte buffer whose capacity (Array.Length) is separate from the count of bytes in use, so
 * appends write into spare room and only copy into a larger array when capacity runs out. Every
 * Append variant grows through IncreaseMaxSize, which adds at least LowestAppendSize bytes, then
 * copies at offset UsedLength and advances it. Clear only resets the count, and ToArray and
 * ToArrayNoCreate copy out the used prefix. A static helper formats bytes as hexadecimal text.
 */
using System;
using System.Text;

namespace ValneVio.Performance
{
    /// <summary>
    /// 必要に応じてサイズを増やすバイト配列。
    /// </summary>
    public class ByteArray
    {
        /// <summary>
        /// 空の配列で作成
        /// </summary>
        public ByteArray() { }

        /// <summary>
        /// バイト配列
        /// </summary>
        public ByteArray(byte[] array, int usedLength = 0)
        {
            // The given array is kept as is, not copied. With the default usedLength of 0 its
            // contents count as unused, and the next append overwrites them from index 0.
            this.array = array;
            this.usedLength = usedLength;
        }

        int lowestAppendSize = 1024;
        /// <summary>
        /// 配列増やすときの最低サイズ
        /// </summary>
        public int LowestAppendSize
        {
            set { lowestAppendSize = value; }
            get { return lowestAppendSize; }
        }

        /// <summary>
        /// <para>1 byteごとを2文字の16進数に変えて</para>
        /// </summary>
        public static string ByteArrayToHEXString(byte[] data, char? splitter = ' ', int start = 0, int count = 0, int rowSize = 0)
        {

            // A count of 0 means the whole array, and start is then reset to 0 as well. Example:
            // bytes 0A FF 01 with rowSize 2 and splitter ' ' give "0A FF ", a line break, then "01
            // ". The splitter follows every byte, the last one included.
            if (count == 0)
            {
                start = 0;
                count = data.Length;
            }
            var sb = new StringBuilder();
            int now = 0;
            for (int i = start; i < start + count; i++)
            {
                if (rowSize > 0)
                {
                    if (now > 0 && now % rowSize == 0)
                    {
                        sb.AppendLine();
                    }
                    now++;
                }
                sb.Append(data[i].ToString("X2"));
                if (splitter != null) sb.Append(splitter.Value);
            }
            return sb.ToString();
        }

        byte[] array = new byte[0];
        /// <summary>
        /// 使ってない部分があることもあるから注意
        /// </summary>
        public byte[] Array
        {
            // Replacing the array leaves usedLength unchanged, so the caller must keep it within
            // the new length.
            set { array = value; }
            get { return array; }
        }

        int usedLength = 0;
        /// <summary>
        /// 利用中のサイズ
        /// </summary>
        public int UsedLength
        {
            get { return usedLength; }
            set { usedLength = value; }
        }

        /// <summary>
        /// 最大のサイズ
        /// </summary>
        public int MaxLength { get { return array.Length; } }

        /// <summary>
        /// 配列はそのままで、使用サイズを0にする。
        /// </summary>
        public void Clear()
        {
            usedLength = 0;
        }

        /// <summary>
        /// 指定した値に増やす、ただしLowestAppendSize以上に。
        /// 最大サイズが指定した値より大きいと、なにも変わらない。
        /// </summary>
        /// <param name="dstlen"></param>
        public void IncreaseMaxSize(int dstlen)
        {
            // Growth also happens when dstlen equals the current length. Example: length 1024 and
            // dstlen 1030 give needToAdd 6, which is raised to 1024, so the new length is 2048 and
            // the old bytes are copied over.
            if (dstlen < array.Length) return;

            int needToAdd = dstlen - array.Length;
            if (needToAdd < LowestAppendSize) needToAdd = LowestAppendSize;

            var temp = new byte[array.Length + needToAdd];
            array.CopyTo(temp, 0);
            array = temp;
        }

        /// <summary>
        /// 指定した配列を追加する。
        /// </summary>
        public void Append(byte[] appArr, int appendFrom = 0, int numOfBytesToAppend = 0)
        {

            //0は指定しなかったとき
            if (numOfBytesToAppend == 0) numOfBytesToAppend = appArr.Length - appendFrom;

            // Because 0 means the rest from appendFrom, a zero-length append cannot be requested
            // through this overload. Buffer.BlockCopy throws if the source range exceeds appArr.
            if (array.Length < numOfBytesToAppend + usedLength)
            {
                IncreaseMaxSize(numOfBytesToAppend + usedLength);
            }
            System.Buffer.BlockCopy(appArr, appendFrom, array, usedLength, numOfBytesToAppend);
            usedLength += numOfBytesToAppend;
        }

        /// <summary>
        /// 指定したByteArrayを追加する。利用サイズ分だけ
        /// </summary>
        public void Append(ByteArray ba)
        {
            if (array.Length < ba.UsedLength + usedLength)
            {
                IncreaseMaxSize(ba.UsedLength + usedLength);
            }
            System.Buffer.BlockCopy(ba.Array, 0, array, usedLength, ba.UsedLength);
            usedLength += ba.UsedLength;
        }

        /// <summary>
        /// 一文字追加
        /// </summary>
        public void Append(byte b)
        {
            // Called for every byte. It grows once usedLength + 1 reaches the current length, so
            // capacity rises in LowestAppendSize steps rather than byte by byte.
            IncreaseMaxSize(usedLength + 1);
            array[usedLength] = b;
            usedLength++;
        }

        /// <summary>
        /// 指定した回数0を連続で追加する
        /// </summary>
        public void AppendZeros(int numOfZeros)
        {
            if (array.Length < numOfZeros + usedLength)
            {
                IncreaseMaxSize(numOfZeros + usedLength);
            }
            for (int i = 0; i < numOfZeros; i++)
            {
                // Zeros are written explicitly because bytes beyond usedLength may still hold old
                // data after Clear.
                array[usedLength++] = 0;
            }
        }

        /// <summary>
        /// わかりやすいように使用サイズ/最大サイズを文字列にして返す。
        /// </summary>
        public override string ToString()
        {
            return "used_len = " + usedLength.ToString() + ", max_len = " + MaxLength.ToString();

        }

        /// <summary>
        /// 使用中の部分をバイト配列にして返す。
        /// </summary>
        public byte[] ToArray()
        {
            var _temp = new byte[usedLength];
            System.Buffer.BlockCopy(array, 0, _temp, 0, _temp.Length);
            return _temp;
        }

        /// <summary>
        /// バイト配列を返す。配列を作らないからいいけど、引数がいる
        /// </summary>
        public void ToArrayNoCreate(ref byte[] outArray)
        {
            // outArray is reused only when its length equals usedLength exactly; otherwise a new
            // array is assigned through the ref parameter.
            if (outArray == null || outArray.Length != usedLength) outArray = new byte[usedLength];
            System.Buffer.BlockCopy(array, 0, outArray, 0, outArray.Length);
        }
    }
}
