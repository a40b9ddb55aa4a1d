using ValneVio.SystemUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Reactivo.Data.Devices;
using Reactivo.Data.Frames;
using System.Threading.Tasks;

/// <summary>
/// Sends each frame to the Art-Net outputs that match its device identifier.
/// </summary>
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
        forcedIps = value ?? new List<ForcedIP>();
    }

    private IPAddress GetForcedAddress(int serial)
    {
        ForcedIP f = forcedIps.FirstOrDefault(x => x.Serial == serial);
        IPAddress ip;
        return f != null && IPAddress.TryParse(f.IPAddress, out ip) ? ip : null;
    }

    public void Present(RenderFrame b)
    {
        RebuildOutputsIfNeeded(b);
        // The counter wraps from 255 to 1 and never uses 0.
        frameCounter++;
        if (frameCounter == 0)
        {
            frameCounter = 1;
        }
        // Devices are sent in parallel; every send shares the same counter value.
        Parallel.ForEach(b.Frames, delegate(DeviceFrame e)
        {
            DeviceFrame c = e;
            outputs.ForEach(delegate(ArtNetOutput d)
            {
                if (d.GetDeviceIdentifier() == c.ID)
                {
                    d.SendFrame(c, frameCounter);
                }
            });
        });
    }

    /// <summary>
    /// Closes and rebuilds all outputs only when a frame's device has no output yet; devices that
    /// vanish keep their outputs until then.
    /// </summary>
    private void RebuildOutputsIfNeeded(RenderFrame b)
    {
        if (!HasNewDevices(b))
        {
            return;
        }
        outputs.ForEach(CloseCallbacks.closeAction ?? (CloseCallbacks.closeAction = CloseCallbacks.Instance.CloseBinding));
        outputs.Clear();
        DeviceFrame[] frames = b.Frames;
        for (int i = 0; i < frames.Length; i++)
        {
            DeviceFrame e = frames[i];
            // Only Reactivo devices get an Art-Net output; other devices are ignored here.
            if (e.ID.Type == DeviceIdentifier.DevType.Reactivo)
            {
                ArtNetOutput p = new ArtNetOutput();
                p.SetDeviceIdentifier(e.ID.Clone());
                outputs.Add(p);
            }
        }
    }

    private bool HasNewDevices(RenderFrame b)
    {
        DeviceFrame[] frames = b.Frames;
        for (int i = 0; i < frames.Length; i++)
        {
            FrameMatcher @class = new FrameMatcher();
            @class.frame = frames[i];
            if (@class.frame.ID.Type == DeviceIdentifier.DevType.Reactivo && outputs.FirstOrDefault(@class.MatchesFrame) == null)
            {
                return true;
            }
        }
        return false;
    }

    public void ApplyDeviceEntries(List<DeviceEntry> b)
    {
        foreach (DeviceEntry item in b)
        {
            EntryMatcher @class = new EntryMatcher();
            @class.entry = item;
            BindingUpdater class2 = new BindingUpdater();
            class2.binding = outputs.FirstOrDefault(@class.MatchesEntry);
            if (class2.binding != null)
            {
                // The channel list is replaced, not merged, before reconnecting to the entry's
                // address.
                class2.binding.GetUniverses().Clear();
                if (@class.entry.HasChannels())
                {
                    @class.entry.GetChannels().ForEach(class2.AddChannel);
                }
                class2.binding.Connect(GetForcedAddress(@class.entry.Serial) ?? @class.entry.GetAddress());
            }
        }
        foreach (ArtNetOutput o in outputs)
        {
            IPAddress forced = GetForcedAddress(o.GetDeviceIdentifier().Serial);
            if (forced != null)
                o.Connect(forced);
        }
    }

    public void Close()
    {
        outputs.ForEach(delegate(ArtNetOutput b)
        {
            b.Disconnect();
        });
        outputs.Clear();
    }
    #region Nested Types

    private sealed class EntryMatcher
    {
        public DeviceEntry entry;

        internal bool MatchesEntry(ArtNetOutput b)
        {
            if (b.GetDeviceIdentifier().Serial == entry.Serial)
            {
                return b.GetDeviceIdentifier().Output == entry.Output;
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

        internal void CloseBinding(ArtNetOutput b)
        {
            b.Disconnect();
        }
    }

    private sealed class FrameMatcher
    {
        public DeviceFrame frame;

        internal bool MatchesFrame(ArtNetOutput b)
        {
            return b.GetDeviceIdentifier() == frame.ID;
        }
    }

    private sealed class BindingUpdater
    {
        public ArtNetOutput binding;

        internal void AddChannel(int b)
        {
            binding.GetUniverses().Add(b);
        }
    }
    #endregion
}
