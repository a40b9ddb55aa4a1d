/*
 * Represents a MIDI message with no dedicated event type as an Event. The raw message is kept as
 * an int in an OtherEventStruct beside the device id, which is NOT_FOUND when the event is built
 * without a device.
 */
namespace ValneVio.MIDI
{
    public class OtherEvent : Event
    {
        Midi.OtherEventStruct other;

        public OtherEvent(Device device) : base(device)
        {
            type = EventType.Other;
            if (device == null)
            {
                other.deviceId = Midi.NOT_FOUND;
            }
            else
            {
                other.deviceId = device.Id;
            }
            // A new event starts with message 0.
            other.msg = 0;
        }

        public OtherEvent(Device device, Midi.OtherEventStruct otherStruct) : base(device)
        {
            type = EventType.Other;
            other = otherStruct;
        }

        public OtherEvent(Device device, int msg) : base(device)
        {
            type = EventType.Other;
            if (device == null)
            {
                other.deviceId = Midi.NOT_FOUND;
            }
            else
            {
                other.deviceId = device.Id;
            }
            other.msg = msg;
        }

        public override bool IsEqual(Event evt)
        {
            if (!base.IsEqual(evt)) return false;
            OtherEvent buf = evt as OtherEvent;
            return this.Msg == buf.Msg;
        }

        public override bool IsEqualIdentity(Event evt)
        {
            // Calls base.IsEqual, not base.IsEqualIdentity, and skips Msg, so any two other-events
            // that pass the base check count as identical whatever their messages.
            return base.IsEqual(evt);
        }

        public int Msg
        {
            get
            {
                return other.msg;
            }
            set
            {
                other.msg = value;
            }
        }

        /// <summary>
        /// Returns a copy of the struct.
        /// </summary>
        public Midi.OtherEventStruct OtherStruct
        {
            get
            {
                return other;
            }
        }
    }




}
