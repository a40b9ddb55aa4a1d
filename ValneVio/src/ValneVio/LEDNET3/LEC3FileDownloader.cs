using static ValneVio.LEDNET3.LEC3Structs;
using ValneVio.SystemUtils;
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace ValneVio.LEDNET3
{
    /// <summary>
    /// file download protocol from LEC3 devices
    /// </summary>
    public class LEC3FileDownloader
    {
        /// <summary>
        /// Defaults to 9764; the constructor overwrites it with its own port argument.
        /// </summary>
        private IPAddress _ip;
        private int _port = 9764;
        private int _sizeToDownload = 0;
        private int _downloadedSize = 0;      
        /// <summary>
        /// Compared against the time since the last received packet. Because each Recv already
        /// waits up to 1000 ms, the default of 1000 gives up after one silent receive.
        /// </summary>
        private long _packetRecvTimeout = 1000;
        private long _confirmationWaitTimeout = 10000;
        private string _statusText=string.Empty;

        public LEC3FileDownloader(IPAddress ip, int port = 9764)
        {
            _ip = ip;
            _port = port;
        }        

        public long ConfirmationWaitTimeout
        {
            get
            {
                return _confirmationWaitTimeout;
            }
            set
            {
                _confirmationWaitTimeout = value;
            }
        }
        public long PacketRecvTimeout
        {
            get
            {
                return _packetRecvTimeout;
            }
            set
            {
                _packetRecvTimeout = value;
            }
        }

        public string StatusText
        {
            get
            {
                return _statusText;
            }
        }
        public int SizeToDownload
        {
            get
            {
                return _sizeToDownload;
            }
        }

        public int DownloadedSize
        {
            get
            {
                return _downloadedSize;
            }
        }

        /// <summary>
        /// Asks the device for a file's information. Returns null on any failure; the cause is
        /// logged, not thrown.
        /// </summary>
        public GetFileInfo? DownloadInfo(string filename)
        {
            Reset();
            ConfigParser udp = new ConfigParser
            {
                IP = _ip,
                Port = _port,
                DataSendWaitTimeout = 5000
            };

            try
            {

                if (udp.Initialize() == false)
                {
                    throw new Exception("fail to initialize");                    
                }
                // The filename is sent as the ASCII bytes of the fixed-size char array that
                // CharBufferHelper builds.
                if (udp.Send(LEC3Command.Commands.GetFileInfo, StrToCharByte(filename)) == false)
                {
                    throw new Exception("fail to Send GetFileInfo command");                    
                }

                byte[] rawData;
                int rawDataLen;
                if (udp.Recv(out rawData, out rawDataLen, 1000) == false)
                {
                    throw new Exception("fail to Recv GetFileInfo response");
                }
                LEC3Command cmd = new LEC3Command();
                if (cmd.TryConvertFromRaw(rawData, rawDataLen) == false)
                {
                    throw new Exception("fail to convert LEC3 Command");
                }

                // A well-formed reply of any other command type is treated as failure.
                if (cmd.CmdType != LEC3Command.Commands.GetFileInfo_Ack)
                {
                    throw new Exception("fail to get acknowledgement of Get File Info");
                }

                // The ack payload is read as a GetFileInfo struct starting at offset 0.
                GetFileInfo fileinfo = (GetFileInfo)MarshalUtils.ConvertByteToStruct(cmd.CmdData, 0, typeof(GetFileInfo));
                return fileinfo;
            }
            catch (Exception e)
            {                
                EZLogger.Error("Error on DownloadFile " + e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Clears progress so SizeToDownload and DownloadedSize describe only the current transfer.
        /// </summary>
        public void Reset()
        {
            _statusText = string.Empty;
            _sizeToDownload = 0;
            _downloadedSize = 0;
        }

        /// <summary>
        /// Streams the named file into s. Returns false on timeout or error, and StatusText holds
        /// the exception text.
        /// </summary>
        public bool DownloadFile(string filename,System.IO.Stream s)
        {
            Reset();
            ConfigParser udp=new ConfigParser
            {
                IP = _ip,
                Port = _port,
                DataSendWaitTimeout = 5000
            };

            try
            {
               
                if (udp.Initialize() == false)
                {
                    throw new Exception("fail to initialize");
                }

                // This must come first: it sets _sizeToDownload, which the loop below uses as its
                // end condition.
                Send_DownloadFile(udp, filename,s);
                // Measures time since the last packet arrived, not the total duration.
                MeasureDuration timer = new MeasureDuration() { IsEnabled = true };
                timer.ResetAndStart();

                // The first reply may already hold the whole file, or the file may be empty.
                while (_downloadedSize < _sizeToDownload)
                {

                    int rawDataLen = 0;
                    byte[] rawData;

                    if (udp.Recv(out rawData, out rawDataLen, 1000) == false)
                    {
                        if(timer.MeasuredTime > PacketRecvTimeout)
                        {
                            return false;
                        }
                        System.Threading.Thread.Sleep(1);// sleep for a while
                        continue;
                    }
                    // Any packet restarts the inactivity window, so a slow but steady transfer
                    // never times out.
                    timer.ResetAndStart();

                    int writeCount = rawDataLen;

                    // Clamps the last write so bytes past the announced size are never written to
                    // the stream. For example, with size 100, 90 already written and a 20-byte
                    // packet, only 10 bytes are written.
                    if(_downloadedSize+ writeCount > _sizeToDownload)
                    {
                        writeCount = _sizeToDownload - _downloadedSize;
                    }
                    s.Write(rawData, 0, writeCount);
                   
                    _downloadedSize += writeCount;
                }

                // A zero size still counts as success; the status text only marks the file as
                // empty.
                if (_sizeToDownload == 0)
                {
                    _statusText = "Empty file";
                }
            }
            catch(Exception e)
            {
                _statusText = e.ToString();
                return false;
            }
            return true;
        }

        private void Send_DownloadFile(ConfigParser udp, string auxfilename, System.IO.Stream s)
        {
            UploadAnyFile com = new UploadAnyFile();
            com.filename = CharBufferHelper.ToFixedCharArray(auxfilename);
            // The stream's current length goes out as fileSize in the request.
            com.fileSize = (uint)s.Length;

            EZLogger.Info("DownloadFile Command is sent");
            udp.Send(LEC3Command.Commands.DownloadFile, MarshalUtils.ConvertStructureToByte(com));


            int length = 0;
            byte[] b;
            if (udp.Recv(out b, out length, 1000) == false)
            {
                throw new Exception("fail to Recv DownloadFile response");
            }
            // The first reply is both the ack and the first data. Its header gives the total size.
            RecvDownloadFileStarted(b, length, out _sizeToDownload);
            // The first 12 bytes of the first reply are the command header; the rest is file data.
            s.Write(b, 12, length - 12);
            _downloadedSize += length - 12;
        }

        /// <summary>
        /// Checks the start reply and returns the announced file size. Throws on a short, malformed
        /// or wrong-type reply.
        /// </summary>
        unsafe private void RecvDownloadFileStarted(byte[] raw, int rawLen, out int fileSize)
        {
            fileSize = 0;
            // The length check must come before the pointer cast so the header is never read past
            // rawLen.
            if (rawLen < sizeof(LEC3Structs.LEC3Cmd))
            {
                throw new Exception("Recv length is not correct");
            }

            fixed (byte* fixedPtr = raw)
            {
                LEC3Structs.LEC3Cmd* typedPtr = (LEC3Structs.LEC3Cmd*)fixedPtr;
                if (typedPtr->HeaderIsCorrect == false)
                {
                    throw new Exception("fail to recon LEC3Structs.LEC3Cmd");
                }

                if (typedPtr->cmd != (uint)LEC3Command.Commands.DownloadFile_Ack)
                {
                    throw new Exception("Command received is not correct : " + typedPtr->cmd.ToString());
                }

                // The header's dataSize is taken as the size of the whole file, not of this
                // packet.
                fileSize = (int)typedPtr->dataSize;
                EZLogger.Info("FileSize : " + fileSize.ToString());
            }
        }

        private static byte[] StrToCharByte(string s)
        {
            ASCIIEncoding enc = new ASCIIEncoding();
            char[] filename = CharBufferHelper.ToFixedCharArray(s);
            return enc.GetBytes(filename);
        }
    }

}
