/*
 * Writes a device's factory configuration once. It checks the product type, MAC and hardware
 * version set on the properties, then builds the payload from the matching key database entry. The
 * payload goes over a connected LEC3Device, and the code waits for an acknowledgement. A device
 * that already reports a serial above zero is refused with LastErr set. Bad input, a connection
 * timeout or a failed send throw instead.
 */
using ValneVio.LEDNET3.LEC3Keys;
using System;
using System.Threading;

namespace ValneVio.LEDNET3
{
    public class LEC3ConfigBurner
    {
        int daldarelSerial;
        DateTime burnProuductionDate;
        byte[] macAddress;
        byte[] hwVer;
        string lastErr=String.Empty;

        LEC3Structs.BLConfig3.ProductType productType;
        #region Constructors
        public LEC3ConfigBurner()
        {
            
        }
        #endregion
        #region Properties
        public string LastErr { get { return lastErr; } }
        public int DALDARELSerial { get { return daldarelSerial;  }set { daldarelSerial = value; } }
        public DateTime BurnProductionDate { get { return burnProuductionDate; } set { burnProuductionDate = value; } }
        public byte[] MacAddress { get { return macAddress; } set { macAddress = value; } }
        public byte[] HwVer { get { return hwVer; }set { hwVer = value; } }

        public LEC3Structs.BLConfig3.ProductType ProductType { get { return productType; }set { productType = value; } }
        #endregion

        #region Methods
        /// <summary>
        /// The serial must be below the database length, and entry DALDARELSerial - 1 is used. With
        /// 10 entries, serial 10 throws and serial 9 reads entry 8.
        /// </summary>
        public bool TryToBurnConfig(LEC3Device ld,LEC3KeyDatabase keyDatabase)
        {
            if(keyDatabase.KeyDatabase.Length<=DALDARELSerial)
            {
                throw new Exception("invalid laser show serial: " + DALDARELSerial);
            }
            CheckValidity();

            if(!ld.WaitForConnection(10000))
            {
                throw new Exception("error, ld wait for connection timeout!");
            }

            LEC3Structs.LEC3Config? cfg = ld.Config;
            // A nonzero serial in the device's current config means a burn already happened.
            // Returning false here leaves the device untouched.
            if(cfg.Value.blConfig.SerialNumber>0)
            {
                lastErr = "config already burnt on "+ld.TcpSocket.ConnectedIPAddress.ToString()+" serial: "+cfg.Value.blConfig.SerialNumber.ToString()+"  ";
                return false;
            }
            byte[] burnCommandData = keyDatabase.KeyDatabase[DALDARELSerial-1].GetBlConfigCommandData(ProductType, MacAddress, HwVer, ConvertDateToByteArray(BurnProductionDate));

            // The command is queued without waiting for the send; the polling loop below decides
            // success from the reply.
            if(!ld.SendCommand(LEC3Command.Commands.Config,burnCommandData,false))
            {
                throw new Exception("unable to send config burning command, call support!");
            }
            // Gives the device 10000 ms to answer, checked about every 10 ms.
            long timeout = SystemUtils.MiscSystemUtils.CurrentTimeMs + 10000;
            bool ok = false;

            while((!ok)&&timeout>SystemUtils.MiscSystemUtils.CurrentTimeMs)
            {
                // Locking the device object serialises this check with LEC3Device's own lock(this)
                // sections.
                lock(ld)
                {
                    if(!ld.IsConnected())
                    {
                        break;
                    }
                    // GetReceivedCommand removes the reply it returns. A Config reply whose first
                    // byte is not 0 is therefore discarded, and polling goes on until the
                    // deadline.
                    LEC3Command receivedAck = ld.GetReceivedCommand(LEC3Command.Commands.Config);
                    if(receivedAck!=null && receivedAck.CmdData.Length!=0 && receivedAck.CmdData[0]==0)
                    {
                        ok = true;
                        break;
                    }

                }
                Thread.Sleep(10);
            }
            return ok;
        }
        void CheckValidity()
        {
            if (productType == LEC3Structs.BLConfig3.ProductType.None)
            {
                throw new Exception("invalid product type!");
            }
            if(MacAddress.Length!=6)
            {
                throw new Exception("invalid mac address: "+BitConverter.ToString(MacAddress));
            }
            if(HwVer.Length!=2)
            {
                throw new Exception("invalid hardware version: "+BitConverter.ToString(HwVer));
            }
        }
        /// <summary>
        /// Packs the production date into four bytes: the two-digit year, a second year byte, then
        /// month and day. The second byte is always 0, because the year here is below 100. A year
        /// ending in 31 gives 31 then 0.
        /// </summary>
        static byte[] ConvertDateToByteArray(DateTime burnProductionDate)
        {
            int year = burnProductionDate.Year % 100;
            return new byte[]
            {
                (byte)year, (byte)(year >> 8), (byte)burnProductionDate.Month, (byte)burnProductionDate.Day
            };
        }
        #endregion
    }
}
