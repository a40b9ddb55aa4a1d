/*
 * Represents a MIDI control-change event. All of its data lives in one
 * Midi.ControlModeChangeEventStruct, and the byte properties read and write that struct's fields.
 * IsEqual compares control, channel, value and function after the base check, while
 * IsEqualIdentity compares only control and channel. Save appends the four values as child
 * elements after the base data. Load reads them back and succeeds only if both Control and Channel
 * are present.
 */
using System.Collections.Generic;
using System.Xml;
using ValneVio.Xml;

namespace ValneVio.MIDI
{
    public class ControlModeChangeEvent : Event
    {
        private Midi.ControlModeChangeEventStruct controllerStruct;
        public ControlModeChangeEvent(Device device) : base(device) 
        {
            this.type = EventType.ControlModeChange;
            // A deviceId of -1 marks an event with no device.
            if (device == null)
                this.controllerStruct.deviceId = -1;
            else
                this.controllerStruct.deviceId = device.Id;
            this.controllerStruct.control = 0;
            this.controllerStruct.channel = 0;
            this.controllerStruct.value = 0;
            this.controllerStruct.function = 0;
        }
        public ControlModeChangeEvent(Device device, Midi.ControlModeChangeEventStruct controllerStruct)
            : base(device)
        {
            this.type = EventType.ControlModeChange;
            // The struct is stored as given, including its deviceId, which is not taken from the
            // device argument.
            this.controllerStruct = controllerStruct;
        }
        public ControlModeChangeEvent(Device device, byte controller, byte channel, byte value, byte func)
            : base(device)
        {
            this.type = EventType.ControlModeChange;
            if (device == null)
                this.controllerStruct.deviceId = -1;
            else
                this.controllerStruct.deviceId = device.Id;
            this.controllerStruct.control = controller;
            this.controllerStruct.channel = channel;
            this.controllerStruct.value = value;
            this.controllerStruct.function = func;
        }

        public override bool IsEqual(Event evt)
        {
            if (!base.IsEqual(evt))
                return false;
            ControlModeChangeEvent cevt = evt as ControlModeChangeEvent;
            // Value and function count here, so two events for the same controller and channel
            // with different values fail IsEqual but pass IsEqualIdentity.
            return this.Control == cevt.Control && this.Channel == cevt.Channel && this.Value == cevt.Value && this.Function == cevt.Function;
        }
        public override bool IsEqualIdentity(Event evt)
        {
            if (!base.IsEqualIdentity(evt))
                return false;
            ControlModeChangeEvent cevt = evt as ControlModeChangeEvent;
            // Matching only control and channel identifies the same controller slot whatever value
            // it carries.
            return this.Control == cevt.Control && this.Channel == cevt.Channel;
        }
        public override string ToString()
        {
            string id = "null";
            // The device ID comes from the device itself, and the text "null" is used when no
            // device is set.
            if (this.device != null)
                id = this.device.Id.ToString();
            return "ControlModeChange <deviceId:" + id + ", control:" + Control + ", channel:" + Channel + ", value:" + Value + ", function:" + Function;
        }
        public byte Control 
        {
            get { return this.controllerStruct.control; }
            set { this.controllerStruct.control = value; }
        }
        public byte Channel
        {
            get { return this.controllerStruct.channel; }
            set { this.controllerStruct.channel = value; }
        }
        public byte Value
        {
            get { return this.controllerStruct.value; }
            set { this.controllerStruct.value = value; }
        }
        public byte Function 
        {
            get { return this.controllerStruct.function; }
            set { this.controllerStruct.function = value; }
        }
        public Midi.ControlModeChangeEventStruct ControlModeChangeStruct
        {
            get { return this.controllerStruct; }
        }
        public override void Save(XmlDocument doc, XmlElement parent)
        {
            base.Save(doc, parent);
            // These element names must match the ones Load looks for.
            XmlUtils.AppendElement(doc, parent, "Control", this.controllerStruct.control.ToString());
            XmlUtils.AppendElement(doc, parent, "Channel", this.controllerStruct.channel.ToString());
            XmlUtils.AppendElement(doc, parent, "Function", this.controllerStruct.function.ToString());
            XmlUtils.AppendElement(doc, parent, "Value", this.controllerStruct.value.ToString());
        }
        public override bool Load(XmlNode parent, List<Device> midiDevices)
        {
            if (!base.Load(parent, midiDevices))
                return false;
            // found counts only Control and Channel matches; every child node is checked against
            // all four names.
            int found = 0;                    
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (XmlUtils.TryToLoadByte(node, "Control", (byte)0, (byte)255, ref controllerStruct.control))
                    found++;
                if (XmlUtils.TryToLoadByte(node, "Channel", (byte)0, (byte)255, ref controllerStruct.channel))
                    found++;
                // Function and Value are optional, and they keep their current values when no
                // matching element exists.
                XmlUtils.TryToLoadByte(node, "Function", (byte)0, (byte)255, ref controllerStruct.function);
                XmlUtils.TryToLoadByte(node, "Value", (byte)0, (byte)255, ref controllerStruct.value);
            }
            // deviceId follows whatever device the event holds after the base load; with no device
            // it keeps its previous value.
            if (device != null)
                controllerStruct.deviceId = device.Id;
            // For example, a parent with only Control and Value elements gives found = 1, so Load
            // returns false even though those fields were loaded.
            return found >= 2;
        }
 
    }
}
