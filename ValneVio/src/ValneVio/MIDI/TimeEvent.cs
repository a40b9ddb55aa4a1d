/*
 * Wraps a Midi.TimeEventStruct as a time event tied to a device. The constructors fill the struct,
 * the properties read and write its fields directly, and TimeStruct returns it whole. Equality and
 * the text form are built from those properties on top of the base Event comparison.
 */
namespace ValneVio.MIDI {
    public class TimeEvent : Event {
        private Midi.TimeEventStruct fco;

        public TimeEvent(Device device) : base(device) {
            type = EventType.Time;
            // A null device is stored as id -1. Frame and FramesType are not assigned here, so
            // they keep the field's default values.
            if (device == null) fco.deviceId = -1;
            else fco.deviceId = device.Id;
            fco.hours = 0;
            fco.minutes = 0;
            fco.seconds = 0;
        }
        /// <summary>
        /// The device id comes from timeStruct as given, not from device.
        /// </summary>
        public TimeEvent(Device device, Midi.TimeEventStruct timeStruct) : base(device) {
            type = EventType.Time;
            fco = timeStruct;
        }
        public TimeEvent(Device device, byte hours, byte minutes, byte seconds) : base(device) {
            type = EventType.Time;
            if (device == null) fco.deviceId = -1;
            else fco.deviceId = device.Id;
            fco.hours = hours;
            fco.minutes = minutes;
            fco.seconds = seconds;
        }

        public override bool IsEqual(Event evt) {
            if (!base.IsEqual(evt)) return false;
            TimeEvent e = evt as TimeEvent;
            // This runs only after the base comparison succeeds, and frame and frame type must
            // match as well.
            return (Hours == e.Hours && Minutes == e.Minutes && Seconds == e.Seconds && Frame == e.Frame && FramesType == e.FramesType);
        }
        public override bool IsEqualIdentity(Event evt) {
            // All time fields are ignored, so two time events at different times can still match
            // here.
            return base.IsEqual(evt);
        }
        public override string ToString() {
            // E.g. hours 1, minutes 2, the 25-frame type, seconds 3 and frame 4 on device 5 give
            // "-T - | Dev: 5 | 1:2:25 3:4". A frame type outside the four cases adds no rate
            // label.
            string str = "-T - | Dev: " + (device == null ? "-1" : device.Id.ToString())
                + " | " + Hours + ":" + Minutes;

            switch (FramesType) {
                case TimeFramesType._24Frame: str += ":24"; break;
                case TimeFramesType._25Frame: str += ":25"; break;
                case TimeFramesType._29_97Frame: str += ":29.97"; break;
                case TimeFramesType._30Frame: str += ":30"; break;
            }
            str += " " + Seconds + ":" + Frame;

            return str;
        }


        public byte Hours { get { return fco.hours; } set { fco.hours = value; } }
        public byte Minutes { get { return fco.minutes; } set { fco.minutes = value; } }
        public byte Seconds { get { return fco.seconds; } set { fco.seconds = value; } }
        public byte Frame { get { return fco.frame; } set { fco.frame = value; } }
        public TimeFramesType FramesType { get { return fco.framesType; } set { fco.framesType = value; } }
        public Midi.TimeEventStruct TimeStruct { get { return fco; } }
    }
}
