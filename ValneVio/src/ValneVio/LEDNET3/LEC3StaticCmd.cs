/*
 * Holds one device command as a reusable byte buffer: a 12-byte LEC3Structs.LEC3Cmd header
 * followed by the payload. InitAndCopyDataFrom rebuilds the buffer in place for each new command,
 * and CmdType reads the command code back out of that header.
 */
using System;
using ValneVio.Performance;
using System.Runtime.InteropServices;
namespace ValneVio.LEDNET3
{
    public class LEC3StaticCmd
    {
       

        ByteArray com = new ByteArray(); 

        public LEC3StaticCmd()
        {
        }
        public unsafe uint CmdType
        {
            get
            {
                int lec3CmdStructureLen = sizeof(LEC3Structs.LEC3Cmd);
                if (com.UsedLength < lec3CmdStructureLen)
                    return 0;
                // The cmd field starts at offset 4, right after the 4-byte header identifier; a
                // buffer shorter than the 12-byte header reports 0 instead.
                return BitConverter.ToUInt32(com.Array, 4);
            }
        }
       
      

        public ByteArray Data
        {
            get
            {
                return com;
            }
            set
            {
                // Replaces the whole buffer, so CmdType and later InitAndCopyDataFrom calls work
                // on the assigned array.
                com = value;
            }
        }

        public unsafe void InitAndCopyDataFrom(uint cmd, ByteArray newData)
        {
            int lec3CmdStructureLen = sizeof(LEC3Structs.LEC3Cmd);
            int newLength = lec3CmdStructureLen+newData.UsedLength;
           
            // A capacity of 110% of the need is requested, e.g. 100 bytes becomes 110, and only
            // when the current buffer is too small.
            if (com.MaxLength < newLength)
                com.IncreaseMaxSize((newLength*11)/10);

            fixed (byte* comPtrLocal = com.Array)
            {
                LEC3Structs.LEC3Cmd* comLocal = (LEC3Structs.LEC3Cmd*)comPtrLocal;
                comLocal->Init(cmd, (uint)newData.UsedLength);
                Marshal.Copy(newData.Array, 0, (IntPtr)(comPtrLocal + lec3CmdStructureLen), newData.UsedLength);
            }

            // Set last, after header and payload are both written, so UsedLength covers 12 header
            // bytes plus the payload.
            com.UsedLength = newLength;
        }

    }
}
