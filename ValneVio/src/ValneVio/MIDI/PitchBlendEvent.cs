/*
 * Represents a pitch-bend event as an Event wrapped around a PitchBlendEventStruct, which holds
 * one byte value plus the device id and is the layout Midi.SendEventPitchBlend takes. Constructors
 * set the id from the Device, or NOT_FOUND when there is none. Equality compares Value after the
 * base check.
 */
using System.Windows.Controls;
using ValneVio.Xml;

namespace ValneVio.MIDI
{
    public class PitchBlendEvent : Event
    {
        Midi.PitchBlendEventStruct pitchBlend;

        public PitchBlendEvent(Device device) : base(device)
        {
            type = EventType.PitchBlend;
            if (device == null)
            {
                pitchBlend.deviceId = Midi.NOT_FOUND;
            }
            else
            {
                pitchBlend.deviceId = device.Id;
            }
            // A new event starts at value 0.
            pitchBlend.value = 0;
        }

        public PitchBlendEvent(Device device, Midi.PitchBlendEventStruct pitchBlendStruct) : base(device)
        {
            type = EventType.PitchBlend;
            pitchBlend = pitchBlendStruct;
        }

        public PitchBlendEvent(Device device, byte value) : base(device)
        {
            type = EventType.PitchBlend;
            if (device == null)
            {
                pitchBlend.deviceId = Midi.NOT_FOUND;
            }
            else
            {
                pitchBlend.deviceId = device.Id;
            }
            pitchBlend.value = value;
        }

        public override bool IsEqual(Event evt)
        {
            if (!base.IsEqual(evt)) return false;
            PitchBlendEvent buf = evt as PitchBlendEvent;
            return this.Value == buf.Value;
        }

        /// <summary>
        /// Calls base.IsEqual and ignores Value, so two pitch-bend events that pass the base check
        /// count as identical whatever their values.
        /// </summary>
        public override bool IsEqualIdentity(Event evt)
        {
            return base.IsEqual(evt);
        }

        public override string ToString()
        {
            // Falls back to the stored device id when the event was built with no device.
            return "Controller:" + (device == null ? (object)pitchBlend.deviceId : device.Id) + ";Value:" + Value;
        }

        /// <summary>
        /// A single byte, so only 0 to 255 can be stored.
        /// </summary>
        public byte Value
        {
            get
            {
                return pitchBlend.value;
            }
            set
            {
                pitchBlend.value = value;
            }
        }


        /// <summary>
        /// Returns a copy of the struct; changes to the copy do not reach the event.
        /// </summary>
        public Midi.PitchBlendEventStruct PitchBlendStruct
        {
            get
            {
                return pitchBlend;
            }
        }
    }




}
