using static ValneVio.LEDNET3.LEC3Structs;
using ValneVio.SystemUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace ValneVio.LEDNET3
{
    /// <summary>
    /// file upload protocol to LEC3 devices
    /// </summary>
    public class LEC3FileUploader
    {
        private string _statusText;
        private bool _isEnd;
        private LEC3Structs.UploadError _endResult;
        private long _uploadDurationMs;
        private float _percFinish;
        private bool _stopUploading;

        private IPAddress _deviceIP;
        /// <summary>
        /// Defaults to 9764; the constructor overwrites it with its own port argument.
        /// </summary>
        private int _devicePort = 9764;
        int _recvLen;
        /// <summary>
        /// A single reusable receive buffer, so one instance must not run two uploads at once.
        /// </summary>
        byte[] _recvData = new byte[4096];

        long _sendTimeout = 2000;
        long _confirmationWaitTimeout = 2000;

        public LEC3FileUploader(IPAddress ip, int port=9764)
        {
            _deviceIP = ip;
            _devicePort = port;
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

      

        public string StatusText
        {
            get
            {
                return _statusText;
            }
            set
            {
                _statusText = value;

            }
        }

        public bool EndStatus
        {
            get
            {
                return _isEnd;
            }
            set
            {
                _isEnd = value;
            }
        }

        public IPAddress IP
        {
            get
            {
                return _deviceIP;
            }
        }

        public int Port
        {
            get
            {
                return _devicePort;
            }
        }
        public LEC3Structs.UploadError EndUploadStatus
        {
            get
            {
                return _endResult;
            }
            set
            {
                _endResult = value;
            }
        }

        public long UploadDurationMs
        {
            get
            {
                return _uploadDurationMs;
            }
            set
            {
                _uploadDurationMs = value;
            }
        }

        public long SendTimeout
        {
            get { return _sendTimeout; }
            set { _sendTimeout = value; }
        }
        public float PercFinish
        {
            get
            {
                return _percFinish;
            }
            set
            {
                _percFinish = value;
            }
        }

        /// <summary>
        /// Only sets a flag. The transfer loop checks it before each chunk and ends by throwing, so
        /// the socket is still closed in the normal way.
        /// </summary>
        public void Stop()
        {
            _stopUploading = true;
        }

        /// <summary>
        /// Uploads every item in order over one connection. Any failure aborts the remaining items.
        /// EndStatus becomes true only if every file is confirmed Ok; an empty list returns without
        /// changing any status.
        /// </summary>
        public void UploadMultipleFiles(List<(string filename, Stream s)> items)
        {
            if (items.Count == 0)
            {
                return;
            }
            _stopUploading = false;

            StatusText = string.Empty;
            EndUploadStatus = UploadError.Err;
            EndStatus = false;
            PercFinish = 0;
            ConfigParser tcpSocket = new ConfigParser
            {
                DataSendWaitTimeout = 5000,
            };
            tcpSocket.IP = _deviceIP;
            tcpSocket.Port = _devicePort;
            tcpSocket.DataSendWaitTimeout=5000;

            MeasureDuration uploadTimer = new MeasureDuration() { IsEnabled = true };

            try
            {
                if (tcpSocket.Initialize() == false)
                {
                    throw new Exception("fail to initialize");                    
                }
                // Each file gets an equal share of the progress, whatever its size.
                float percPerFile = 1 / (float)items.Count;

                for(int i=0;i< items.Count; i++)
                {
                    var item = items[i];
                    float basePercentage = (float)i / (float)items.Count;

                    UploadAnyFile com = new UploadAnyFile();
                    com.filename = CharBufferHelper.ToFixedCharArray(item.filename);
                    // Announces the stream's full Length, so the stream should be positioned at
                    // its start.
                    com.fileSize = (uint)item.s.Length;

                    LEC3Command lec3cmd = new LEC3Command
                    {
                        CmdType = LEC3Command.Commands.UploadFile,
                        CmdData = MarshalUtils.ConvertStructureToByte(com)
                    };

                    tcpSocket.GetSocket().DisconnectTimeout = 0;
                    if (tcpSocket.GetSocket().Send(lec3cmd.ConvertToRaw(), 0) == false)
                    {
                        throw new Exception("fail to Send UploadFile command");
                    }

                    byte[] uploadData = new byte[1400];

                    uint bytesSent = 0;
                    MeasureDuration checkFileResTimer = new MeasureDuration() { IsEnabled = true };
                    while (bytesSent < com.fileSize)
                    {
                        if (_stopUploading == true)
                        {
                            throw new Exception("Transmission is stopped by user request");
                        }
                        // About once a second, polls without waiting for an early reply. An
                        // UploadFile reply during sending means the device rejected the request.
                        if (checkFileResTimer.MeasuredTime > 1000)
                        {
                            if(tcpSocket.GetSocket().IsConnected == false)
                            {
                                throw new Exception("socket disconnected");

                            }

                            checkFileResTimer.ResetAndStart();
                            bool isReceived;
                            // A timeout of 0 makes this a poll, so sending carries on when nothing
                            // has arrived.
                            isReceived = tcpSocket.Recv(_recvData, out _recvLen, 0);
                            if (isReceived == false)
                            {
                                continue;
                            }

                            LEC3Command recvLEc3cmd = new LEC3Command();
                            if (recvLEc3cmd.TryConvertFromRaw(_recvData, _recvLen) == false)
                            {
                                continue;
                            }

                            if (recvLEc3cmd.CmdType == LEC3Command.Commands.UploadFile)
                            {
                                string errorMsg = string.Empty;
                                // The error code is read only when the payload has at least two
                                // bytes; otherwise the message has no description.
                                if (recvLEc3cmd.CmdData.Length >= 2)
                                {
                                    errorMsg = ((LEC3Structs.UploadError)recvLEc3cmd.CmdData[0]).GetEnumDescription();

                                }

                                throw new Exception("Fail to accept request, error : " + errorMsg + "(Check file redundance?)");
                            }

                        }

                        int sentLen = item.s.Read(uploadData, 0, uploadData.Length);
                        // In multi-file mode, a stream that ends before its announced size is an
                        // error.
                        if (sentLen == 0)
                        {
                            throw new Exception("reached file end");
                        }

                        byte[] sendBuf = uploadData;
                        // The last partial chunk is copied into an exact-size array, because Send
                        // transmits the whole array it is given.
                        if (sentLen < uploadData.Length)
                        {
                            sendBuf = new byte[sentLen];

                            for (int i2 = 0; i2 < sentLen; i2++)
                            {
                                sendBuf[i2] = uploadData[i2];
                            }
                        }
                        MeasureDuration sendTimer = new MeasureDuration() { IsEnabled = true };
                        // Retries while the socket refuses data. It yields with Sleep(0) and gives
                        // up after SendTimeout ms measured from the chunk's first attempt.
                        while (tcpSocket.GetSocket().Send(sendBuf, 0) == false)
                        {
                            System.Threading.Thread.Sleep(0);
                            if (sendTimer.MeasuredTime > _sendTimeout)
                            {
                                throw new Exception("fail to Send : sendTimeout");
                            }
                        }

                        bytesSent += (uint)sendBuf.Length;
                        StatusText = item.filename + " Sent : " + bytesSent.ToString() + " / " + com.fileSize.ToString();

                        // Overall progress. For example, with 4 files, at file index 1 with half
                        // sent: 100 × (0.25 + 0.5 × 0.25) = 37.5.
                        PercFinish = 100 * (basePercentage + bytesSent / (float) com.fileSize * percPerFile);
                    }

                    LEC3Command confirmation = new LEC3Command();
                    StatusText ="waiting for confirmation";
                   
                    if (tcpSocket.Recv(_recvData, out _recvLen, (int)_confirmationWaitTimeout) == false)
                    {
                        throw new Exception("fail to Recv UploadFile response");
                    }

                    LEC3Command recvConfirmationCmd = new LEC3Command();
                    // A valid confirmation is an UploadFile reply with exactly 2 payload bytes,
                    // the first being the UploadError code.
                    if (recvConfirmationCmd.TryConvertFromRaw(_recvData, _recvLen) == false ||
                        recvConfirmationCmd.CmdType != LEC3Command.Commands.UploadFile
                        || recvConfirmationCmd.CmdData.Length != 2)
                    {
                        throw new Exception("fail to get confirmation structure");
                    }

                    EndUploadStatus = (LEC3Structs.UploadError)recvConfirmationCmd.CmdData[0];
                    if (EndUploadStatus != UploadError.Ok)
                    {
                        throw new Exception("UploadStatus of " + item.filename + " is not ok : " + EndUploadStatus.ToString());


                    }
                }
                // Duration and completion are set only after all files are confirmed.
                UploadDurationMs = uploadTimer.MeasuredTime;
                EndStatus = true;
                PercFinish = 100;
                return;
            }

            catch (Exception e)
            {
                EZLogger.Error(e.ToString());
                StatusText = "IP : " + _deviceIP.ToString() + " Error : " + e.Message;
                return;
            }
            finally{
                tcpSocket.Terminate();
            }
        }

        /// <summary>
        /// Uploads a single file. Failures are logged only: EndStatus stays false and
        /// EndUploadStatus stays Err.
        /// </summary>
        public void Upload(string filename, Stream s)
        {
            // Clears any earlier Stop so this upload can run.
            _stopUploading = false;
           

            ConfigParser tcpSocket;
            byte[] uploadData;            
           
            
            
            uint bytesSent;
            MeasureDuration uploadTimer = new MeasureDuration() { IsEnabled = true };

            EndUploadStatus = LEC3Structs.UploadError.Err;
            EndStatus = false;
            PercFinish = 0;

            UploadAnyFile com = new UploadAnyFile();
            com.filename = CharBufferHelper.ToFixedCharArray(filename);
            com.fileSize = (uint)s.Length;



            tcpSocket =new ConfigParser
            {
                IP = _deviceIP,
                Port = _devicePort,
                DataSendWaitTimeout = 5000
            };
            try
            {

                if (tcpSocket.Initialize() == false)
                {
                    throw new Exception("fail to initialize");
                    
                }
                LEC3Command lec3cmd = new LEC3Command
                {
                    CmdType = LEC3Command.Commands.UploadFile,
                    CmdData = MarshalUtils.ConvertStructureToByte(com)
                };

                tcpSocket.GetSocket().DisconnectTimeout = 0;
                if (tcpSocket.GetSocket().Send(lec3cmd.ConvertToRaw(), 0) == false)
                {
                    throw new Exception("fail to Send UploadFile command");
                }

                 uploadData = new byte[1400];

                bytesSent = 0;
                MeasureDuration checkFileResTimer = new MeasureDuration() { IsEnabled = true };
                while (bytesSent < com.fileSize)
                {
                    if (_stopUploading == true)
                    {
                        throw new Exception("Transmission is stopped by user request");
                    }
                    // The same once-a-second rejection poll as in the multi-file path.
                    if (checkFileResTimer.MeasuredTime > 1000)
                    {
                        if (tcpSocket.GetSocket().IsConnected == false)
                        {
                            throw new Exception("socket disconnected");

                        }

                        checkFileResTimer.ResetAndStart();
                        bool isReceived;
                        isReceived = tcpSocket.Recv(_recvData, out _recvLen, 0);
                        if (isReceived == false)
                        {
                            continue;
                        }

                        LEC3Command recvLEc3cmd = new LEC3Command();
                        if (recvLEc3cmd.TryConvertFromRaw(_recvData, _recvLen) == false)
                        {
                            continue;
                        }

                        if (recvLEc3cmd.CmdType == LEC3Command.Commands.UploadFile)
                        {
                            string errorMsg = string.Empty;
                            if (recvLEc3cmd.CmdData.Length >= 2)
                            {
                                errorMsg = ((LEC3Structs.UploadError)recvLEc3cmd.CmdData[0]).GetEnumDescription();

                            }

                            throw new Exception("Fail to accept request, error : " + errorMsg + "(Check file redundance?)");
                        }

                    }
                    int sentLen = s.Read(uploadData, 0, uploadData.Length);
                    // Unlike the multi-file path, an early end of stream stops sending and goes on
                    // to wait for confirmation.
                    if (sentLen == 0)
                    {
                        StatusText = "reached file end";
                        break;
                        
                    }

                    byte[] sendBuf = uploadData;
                    if (sentLen < uploadData.Length)
                    {
                        sendBuf = new byte[sentLen];

                        for (int i = 0; i < sentLen; i++)
                        {
                            sendBuf[i] = uploadData[i];
                        }
                    }
                    MeasureDuration sendTimer = new MeasureDuration() { IsEnabled = true };
                    while (tcpSocket.GetSocket().Send(sendBuf, 0) == false)
                    {
                        System.Threading.Thread.Sleep(0);
                        if (sendTimer.MeasuredTime > _sendTimeout)
                        {
                            throw new Exception("fail to Send : sendTimeout");
                        }
                    }

                    bytesSent += (uint)sendBuf.Length;
                    StatusText = "bytes sent : " + bytesSent.ToString() + " / " + com.fileSize.ToString();

                    // For example, 700 of 1400 bytes gives 50.
                    PercFinish = 100f * bytesSent / (float)com.fileSize;
                }

                LEC3Command confirmation = new LEC3Command();
                StatusText = "waiting for confirmation";

                if (tcpSocket.Recv(_recvData, out _recvLen, (int)_confirmationWaitTimeout) == false)
                {
                    throw new Exception("fail to Recv UploadFile response");
                }

                LEC3Command recvConfirmationCmd = new LEC3Command();
                if (recvConfirmationCmd.TryConvertFromRaw(_recvData, _recvLen) == false ||
                    recvConfirmationCmd.CmdType != LEC3Command.Commands.UploadFile
                    || recvConfirmationCmd.CmdData.Length != 2)
                {
                    throw new Exception("fail to get confirmation structure");
                }

                EndUploadStatus = (LEC3Structs.UploadError)recvConfirmationCmd.CmdData[0];
                StatusText = this.EndUploadStatus.ToString();
                // EndStatus is true only when the device reports Ok.
                EndStatus = (EndUploadStatus == LEC3Structs.UploadError.Ok);

                UploadDurationMs = uploadTimer.MeasuredTime;

            }
             
            catch (Exception e)
            {
                EZLogger.Error("IP : " + _deviceIP.ToString() + " Error : " + e.ToString());
            }
            // Runs after the catch, so the socket is closed on both success and failure.
            tcpSocket.Terminate();

        }
    }
}
