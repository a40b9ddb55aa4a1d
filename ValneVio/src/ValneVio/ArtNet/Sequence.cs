using System;
using System.Collections.Generic;

namespace ValneVio.ArtNet
{
    /// <summary>
    /// Takes the frames the Art-Net receiver collects.
    /// </summary>
    public interface IArtNetReceiver
    {
        void Receive(Sequence sequence);
    }

    /// <summary>
    /// The DMX data of one universe as last received.
    /// </summary>
    public class SequenceUniverse
    {
        public ushort Index;
        public byte[] Data = new byte[0];
        public long RecvTime;
        /// <summary>
        /// Received since the frame was last handed on.
        /// </summary>
        public bool IsNew;
    }

    /// <summary>
    /// One frame: the universes received since the last one was handed on.
    /// </summary>
    public class Sequence
    {
        /// <summary>
        /// A universe not received for this long (ms) is dropped once a frame is handed on.
        /// </summary>
        public long UnusedTimeout = 3000;

        public List<SequenceUniverse> Universes { get; } = new List<SequenceUniverse>();

        public void AddUniverse(long recvTime, ushort universe, byte[] buffer, int offset, int length)
        {
            var u = Universes.Find(x => x.Index == universe);
            if (u == null)
                Universes.Add(u = new SequenceUniverse { Index = universe });
            if (u.Data.Length != length)
                u.Data = new byte[length];
            Array.Copy(buffer, offset, u.Data, 0, length);
            u.RecvTime = recvTime;
            u.IsNew = true;
        }

        /// <summary>
        /// Setting it marks every universe as handed on.
        /// </summary>
        public bool IsSent
        {
            get => Universes.TrueForAll(x => !x.IsNew);
            set { foreach (var u in Universes) u.IsNew = !value; }
        }

        public void RemoveUnusedUniverses(long currentTime)
        {
            Universes.RemoveAll(x => currentTime - x.RecvTime > UnusedTimeout);
        }
    }
}
