/*
 * Holds one command as a numeric type plus a payload, and turns it into wire bytes through
 * LEC3Structs.LEC3Cmd.CreateCommand.
 */
using ValneVio.Cryptography;
using System;

namespace ValneVio.LEDNET3
{
    public class LEC3Command
    {
        #region Enums
        public enum Commands : int
        {
            None = 0,
            Info = 1,
            Frame = 2,
            DMX = 3,
            CryptedAESFrame = 4,
            CryptedDMX = 5,
            AESKey = 6,
            ChaChaKey = 7,
            ChaChaFrame = 8,
            ChaChaDMX = 9,
            FrameRGBW = 10,

            UploadAnyFile = 110,
            GetFileInfo = 111,
            DownloadFile = 112,

            Search = 150,
            UDPConfig = 200,
            Config = 1000,
            Master = 1001,
            SpecialSettings = 1002,
            ResetDevice = 9999
        }
        #endregion

        private byte[] cmdData;
        /// <summary>
        /// UInt32.MaxValue matches no Commands value, so an unset command differs from None, which
        /// is 0.
        /// </summary>
        private UInt32 cmdType = UInt32.MaxValue;
        #region Constructors
        public LEC3Command()
        {

        }
        #endregion

        #region Properties
        public UInt32 CmdType { get { return cmdType; }set { cmdType = value; } }
        public byte[] CmdData { get { return cmdData; } set { cmdData = value; } }
        #endregion

        #region Methods
        /// <summary>
        /// Stores the array reference as given, so later writes to data show through CmdData.
        /// </summary>
        public void Init(uint cmd, byte[] data)
        {
            cmdType = cmd;
            cmdData = data;
        }
        public byte[] ConvertToRaw()
        {
            // A null payload is passed on as it is; LEC3Device.TryConnect builds its Info request
            // this way.
            return LEC3Structs.LEC3Cmd.CreateCommand(cmdType, cmdData);

        }
        #endregion
    }
}
