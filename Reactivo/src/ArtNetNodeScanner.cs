using ValneVio.ArtNet.Poll;
using ValneVio.Mathematics;
using ValneVio.SystemUtils;
using ValneVio.Threads;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// Class for ArtNet poll stuff
/// </summary>
sealed class ArtNetNodeScanner
{
    #region Private Fields

    /// <summary>
    /// private filed for PollList property
    /// </summary>
    private List<DeviceEntry> _PollList = new List<DeviceEntry>();

    /// <summary>
    /// previos the time of sending UDP ArtPool request 
    /// </summary>
    private long _PrevioslyPollIP;

    /// <summary>
    /// time of last successfull response
    /// </summary>
    private long _FullListDateUTC;

    /// <summary>
    /// Poluling thread
    /// </summary>
    private EasyThread _PollThread;

    /// <summary>
    /// Poling task 
    /// </summary>
    private ArtNetPeriodicPoll _ArtNetPeriodicPoll = new ArtNetPeriodicPoll();

    #endregion

    #region Public methods

    /// <summary>
    /// Constructor
    /// </summary>
    public ArtNetNodeScanner()
    {

    }

    /// <summary>
    /// list of ArtNet nodes replyed on last polling
    /// </summary>
    /// <returns> list of ArtNet nodes </returns>
    public List<DeviceEntry> GetNodes()
    {
        // The list is swapped whole on each poll rather than edited, so a caller holding the
        // returned list keeps a consistent snapshot from one poll.
        return _PollList;
    }

    /// <summary>
    /// get time of last successfull response
    /// </summary>
    /// <returns></returns>
    public long GetLastReplyMs()
    {
        return _FullListDateUTC;
    }

    /// <summary>
    /// Start Puoling  
    /// </summary>
    public void Start()
    {
        // Stopping first means a second Start never leaves two poll threads running.
        Stop();

        EZLogger.Info("cArtNetPoll::Start");
        _PollThread = new EasyThread();

        // Task on sart of thread
        _PollThread.StartFunc = trypStart;

        // Task at thread is running
        _PollThread.TickFunc = trypTickFunc;

        // Task on finishing of thread 
        _PollThread.EndFunc = trypEnd;

        // short sleeps
        _PollThread.SleepTime = 500;

        // Start thread
        _PollThread.Start(null);

    }

    public void Stop()
    {
        if (_PollThread == null)
            return;

        EZLogger.Info("cArtNetPoll::Stop");
        // Blocks until the poll thread has finished, so the poller is set to null only after the
        // last tick.
        _PollThread.WaitForFinish();

    }

    private void trypStart(EasyTaskContext ctx)
    {
        if (_ArtNetPeriodicPoll == null)
            _ArtNetPeriodicPoll = new ArtNetPeriodicPoll();
        _ArtNetPeriodicPoll.Start();
    }

    /// <summary>
    /// Runs every 500 ms but sends a poll at most once per 2000 ms; the reply list is rebuilt only
    /// after a send succeeds.
    /// </summary>
    private void trypTickFunc(EasyTaskContext ctx)
    {
        // Check for not frequent poll
        if (MiscSystemUtils.CurrentTimeMs < _PrevioslyPollIP + 2000)
            return;

        // Send the Art-Net Poll request, if this node has not 
        // been polled in more than 2s
        if (!_ArtNetPeriodicPoll.SendRequest())
            return;

        // Save the time of sending 
        _PrevioslyPollIP = MiscSystemUtils.CurrentTimeMs;

        // Create new tamp list for poll records
        List<DeviceEntry> tempList = new List<DeviceEntry>();

        // Add all items from poll
        foreach (var item in _ArtNetPeriodicPoll.Replies)
        {
            // A reply that matches neither naming scheme is dropped from the new list.
            if (trypAddDeviceWithOneUniverse(item, tempList))
                continue;

            if (trypAddNodeWithUniverses(item, tempList))
                continue;



        }

        // Changh finally the list
        _PollList = tempList;
    }

    #endregion

    /// <summary>
    /// Try to parse the IP
    /// </summary>
    /// <param name="reply"> reply from IP </param>
    /// <param name="tempList"> list where to where to save </param>
    private bool trypAddDeviceWithOneUniverse(ArtNetPoll.ArtNetPollReply reply, List<DeviceEntry> tempList)
    {
        // Get the Art-Net longname
        if (!reply.LongName.StartsWith("Art-Net"))
            return false;

        // Check if the controller is alary in list
        if (tempList.Exists(x => x.GetAddress().Equals(reply.IP)))
            return false;

        // Get the serial number
        int serial = trypGetSerial(reply.LongName);
        // trypGetSerial returns -1 when no serial is found, so any negative value rejects the
        // reply; a serial of 0 is accepted here.
        if (serial < -0)
            return false;

        // Add the device
        var device = new DeviceEntry();
        device.Serial = serial;
        // Only the address and serial are set here, so Output and channels keep their defaults.
        device.SetAddress(reply.IP);
        tempList.Add(device);

        // Update the time of successful polling 
        _FullListDateUTC = MiscSystemUtils.CurrentTimeMs;
        return true;

    }


    /// <summary>
    /// Try to parse the IP
    /// </summary>
    /// <param name="reply"> reply from IP </param>
    /// <param name="tempList"> list where to where to save </param>
    private bool trypAddNodeWithUniverses(ArtNetPoll.ArtNetPollReply reply, List<DeviceEntry> tempList)
    {
        // Get the Art-Net longname
        if (!reply.LongName.StartsWith("E131Box_"))
            return false;

        // A box that reports itself as unconfigured has no usable output number and is skipped.
        if (reply.LongName == "E131Box_Unconfigured")
            return false;

        // Get the number of output
        int nOut = 0;
        // Position 9 is the length of the "E131Box_" prefix plus one, so the digit right after the
        // underscore is skipped. For example "E131Box_12" gives nOut 2.
        if (!trypGetOutput(reply.LongName, 9, out nOut))
            return false;

        // Only outputs 1 to 4 are accepted.
        if (!MathUtils.IsInRange(nOut, 1, 4))
            return false;

        // Get the longname options
        var opt = trypGetLongNames(reply.LongNameArray);

        // Get the serial number
        int serial = -1;

        // In the options find the serial number
        opt.ForEach(x =>
        {
            var res = trypGetSerial(x);
            // Unlike the single-universe path, a serial of 0 is ignored here, and if several
            // options hold a serial the last one found wins.
            if (res > 0)
                serial = res;
        });

        if (serial < 0)
            return false;

        // Find the device in list
        var dev = tempList.FirstOrDefault(x => x.Serial == serial && x.Output == nOut);

        // Create, if the device is not found
        DeviceEntry tmpItem = null;
        // Replies with the same serial and output are merged, and their universes are appended to
        // one entry. Duplicate universe numbers are kept.
        if(dev==null)
        {
            tmpItem = new DeviceEntry();
            tmpItem.Serial = serial;
            tmpItem.Output = nOut;
            tmpItem.SetAddress(reply.IP);
            tmpItem.SetChannels(new List<int>());
            dev = tmpItem;
        }

        foreach (var item in reply.UsedOutUniverses)
        {
            dev.GetChannels().Add((int)item);
        }

        // The entry is added only after its universes are filled, so a new device never shows up
        // in the list with an empty channel list.
        if (tmpItem != null)
            tempList.Add(tmpItem);

        // Update the time of successful polling 
        _FullListDateUTC = MiscSystemUtils.CurrentTimeMs;

        return true;

    }

    /// <summary>
    /// Checks whether the controller has an serial number
    /// </summary>
    /// <param name="longName">Art-Net longname </param>
    /// <returns>Serial number, if -1 this is not found  </returns>
    int trypGetSerial(string longName)
    {
        string key = "Serial #:";
        int idx = longName.IndexOf(key);
        if (idx < 0)
            return -1;

        idx += key.Length;

        // At least 6 characters must follow the key. The digits read can still be fewer, because
        // reading stops at the first non-digit.
        if (longName.Length - idx < 6)
            return -1;

        string serials1 = longName.Substring(idx, longName.Length - idx);
        string serials = string.Empty;
        for (int n = 0; n < serials1.Length; n++)
        {
            char s = serials1[n];
            if (s < '0' || '9' < s)
                break;
            serials += s;
        }

        int serial = 0;
        // This fails when no digit follows the key or when the digits overflow int, and -1 is
        // returned in both cases.
        if (!int.TryParse(serials, out serial))
            return -1;

        return serial;
    }


    /// <summary>
    /// Split the long name array into zero-terminated strings
    /// </summary>
    /// <param name="longNameArray"></param>
    /// <returns></returns>
    private List<string> trypGetLongNames(byte[] longNameArray)
    {
        // Result
        var ret = new List<string>();

        // Index and tmp result
        int n = 0;
        // Each byte becomes one char, so only ASCII text comes through unchanged. Runs of zero
        // bytes produce no empty entries.
        string res = string.Empty;

        // Parse the array
        while (n < longNameArray.Length)
        {
            // convert to char
            char s = (char)longNameArray[n++];

            // If this is end of string = 0x00
            if (s == 0)
            {

                // Save this string
                if (!string.IsNullOrEmpty(res))
                    ret.Add(res);

                // Reset stirng
                res = string.Empty;

                // Continue for next string
                continue;
            }

            // Convert to string
            res += s;

        }

        // Add last string
        if (!string.IsNullOrEmpty(res))
            ret.Add(res);

        return ret;
    }


    /// <summary>
    /// Try to get the start number from the string
    /// </summary>
    /// <param name="longName"></param>
    /// <param name="startPos"></param>
    /// <param name="nOut"></param>
    /// <returns></returns>
    private bool trypGetOutput(string longName, int startPos, out int nOut)
    {
        string outStr = string.Empty;
        nOut = 0;
        for (int n = startPos; n < longName.Length; n++)
        {
            char s = longName[n];
            if (s < '0' || '9' < s)
                break;
            outStr += s;
        }

        // Must be some string
        if (string.IsNullOrEmpty(outStr))
            return false;
                    
        // An overlong run of digits overflows int and makes this return false.
        return int.TryParse(outStr, out nOut);
    }

    /// <summary>
    /// task for finishinh of thread
    /// </summary>
    /// <param name="ctx"></param>
    private void trypEnd(EasyTaskContext ctx)
    {
        // After the thread ends the poller is gone, so the next thread start creates a new one.
        _ArtNetPeriodicPoll = null;
    }
}
