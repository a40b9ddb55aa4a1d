/*
 * Turns one device frame into a list of Art-Net output packets. BuildPackets first flattens every
 * point's colour into the reused byte buffer m_data in point order, four bytes per point (R, G, B,
 * W), with zero padding after. FillSplitPackets then cuts that buffer into consecutive universes
 * starting at 0, with one packet per universe. Packet objects come from m_artNetPacketsCache and
 * are reinitialised on every call, so the packets returned by one call are the same objects that
 * the next call overwrites.
 */
using System.Collections.Generic;
using System.Linq;
using ValneVio.Performance;
using ValneVio.ArtNet;


sealed class ArtNetFrameBuilder
{
    /// <summary>
    /// Grows to the largest packet count any frame has needed. Entry n is handed out for the n-th
    /// universe of every frame.
    /// </summary>
    private List<ArtNetOutPacket> m_artNetPacketsCache = new List<ArtNetOutPacket>();
    private ByteArray m_data = new ByteArray();

    public ArtNetFrameBuilder()
    {
    }

    public List<ArtNetOutPacket> BuildPackets(Reactivo.Data.Frames.DeviceFrame device, byte sequenceNumber)
    {
        Dictionary<uint, ArtNetOutPacket> packetsToReturn = new Dictionary<uint, ArtNetOutPacket>();

        // m_data is the state shared by the serialisation and split steps, so it must be filled
        // before FillSplitPackets reads it.
        m_data.Clear();
        SerializeDataPerDevice(device, m_data);
        this.FillSplitPackets(device, sequenceNumber, packetsToReturn);

        //Send the packets in order from 0 and up
        packetsToReturn = packetsToReturn
            .OrderBy(keySelector: (x => x.Key))
            .ToDictionary(keySelector: (x => x.Key), elementSelector: (x => x.Value));

        return packetsToReturn.Values.ToList();
    }

    /// <summary>
    /// Writes each point through a reused 4-byte scratch array passed to Append, giving an RGBW
    /// layout in point order. The trailing loop adds up to four zero blocks while UsedLength is
    /// below 1024.
    /// </summary>
    private static void SerializeDataPerDevice(Reactivo.Data.Frames.DeviceFrame device, ByteArray dataToReturn)
    {
        byte[] update;

        dataToReturn.Clear();
        update = new byte[4];

        device.Points.ForEach(x =>
        {
            update[0] = x.Color.R;
            update[1] = x.Color.G;
            update[2] = x.Color.B;
            update[3] = x.Color.W;

            dataToReturn.Append(appArr: update, appendFrom: 0, numOfBytesToAppend: 0);
        });
        
        update[0] = 0;
        update[1] = 0;
        update[2] = 0;
        update[3] = 0;
        for (int i = 0; dataToReturn.UsedLength < 1024 && i < 4; i++)
        {
            dataToReturn.Append(appArr: update, appendFrom: 0, numOfBytesToAppend: 0);
        }
    }

    private void FillSplitPackets(Reactivo.Data.Frames.DeviceFrame device, byte sequenceNumber, Dictionary<uint, ArtNetOutPacket> packetsToReturn)
    {
        uint artnetUniendx = 0;
        ushort UIDOffset = 0;
        
        //Send color packets
        for (int totalNumOfBytesSent = 0; totalNumOfBytesSent < m_data.UsedLength;)
        {
            // Universe numbers are 16-bit, so frames that need more than 65536 universes are cut
            // off here.
            if (artnetUniendx > 65535)
            {
                return;
            }

            ArtNetOutPacket artnetPacket;
            if (packetsToReturn.ContainsKey(artnetUniendx))
            {
                artnetPacket = packetsToReturn[artnetUniendx];
            }
            else
            {
                //New artnet packet with new UID
                artnetPacket = GetNewPacket(packetsToReturn.Count);
                if (artnetPacket == null)
                {
                    continue;
                }

                packetsToReturn.Add(artnetUniendx, artnetPacket);
            }

            //Calc how manmy color data to copy to array
            int numOfColorBytesToCopy = 0;
            // UIDOffset is always 0 at this point. A universe therefore takes 510 source bytes in
            // this case (170 RGB pixels) and 512 otherwise (128 RGBW pixels).
            if (device.NumOfColorChannels == 3 && device.SkipLast2Channels)
            {
                numOfColorBytesToCopy = 512-2- UIDOffset;
            }
            else
            {
                numOfColorBytesToCopy = 512 - UIDOffset;
            }
            //Add color data
            byte[] bytesToSendArray;
            int startByteToWrite;
            artnetPacket.InitAndGetArray(outputSequence: sequenceNumber, physical: 1, universe: (ushort) artnetUniendx, dmxSize: 512, buffer: out bytesToSendArray, bufferStart: out startByteToWrite);
            startByteToWrite += UIDOffset;
            int nextArrayIndex = startByteToWrite;
            for (int i = 0; i < numOfColorBytesToCopy; ++i)
            {
                bytesToSendArray[nextArrayIndex++] = m_data.Array[totalNumOfBytesSent++];
                // For 3-channel devices the W byte of each 4-byte group is dropped. After source
                // bytes 0, 1 and 2 are copied the counter is 3, so it jumps to 4 and the next copy
                // starts at the following point's R.
                if (device.NumOfColorChannels == 3 && (totalNumOfBytesSent % 4) == 3)
                {
                    //Copy 3 bytes and skip 1 more
                    totalNumOfBytesSent++;
                }
                // Stops partway through a universe when the source runs out; the rest of that
                // packet's DMX area is not written here.
                if (totalNumOfBytesSent >= m_data.UsedLength)
                {
                    break;
                }
            }

            //Init for next UID
            UIDOffset = 0;
            artnetUniendx++;
        }
    }

    /// <summary>
    /// Hands out cached packets by position, and appends a new one when the frame needs more
    /// universes than any earlier frame.
    /// </summary>
    private ArtNetOutPacket GetNewPacket(int nextPacketID)
    {
        if (nextPacketID < m_artNetPacketsCache.Count)
        {
            return m_artNetPacketsCache[nextPacketID];
        }

        m_artNetPacketsCache.Add(new ArtNetOutPacket());
        return m_artNetPacketsCache.Last();
    }
}
