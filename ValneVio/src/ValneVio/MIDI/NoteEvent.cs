/*
 * Represents a MIDI note event as an Event wrapped around a NoteEventStruct, the layout the native
 * driver reads and writes, so NoteStruct can be handed to Midi.SendEventNote. Constructors set the
 * struct's deviceId from the Device, or NOT_FOUND when there is none. Properties read and write
 * the struct fields. Equality compares the note fields after the base check, and Save and Load
 * round-trip those fields as XML child elements.
 */
using System.Xml;
using System.Windows.Controls;
using System.Collections.Generic;
using ValneVio.Xml;

namespace ValneVio.MIDI
{
    public class NoteEvent : Event
    {
        /// <summary>
        /// A value-type field, so NoteStruct returns a copy; changing that copy leaves the event
        /// unchanged.
        /// </summary>
        Midi.NoteEventStruct note;

        public NoteEvent(Device device) : base(device)
        {
            type = EventType.Note;
            if (device == null)
            {
                note.deviceId = Midi.NOT_FOUND;
            }
            else
            {
                note.deviceId = device.Id;
            }
            note.note = 0;
            note.channel = 0;
            note.velocity = 0;
            // A default event is a note-on with note, channel and velocity all 0.
            note.isOn = 1;
        }

        public NoteEvent(Device device, Midi.NoteEventStruct noteStruct) : base(device)
        {
            type = EventType.Note;
            note = noteStruct;
        }

        public NoteEvent(Device device, byte note, byte channel, bool isOn, byte velocity) : base(device)
        {
            type = EventType.Note;
            this.note = new Midi.NoteEventStruct();
            if (device == null)
            {
                this.note.deviceId = Midi.NOT_FOUND;
            }
            else
            {
                this.note.deviceId = device.Id;
            }
            this.note.note = note;
            this.note.channel = channel;
            this.note.velocity = velocity;
            this.note.isOn = (byte)(isOn ? 1 : 0);
        }

        public override bool IsEqual(Event evt)
        {
            if (!base.IsEqual(evt)) return false;
            NoteEvent buf = evt as NoteEvent;
            return this.Note == buf.Note && this.Channel == buf.Channel && this.IsOn == buf.IsOn && this.Velocity == buf.Velocity;
        }

        /// <summary>
        /// Velocity is left out, so a note-on for note 60 at velocity 100 matches one at velocity
        /// 64, while IsEqual would not.
        /// </summary>
        public override bool IsEqualIdentity(Event evt)
        {
            if (!base.IsEqualIdentity(evt)) return false;
            NoteEvent buf = evt as NoteEvent;
            return this.Note == buf.Note && this.Channel == buf.Channel && this.IsOn == buf.IsOn;
        }

        public override string ToString()
        {
            string deviceStr = "unknown";
            if (device != null)
            {
                deviceStr = device.Id.ToString();
            }
            return "Device:" + deviceStr + ";Note:" + Note.ToString() + ";Channel:" + Channel.ToString() +  ";IsOn:" + IsOn.ToString() + ";Velocity:" + Velocity;
        }

        public byte Note
        {
            get
            {
                return note.note;
            }
            set
            {
                note.note = value;
            }
        }

        public byte Channel
        {
            get
            {
                return note.channel;
            }
            set
            {
                note.channel = value;
            }
        }

        /// <summary>
        /// Only a raw value of exactly 1 counts as on. Load accepts 0 to 255, so a loaded IsOn of 2
        /// reads as false.
        /// </summary>
        public bool IsOn
        {
            get
            {
                return note.isOn == 1;
            }
            set
            {
                note.isOn = (byte)(value ? 1 : 0);
            }
        }

        /// <summary>
        /// Read-only here; velocity comes only from a constructor, the driver struct or Load.
        /// </summary>
        public byte Velocity
        {
            get
            {
                return note.velocity;
            }
        }

        public Midi.NoteEventStruct NoteStruct
        {
            get
            {
                return note;
            }
        }

        /// <summary>
        /// The element is written as "Velosity"; Load reads the same spelling, so changing only one
        /// side breaks round trips.
        /// </summary>
        public override void Save(XmlDocument doc, XmlElement parent)
        {
            base.Save(doc, parent);
            XmlUtils.AppendElement(doc, parent, "Note", note.note.ToString());
            XmlUtils.AppendElement(doc, parent, "Channel", note.channel.ToString());
            XmlUtils.AppendElement(doc, parent, "Velosity", note.velocity.ToString());
            XmlUtils.AppendElement(doc, parent, "IsOn", note.isOn.ToString());
        }

        /// <summary>
        /// Success needs at least 2 counted reads of Note or Channel across the child nodes.
        /// Velosity and IsOn are read when present but never count toward success.
        /// </summary>
        public override bool Load(XmlNode parent, List<Device> midiDevices)
        {
            if (!base.Load(parent, midiDevices)) return false;
            int usedFields = 0;
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (XmlUtils.TryToLoadByte(node, "Note", 0, byte.MaxValue, ref note.note)) ++usedFields;
                if (XmlUtils.TryToLoadByte(node, "Channel", 0, byte.MaxValue, ref note.channel)) ++usedFields;
                XmlUtils.TryToLoadByte(node, "Velosity", 0, byte.MaxValue, ref note.velocity);
                XmlUtils.TryToLoadByte(node, "IsOn", 0, byte.MaxValue, ref note.isOn);
            }
            // Re-syncs the struct's id with the device resolved by base.Load; with no device, the
            // previous id stays.
            if (this.device != null) note.deviceId = this.device.Id;
            return usedFields >= 2;
        }
    }




}
