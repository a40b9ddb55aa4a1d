/*
 * Reads and compares raw memory through a byte pointer with a size and a current position, using
 * the C runtime's memcpy and memcmp through P/Invoke. Copy and compare work at the current
 * position without moving it, and Move is the only call that advances it. MultipleByteArrayParsers
 * moves a list of parsers by the same amount so they stay in step. The pointer is not owned: the
 * memory behind it must stay valid and fixed for as long as the parser is used.
 */
using System;
using System.Collections.Generic;

namespace ValneVio.Performance.ByteArrays
{
    /// <summary>
    /// ポインタでバイト列を読み書きする。
    /// </summary>
    public unsafe class ByteArrayParser
    {
        // MemcpyDirect
        [System.Runtime.InteropServices.DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int memcpy(byte* pDst, byte* pSrc, int count);
        // MemcmpDirect
        [System.Runtime.InteropServices.DllImport("msvcrt.dll", EntryPoint = "memcmp", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int memcmp(byte* buf1, byte* buf2, long count);

        //1byteは最低単位なので、上記のmemcpy(byte* dst, byte* src, int cnt)がそのまま使える。
        public byte* pBuffer = null;
        /// <summary>
        /// size is the number of valid bytes from pBuffer. pos is the offset of the current
        /// position and may exceed size after Move.
        /// </summary>
        public int size;
        public int pos;

        /// <summary>
        /// 空で作成。Initで設定する。
        /// </summary>
        public ByteArrayParser() { }


        /// <summary>
        /// バッファーと配列size
        /// </summary>
        public ByteArrayParser(byte* pBuffer, int size)
        {
            this.Init(pBuffer, size);
        }

        /// <summary>
        /// src1の現在位置からnumOfBytesのバイト列が
        /// src2の現在位置からnumOfBytesのバイト列に一致している場合、
        /// すべてをsrc1からdstへコピーする。
        /// 
        /// そうでなければ何もせずにfalseを返す。
        /// 現在位置は動かない。
        /// </summary>
        public static bool CompareAndCopy(ByteArrayParser src1, ByteArrayParser src2, ByteArrayParser dst, int numOfBytes)
        {
            // The range is checked against src1 and src2 before the compare and against dst before the
            // copy. No position moves.
            if ((src2.pos + numOfBytes) > src2.size) throw new Exception("範囲外の参照");
            // CompareBytes checks src1's range and CopyBytesFrom checks dst's, so an out-of-range
            // dst throws only after a successful compare.
            if (!src1.CompareBytes(src2.CurrentPtr, numOfBytes)) return false;
            dst.CopyBytesFrom(src1.CurrentPtr, numOfBytes);
            return true;
        }

        /// <summary>
        /// 残りのサイズ
        /// </summary>
        public int RemainigSize
        {
            get
            {
                return (size - pos);
            }
        }

        /// <summary>
        /// buffer内の今の位置へのポインタ
        /// </summary>
        public byte* CurrentPtr
        {
            get
            {
                return (pBuffer + pos);
            }
        }

        /// <summary>
        /// ポインタと配列のサイズ
        /// </summary>
        public void Init(byte* pBuffer, int size)
        {
            this.pBuffer = pBuffer;
            this.size = size;
            this.pos = 0;
        }


        /// <summary>
        /// 現在位置を指定サイズだけ移動する。
        /// </summary>
        public void Move(int sizeToMove)
        {
            // There is no bounds check here. Moving past size makes RemainigSize negative and
            // makes later copies and compares throw.
            pos += sizeToMove;
        }

        /// <summary>
        /// 指定バイト数[numOfBytes]だけ指定ポインタからコピーする。
        /// </summary>
        public void CopyBytesFrom(byte* pFrom, int numOfBytes)
        {
            // Only the destination range is checked. Example: size 10 and pos 6 allow 4 bytes,
            // while 5 throws. The source must hold numOfBytes readable bytes.
            if ((pos + numOfBytes) > size) throw new Exception("範囲外参照");
            memcpy(CurrentPtr, pFrom, numOfBytes);
        }


        /// <summary>
        /// 指定バイト数だけ比較する。
        /// </summary>
        public bool CompareBytes(byte* pFrom, int numOfBytes)
        {
            if ((pos + numOfBytes) > size) throw new Exception("範囲外の参照");
            return memcmp(pFrom, CurrentPtr, numOfBytes) == 0;
        }
    }


    /// <summary>
    /// ByteArrayParserクラスをまとめたもので、処理を共有化する。
    /// </summary>
    public class MultipleByteArrayParsers
    {
        List<ByteArrayParser> byteArrayParsers = new List<ByteArrayParser>();
        public MultipleByteArrayParsers() { }

        internal List<ByteArrayParser> GetParsers()
        {
            // Returns the live list, so changes made through it affect later Move calls;
            // SetParsers likewise keeps the given list itself.
            return byteArrayParsers;
        }

        internal void SetParsers(List<ByteArrayParser> parsers)
        {
            byteArrayParsers = parsers;
        }

        /// <summary>
        /// すべてのParserの現在位置を移動する。
        /// </summary>
        public void Move(int sizeToMove)
        {
            byteArrayParsers.ForEach(a =>
            {
                a.Move(sizeToMove);
            });
        }

    }
}
