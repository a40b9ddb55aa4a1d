/*
 * Sends rendered device frames to ArtNetOutput objects, one per Reactivo device in the frame.
 * Present first rebuilds the outputs when a Reactivo device appears without one, advances a frame
 * counter and then sends each device frame, in parallel, to the outputs with an equal identifier.
 * ApplyDeviceEntries sets each output's universes from device entries and connects it, with forced
 * addresses taking precedence; this class connects outputs only there. Close disconnects and
 * forgets all outputs.
 */
using ValneVio.SystemUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Reactivo.Data.Devices;
using Reactivo.Data.Frames;
using System.Threading.Tasks;

internal sealed class FrameDispatcher : OutputDevice
{
    private byte frameCounter;

    private List<ArtNetOutput> outputs = new List<ArtNetOutput>();

    private List<ForcedIP> forcedIps = new List<ForcedIP>();

    /// <summary>
    /// Serials sent to a fixed address, found by the poll or not.
    /// </summary>
    public void SetForcedIps(List<ForcedIP> value)
    {
        // A null list is replaced by an empty one, so lookups never see null.
        forcedIps = value ?? new List<ForcedIP>();
    }

    private IPAddress GetForcedAddress(int serial)
    {
        ForcedIP forcedIp = forcedIps.FirstOrDefault(x => x.Serial == serial);
        IPAddress ip;
        // The first entry with the serial wins; no entry, or a string that does not parse as an
        // address, gives null so callers can fall back to another address.
        return forcedIp != null && IPAddress.TryParse(forcedIp.IPAddress, out ip) ? ip : null;
    }

    public void Present(RenderFrame frame)
    {
        RebuildOutputsIfNeeded(frame);
        // As a byte the counter wraps from 255 to 0, and 0 is skipped, so sent values run from 1
        // to 255.
        frameCounter++;
        if (frameCounter == 0)
        {
            frameCounter = 1;
        }
        // Every device frame runs on its own worker; all of them read the same outputs list and
        // counter value, which Present changes only before this loop.
        Parallel.ForEach(frame.Frames, delegate(DeviceFrame deviceFrame)
        {
            outputs.ForEach(delegate(ArtNetOutput output)
            {
                if (output.GetDeviceIdentifier() == deviceFrame.ID)
                {
                    output.SendFrame(deviceFrame, frameCounter);
                }
            });
        });
    }

    private void RebuildOutputsIfNeeded(RenderFrame frame)
    {
        if (!HasNewDevices(frame))
        {
            // Rebuilding disconnects every existing output and creates fresh ones, which stay
            // unconnected until the next ApplyDeviceEntries. A device that only drops out of the
            // frame does not start a rebuild.
            return;
        }
        outputs.ForEach(CloseCallbacks.closeAction ?? (CloseCallbacks.closeAction = CloseCallbacks.Instance.CloseBinding));
        outputs.Clear();
        DeviceFrame[] frames = frame.Frames;
        for (int i = 0; i < frames.Length; i++)
        {
            DeviceFrame deviceFrame = frames[i];
            if (deviceFrame.ID.Type == DeviceIdentifier.DevType.Reactivo)
            {
                ArtNetOutput output = new ArtNetOutput();
                output.SetDeviceIdentifier(deviceFrame.ID.Clone());
                outputs.Add(output);
            }
        }
    }

    /// <summary>
    /// True as soon as one Reactivo frame has no output whose identifier equals its ID under ==;
    /// frames of other device types are ignored.
    /// </summary>
    private bool HasNewDevices(RenderFrame frame)
    {
        DeviceFrame[] frames = frame.Frames;
        for (int i = 0; i < frames.Length; i++)
        {
            FrameMatcher frameMatcher = new FrameMatcher();
            frameMatcher.frame = frames[i];
            if (frameMatcher.frame.ID.Type == DeviceIdentifier.DevType.Reactivo && outputs.FirstOrDefault(frameMatcher.MatchesFrame) == null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// For each entry, the output with the same serial and output number gets its universes
    /// replaced by the entry's channels and is connected to the forced address for that serial, or
    /// else to the entry's own address.
    /// </summary>
    public void ApplyDeviceEntries(List<DeviceEntry> entries)
    {
        foreach (DeviceEntry item in entries)
        {
            EntryMatcher entryMatcher = new EntryMatcher();
            entryMatcher.entry = item;
            BindingUpdater updater = new BindingUpdater();
            updater.binding = outputs.FirstOrDefault(entryMatcher.MatchesEntry);
            if (updater.binding != null)
            {
                updater.binding.GetUniverses().Clear();
                if (entryMatcher.entry.HasChannels())
                {
                    entryMatcher.entry.GetChannels().ForEach(updater.AddChannel);
                }
                updater.binding.Connect(GetForcedAddress(entryMatcher.entry.Serial) ?? entryMatcher.entry.GetAddress());
            }
        }
        // This pass also connects outputs with a forced address that no entry matched.
        foreach (ArtNetOutput output in outputs)
        {
            IPAddress forced = GetForcedAddress(output.GetDeviceIdentifier().Serial);
            if (forced != null)
                output.Connect(forced);
        }
    }

    public void Close()
    {
        outputs.ForEach(delegate(ArtNetOutput output)
        {
            output.Disconnect();
        });
        // With the list empty, the next Present treats every Reactivo device as new and rebuilds.
        outputs.Clear();
    }
    #region Nested Types

    private sealed class EntryMatcher
    {
        public DeviceEntry entry;

        internal bool MatchesEntry(ArtNetOutput output)
        {
            if (output.GetDeviceIdentifier().Serial == entry.Serial)
            {
                return output.GetDeviceIdentifier().Output == entry.Output;
            }
            return false;
        }
    }

    [Serializable]
    private sealed class CloseCallbacks
    {
        public static readonly CloseCallbacks Instance = new CloseCallbacks();

        public static Action<ArtNetOutput> closeAction;

        public static Action<ArtNetOutput> cachedAction;

        internal void CloseBinding(ArtNetOutput output)
        {
            output.Disconnect();
        }
    }

    private sealed class FrameMatcher
    {
        public DeviceFrame frame;

        internal bool MatchesFrame(ArtNetOutput output)
        {
            return output.GetDeviceIdentifier() == frame.ID;
        }
    }

    private sealed class BindingUpdater
    {
        public ArtNetOutput binding;

        internal void AddChannel(int channel)
        {
            binding.GetUniverses().Add(channel);
        }
    }
    #endregion
}
