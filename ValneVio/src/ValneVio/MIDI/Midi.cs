/*
 * Binds the native SOLTETIXMidi.dll interface for listing, opening, polling and sending on MIDI
 * devices, and turns its raw results into managed Device and Event objects. Native list calls
 * return a pointer to a contiguous array of fixed-layout structs plus a count.
 * ConvertArrayOfStructs walks that memory with Marshal.PtrToStructure, and the Get*Events methods
 * then attach a Device to each struct, either the one passed in or one looked up among open
 * devices by id. RefreshDevices rebuilds a device list: it closes open devices, reloads native
 * info, keeps existing Device objects matched by name and type, and reopens those still connected.
 * Uninit closes every open device before releasing the native device list.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ValneVio.SystemUtils.Invoker;
using ValneVio.Xml;

namespace ValneVio.MIDI
{
    public class Midi
    {
        /// <summary>
        /// Stored as the deviceId of events built without a Device, so the struct always carries
        /// some id.
        /// </summary>
        public const int NOT_FOUND = -1;
        public const int DEVICE_INPUT = 1;
        public const int DEVICE_OUTPUT = 2;
        public const int DEVICE_NAME_LENGTH_MAX = 128;
        public const int ERROR_LENGTH_MAX = 100;
        public const int DEVICE_EVENT_COMMANDS_COUT = 100;
        /// <summary>
        /// Status byte values from the MIDI standard. For the channel messages, NOTE_OFF through
        /// PITCH_BEND, the low four bits are zero to leave room for a channel index; for example,
        /// NOTE_ON 144 with channel index 2 gives 146.
        /// </summary>
        public const byte NOTE_OFF = 128;
        public const byte NOTE_ON = 144;
        public const byte PATCH_CHANGE = 192;
        public const byte POLY_PRESSURE = 160;
        public const byte CONTROL_CHANGE = 176;
        public const byte CHANNEL_PREASURE = 208;
        public const byte PITCH_BEND = 224;
        /// <summary>
        /// Framing bytes of a system-exclusive message. SendSysEx passes the caller's byte array
        /// and size without adding them.
        /// </summary>
        public const byte START_SYS_EX = 240;
        public const byte END_SYS_EX = 247;
        public const byte SONG_POINTER = 242;
        public const byte SONG_SELECT = 243;
        public const byte TUNE_REQUEST = 246;
        public const byte TIMING_CLOCK = 248;
        public const byte RESET = 255;
        public const byte ACTIVE_SENSING = 254;
        public const byte START = 250;
        public const byte STOP = 252;

        /// <summary>
        /// Mirrors the native device record byte for byte. Pack=1 removes padding, and name is an
        /// inline fixed buffer of DEVICE_NAME_LENGTH_MAX characters. Reordering or resizing any
        /// field shifts every later field and changes the stride that ConvertArrayOfStructs uses to
        /// step through device arrays.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceStruct
        {
            public int directMusicPortId;
            public int id;
            public int type;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DEVICE_NAME_LENGTH_MAX)]
            public string name;
            /// <summary>
            /// RefreshDevices carries openDeviceId and isOpen over from the old struct when it
            /// matches a device, because the refreshed native info would otherwise overwrite them.
            /// </summary>
            public int openDeviceId;
            public int isOpen;
            public int isConnected;
            /// <summary>
            /// Embedded by value at the end of the record. AdvancedInfoPort has no StructLayout
            /// attribute, so it uses the default sequential layout: nine uints, 36 bytes.
            /// </summary>
            public AdvancedInfoPort advInfoPort;
        }

        /// <summary>
        /// Filled by GetErrorMessage, with an inline buffer of 128 characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ErrorDesc
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string description;
        }

        /// <summary>
        /// With Pack=1 this is 8 bytes, a 4-byte id plus four single bytes, and that size is the
        /// stride used when reading arrays of note events. NoteEvent treats isOn as on only when it
        /// equals 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct NoteEventStruct
        {
            public int deviceId;
            public byte note;
            public byte channel;
            public byte velocity;
            public byte isOn;
        }

        /// <summary>
        /// msg carries the whole raw message as one int. Default sequential layout applies: two
        /// ints, 8 bytes.
        /// </summary>
        public struct OtherEventStruct
        {
            public int deviceId;
            public int msg;
        }

        /// <summary>
        /// An int followed by four bytes, so 8 bytes with no padding even without Pack=1.
        /// </summary>
        public struct ControlModeChangeEventStruct
        {
            public int deviceId;
            public byte control;
            public byte channel;
            public byte function;
            public byte value;
        }

        /// <summary>
        /// Default packing pads the lone byte after the int, so Marshal.SizeOf gives 8 bytes, not
        /// 5. The native array stride must match this for ConvertArrayOfStructs to read each
        /// element at the right offset.
        /// </summary>
        public struct PitchBlendEventStruct
        {
            public int deviceId;
            public byte value;
        }

        public struct AdvancedInfoPort
        {
            public uint dwSize;
            public uint dwFlags;
            public uint dwClass;
            public uint dwType;
            public uint dwMemorySize;
            public uint dwMaxChannelGroups;
            public uint dwMaxVoices;
            public uint dwMaxAudioChannels;
            public uint dwEffectFlags;
        }

        public struct TimeEventStruct
        {
            public int deviceId;
            public byte hours;
            public byte minutes;
            public byte seconds;
            public byte frame;
            public TimeFramesType framesType;
        }

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "InitDirectMusic")]
        public static extern int InitDirectMusic();

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "UninitDirectMusic")]
        public static extern int UninitDirectMusic();

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "ExportedFunction")]
        public static extern int ExportedFunction(int value);

        /// <summary>
        /// Both return a pointer to a native array of DeviceStruct and its element count.
        /// GetDevices() and RefreshDevices convert that array with ConvertArrayOfStructs.
        /// </summary>
        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetDevices")]
        public static extern int GetDevices(out IntPtr devices, out Int32 count);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "RefreshDevicesInfo")]
        public static extern int RefreshDevicesInfo(out IntPtr devices, out Int32 count);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "ReleaseDevices")]
        public static extern int ReleaseDevices();

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "OpenDevice")]
        public static extern int OpenDevice(Int32 deviceId);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "CloseDevice")]
        public static extern int CloseDevice(Int32 deviceId);

        /// <summary>
        /// Fills an ErrorDesc with the text for errorNumber.
        /// </summary>
        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetErrorMessage")]
        public static extern int GetErrorMessage(out ErrorDesc error, int errorNumber);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "ClearAllEventCommands")]
        public static extern int ClearAllEventCommands();

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetEventsBufferMaxSize")]
        public static extern int GetEventsBufferMaxSize();

        /// <summary>
        /// Single-struct reads. The native side fills the out struct directly, so no pointer
        /// walking is needed.
        /// </summary>
        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetLastEventOther")]
        public static extern int GetLastEventOther(out OtherEventStruct event_);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetLastEventNote")]
        public static extern int GetLastEventNote(out NoteEventStruct event_);

        /// <summary>
        /// The driver fills a ControlModeChangeEventStruct, which is then wrapped in a
        /// ControlModeChangeEvent for the caller.
        /// </summary>
        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetLastEventController")]
        private static extern int GetLastEventControllerStruct(out ControlModeChangeEventStruct event_);

        /// <summary>
        /// Reads through the private struct binding, then wraps the result. The Device is found
        /// with Device.GetOpenDeviceById from the id the driver wrote, and the native status int is
        /// returned unchanged.
        /// </summary>
        public static int GetLastEventController(out ControlModeChangeEvent event_)
        {
            ControlModeChangeEventStruct structEvent;
            int result = GetLastEventControllerStruct(out structEvent);
            event_ = new ControlModeChangeEvent(Device.GetOpenDeviceById(structEvent.deviceId), structEvent);
            return result;
        }

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetLastEventPitchBlend")]
        public static extern int GetLastEventPitchBlend(out PitchBlendEventStruct event_);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetLastEventTime")]
        public static extern int GetLastEventTime(out TimeEventStruct event_);

        /// <summary>
        /// Per-kind event counts, kept separately from the GetAll* calls below, which report their
        /// own count.
        /// </summary>
        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetEventOthersCount")]
        public static extern int GetEventOthersCount();

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetEventNotesCount")]
        public static extern int GetEventNotesCount();

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetEventControlModeChangeCount")]
        public static extern int GetEventControlModeChangeCount();

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetEventPitchBlendsCount")]
        public static extern int GetEventPitchBlendsCount();

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetEventTimesCount")]
        public static extern int GetEventTimesCount();

        /// <summary>
        /// Each call returns a pointer to a native struct array plus its count, and is consumed by
        /// the matching GetAll*Events method.
        /// </summary>
        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetAllEventOthers")]
        public static extern int GetAllEventOthers(out IntPtr event_, out int count);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetAllEventNotes")]
        public static extern int GetAllEventNotes(out IntPtr event_, out int count);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetAllEventControlModeChanges")]
        public static extern int GetAllEventControlModeChanges(out IntPtr event_, out int count);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetAllEventPitchBlends")]
        public static extern int GetAllEventPitchBlends(out IntPtr event_, out int count);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetAllEventTimes")]
        public static extern int GetAllEventTimes(out IntPtr event_, out int count);

        /// <summary>
        /// Per-device variants of the calls above; the device id is always the last argument.
        /// </summary>
        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetDeviceLastEventOther")]
        public static extern int GetDeviceLastEventOther(out OtherEventStruct event_, int deviceId);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetDeviceLastEventNote")]
        public static extern int GetDeviceLastEventNote(out NoteEventStruct event_, int deviceId);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetDeviceLastEventController")]
        private static extern int GetDeviceLastEventControllerStruct(out ControlModeChangeEventStruct event_, int deviceId);

        /// <summary>
        /// The attached Device is looked up from structEvent.deviceId, the id inside the returned
        /// struct, not taken from the deviceId argument.
        /// </summary>
        public static int GetDeviceLastEventController(out ControlModeChangeEvent event_, int deviceId)
        {
            ControlModeChangeEventStruct structEvent;
            int result = GetDeviceLastEventControllerStruct(out structEvent, deviceId);
            event_ = new ControlModeChangeEvent(Device.GetOpenDeviceById(structEvent.deviceId), structEvent);
            return result;
        }

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetDeviceLastEventPitchBlend")]
        public static extern int GetDeviceLastEventPitchBlend(out PitchBlendEventStruct event_, int deviceId);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetDeviceLastEventTime")]
        public static extern int GetDeviceLastEventTime(out TimeEventStruct event_, int deviceId);

        /// <summary>
        /// Takes the frames type to report the time in. ResetDeviceAproximateTime takes only a
        /// device id and returns no status.
        /// </summary>
        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetDeviceAproximateEventTime")]
        public static extern int GetDeviceAproximateEventTime(out TimeEventStruct event_, int deviceId, TimeFramesType famesType);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "ResetDeviceAproximateTime")]
        public static extern void ResetDeviceAproximateTime(int deviceId);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetDeviceAllEventOthers")]
        public static extern int GetDeviceAllEventOthers(out IntPtr event_, out int count, int deviceId);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetDeviceAllEventNotes")]
        public static extern int GetDeviceAllEventNotes(out IntPtr event_, out int count, int deviceId);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetDeviceAllEventControlModeChanges")]
        public static extern int GetDeviceAllEventControlModeChanges(out IntPtr event_, out int count, int deviceId);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetDeviceAllEventPitchBlends")]
        public static extern int GetDeviceAllEventPitchBlends(out IntPtr event_, out int count, int deviceId);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetDeviceAllEventTimes")]
        public static extern int GetDeviceAllEventTimes(out IntPtr event_, out int count, int deviceId);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetDeviceEventOthersCount")]
        public static extern int GetDeviceEventOthersCount(int deviceId);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetDeviceEventNotesCount")]
        public static extern int GetDeviceEventNotesCount(int deviceId);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetDeviceEventControlModeChangeCount")]
        public static extern int GetDeviceEventControlModeChangeCount(int deviceId);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetDeviceEventPitchBlendsCount")]
        public static extern int GetDeviceEventPitchBlendsCount(int deviceId);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "GetDeviceEventTimesCount")]
        public static extern int GetDeviceEventTimesCount(int deviceId);

        /// <summary>
        /// Structs are passed by value, so the native side gets a copy. The deviceId argument is
        /// separate from the deviceId field inside the struct.
        /// </summary>
        [DllImport("SOLTETIXMidi.dll", EntryPoint = "SendEventNote")]
        public static extern int SendEventNote(NoteEventStruct noteEvent, int deviceId);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "SendEventControlModeChange")]
        public static extern int SendEventControlModeChange(ControlModeChangeEventStruct controlModeChangeEvent, int deviceId);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "SendEventPitchBlend")]
        public static extern int SendEventPitchBlend(PitchBlendEventStruct pitchBlendEvent, int deviceId);

        [DllImport("SOLTETIXMidi.dll", EntryPoint = "SendEventTime")]
        public static extern int SendEventTime(TimeEventStruct timeEvent, int deviceId);

        /// <summary>
        /// The array is marshalled as a pointer to its first element. size is passed separately and
        /// is not derived from data.Length here.
        /// </summary>
        [DllImport("SOLTETIXMidi.dll", EntryPoint = "SendSysEx")]
        public static extern int SendSysEx([MarshalAs(UnmanagedType.LPArray)] byte[] data, int size, int deviceId);

        public static object ThreadLocker = new object();


        /*---------------------------------------------------------
          SOLTETIX functions
        ---------------------------------------------------------*/

        public static Dispatcher MainDispatcher = Dispatcher.CurrentDispatcher;

        [DllImport("kernel32.dll", EntryPoint = "OutputDebugString", CharSet = CharSet.Auto)]
        private static extern void OutputDebugString(string str);
        private static void ods(string a) { }

        /// <summary>
        /// Replaces MainDispatcher only when one is supplied. Otherwise it keeps the dispatcher
        /// captured at type initialisation, which belongs to the thread that first touched Midi. No
        /// native call happens here.
        /// </summary>
        public static void Init(Dispatcher mainDispatcher = null)
        {
            ods("SOLTETIX.Midi.Init" + "{{{");
            if (mainDispatcher != null)
            {
                MainDispatcher = mainDispatcher;
            }
        }

        /// <summary>
        /// Open devices are closed through Device before ReleaseDevices runs on the native list.
        /// </summary>
        public static void Uninit()
        {
            ods("SOLTETIX.Midi.Uninit");
            Device.CloseAllOpenDevices();
            ReleaseDevices();
        }

        /// <summary>
        /// Joins note, controller, pitch-bend, time and other events in that order. Union also
        /// drops any item equal to one already seen under Event's default equality, so events that
        /// Equals treats as the same appear once.
        /// </summary>
        public static Event[] GetAllEvents()
        {
            Event[] notes = GetAllNoteEvents();
            var ans = notes.Union(GetAllControlModeChangeEvents()).ToArray().Union(GetAllPitchBlendEvents()).ToArray().Union(GetAllTimeEvents()).ToArray().Union(GetAllOtherEvents()).ToArray();
            return ans.ToArray();
        }

        /// <summary>
        /// Shared pattern for the global readers: get a pointer and count from native code, convert
        /// the structs, and wrap each one with the Device found among open devices by the struct's
        /// deviceId. A count of 0 yields an empty array.
        /// </summary>
        public static OtherEvent[] GetAllOtherEvents()
        {
            IntPtr pStruct = IntPtr.Zero;
            int count = 0;
            GetAllEventOthers(out pStruct, out count);
            ArrayList structs;
            ConvertArrayOfStructs(pStruct, (uint)count, typeof(OtherEventStruct), out structs);
            OtherEvent[] events = new OtherEvent[count];
            for (int i = 0; i < count; i++)
            {
                OtherEventStruct structEvent = (OtherEventStruct)structs[i];
                events[i] = new OtherEvent(Device.GetOpenDeviceById(structEvent.deviceId), structEvent);
            }
            return events;
        }

        /// <summary>
        /// Same flow as GetAllOtherEvents, applied to note structs.
        /// </summary>
        public static NoteEvent[] GetAllNoteEvents()
        {
            IntPtr pStruct = IntPtr.Zero;
            int count = 0;
            GetAllEventNotes(out pStruct, out count);
            ArrayList structs;
            ConvertArrayOfStructs(pStruct, (uint)count, typeof(NoteEventStruct), out structs);
            NoteEvent[] events = new NoteEvent[count];
            for (int i = 0; i < count; i++)
            {
                NoteEventStruct structEvent = (NoteEventStruct)structs[i];
                events[i] = new NoteEvent(Device.GetOpenDeviceById(structEvent.deviceId), structEvent);
            }
            return events;
        }

        /// <summary>
        /// Same flow as GetAllOtherEvents, applied to controller structs.
        /// </summary>
        public static ControlModeChangeEvent[] GetAllControlModeChangeEvents()
        {
            IntPtr pStruct = IntPtr.Zero;
            int count = 0;
            GetAllEventControlModeChanges(out pStruct, out count);
            ArrayList structs;
            ConvertArrayOfStructs(pStruct, (uint)count, typeof(ControlModeChangeEventStruct), out structs);
            ControlModeChangeEvent[] events = new ControlModeChangeEvent[count];
            for (int i = 0; i < count; i++)
            {
                ControlModeChangeEventStruct structEvent = (ControlModeChangeEventStruct)structs[i];
                events[i] = new ControlModeChangeEvent(Device.GetOpenDeviceById(structEvent.deviceId), structEvent);
            }
            return events;
        }

        /// <summary>
        /// Same flow as GetAllOtherEvents, applied to pitch-bend structs.
        /// </summary>
        public static PitchBlendEvent[] GetAllPitchBlendEvents()
        {
            IntPtr pStruct = IntPtr.Zero;
            int count = 0;
            GetAllEventPitchBlends(out pStruct, out count);
            ArrayList structs;
            ConvertArrayOfStructs(pStruct, (uint)count, typeof(PitchBlendEventStruct), out structs);
            PitchBlendEvent[] events = new PitchBlendEvent[count];
            for (int i = 0; i < count; i++)
            {
                PitchBlendEventStruct structEvent = (PitchBlendEventStruct)structs[i];
                events[i] = new PitchBlendEvent(Device.GetOpenDeviceById(structEvent.deviceId), structEvent);
            }
            return events;
        }

        /// <summary>
        /// Same flow as GetAllOtherEvents, applied to time structs.
        /// </summary>
        public static TimeEvent[] GetAllTimeEvents()
        {
            IntPtr pStruct = IntPtr.Zero;
            int count = 0;
            GetAllEventTimes(out pStruct, out count);
            ArrayList structs;
            ConvertArrayOfStructs(pStruct, (uint)count, typeof(TimeEventStruct), out structs);
            TimeEvent[] events = new TimeEvent[count];
            for (int i = 0; i < count; i++)
            {
                TimeEventStruct structEvent = (TimeEventStruct)structs[i];
                events[i] = new TimeEvent(Device.GetOpenDeviceById(structEvent.deviceId), structEvent);
            }
            return events;
        }

        /// <summary>
        /// Per-device readers pass device.Id to native code and attach the given Device object
        /// directly instead of looking it up. A null device throws at device.Id.
        /// </summary>
        public static OtherEvent[] GetDeviceOtherEvents(Device device)
        {
            IntPtr pStruct = IntPtr.Zero;
            int count = 0;
            GetDeviceAllEventOthers(out pStruct, out count, device.Id);
            ArrayList structs;
            ConvertArrayOfStructs(pStruct, (uint)count, typeof(OtherEventStruct), out structs);
            OtherEvent[] events = new OtherEvent[count];
            for (int i = 0; i < count; i++)
            {
                events[i] = new OtherEvent(device, (OtherEventStruct)structs[i]);
            }
            return events;
        }

        /// <summary>
        /// Same flow as GetDeviceOtherEvents, applied to note structs.
        /// </summary>
        public static NoteEvent[] GetDeviceNoteEvents(Device device)
        {
            IntPtr pStruct = IntPtr.Zero;
            int count = 0;
            GetDeviceAllEventNotes(out pStruct, out count, device.Id);
            ArrayList structs;
            ConvertArrayOfStructs(pStruct, (uint)count, typeof(NoteEventStruct), out structs);
            NoteEvent[] events = new NoteEvent[count];
            for (int i = 0; i < count; i++)
            {
                events[i] = new NoteEvent(device, (NoteEventStruct)structs[i]);
            }
            return events;
        }

        /// <summary>
        /// Same flow as GetDeviceOtherEvents, applied to controller structs.
        /// </summary>
        public static ControlModeChangeEvent[] GetDeviceControlModeChangeEvents(Device device)
        {
            IntPtr pStruct = IntPtr.Zero;
            int count = 0;
            GetDeviceAllEventControlModeChanges(out pStruct, out count, device.Id);
            ArrayList structs;
            ConvertArrayOfStructs(pStruct, (uint)count, typeof(ControlModeChangeEventStruct), out structs);
            ControlModeChangeEvent[] events = new ControlModeChangeEvent[count];
            for (int i = 0; i < count; i++)
            {
                events[i] = new ControlModeChangeEvent(device, (ControlModeChangeEventStruct)structs[i]);
            }
            return events;
        }

        /// <summary>
        /// Same flow as GetDeviceOtherEvents, applied to pitch-bend structs.
        /// </summary>
        public static PitchBlendEvent[] GetDevicePitchBlendEvents(Device device)
        {
            IntPtr pStruct = IntPtr.Zero;
            int count = 0;
            GetDeviceAllEventPitchBlends(out pStruct, out count, device.Id);
            ArrayList structs;
            ConvertArrayOfStructs(pStruct, (uint)count, typeof(PitchBlendEventStruct), out structs);
            PitchBlendEvent[] events = new PitchBlendEvent[count];
            for (int i = 0; i < count; i++)
            {
                events[i] = new PitchBlendEvent(device, (PitchBlendEventStruct)structs[i]);
            }
            return events;
        }

        /// <summary>
        /// Same flow as GetDeviceOtherEvents, applied to time structs.
        /// </summary>
        public static TimeEvent[] GetDeviceTimeEvents(Device device)
        {
            IntPtr pStruct = IntPtr.Zero;
            int count = 0;
            GetDeviceAllEventTimes(out pStruct, out count, device.Id);
            ArrayList structs;
            ConvertArrayOfStructs(pStruct, (uint)count, typeof(TimeEventStruct), out structs);
            TimeEvent[] events = new TimeEvent[count];
            for (int i = 0; i < count; i++)
            {
                events[i] = new TimeEvent(device, (TimeEventStruct)structs[i]);
            }
            return events;
        }

        /// <summary>
        /// Adds through ToInt64, so the arithmetic is 64-bit on either process width. For example,
        /// a pointer at 1000 with offset 24 gives 1024.
        /// </summary>
        private static IntPtr pOffset(IntPtr p, int offset)
        {
            return new IntPtr(p.ToInt64() + offset);
        }

        /// <summary>
        /// Creates a new Device for every native record on each call. Existing Device objects are
        /// never reused here; RefreshDevices is the path that keeps them.
        /// </summary>
        public static Device[] GetDevices()
        {
            ods("SOLTETIX.Midi.GetDevices");
            IntPtr pStruct = IntPtr.Zero;
            int count = 0;
            GetDevices(out pStruct, out count);
            ArrayList structs;
            ConvertArrayOfStructs(pStruct, (uint)count, typeof(DeviceStruct), out structs);
            Device[] devices;

            devices = new Device[count];
            for (int i = 0; i < count; i++)
            {
                devices[i] = new Device((DeviceStruct)structs[i]);
            }
            return devices;
        }

        /// <summary>
        /// Replaces the caller's array with one that keeps old Device objects where possible. For
        /// example, old [A, B] and refreshed native [B, C] give [B (same object, connected), C
        /// (new, connected), A (same object, disconnected)]. Devices that were open before and are
        /// still connected are reopened at the end.
        /// </summary>
        public static void RefreshDevices(ref Device[] devices)
        {
            ods("SOLTETIX.Midi.RefreshDevices");
            IntPtr pStruct = IntPtr.Zero;
            int count = 0;
            List<Device> newDevices = new List<Device>();
            List<Device> forClose = new List<Device>();
            // Device.OpenDevices is copied first, so the close loop does not enumerate that
            // collection while closing its members.
            foreach (Device device in Device.OpenDevices)
            {
                forClose.Add(device);
            }
            foreach (Device device in forClose)
            {
                device.Close();
            }
            // Native device info is reloaded only after all devices are closed.
            RefreshDevicesInfo(out pStruct, out count);
            ArrayList structs;
            ConvertArrayOfStructs(pStruct, (uint)count, typeof(DeviceStruct), out structs);
            newDevices = new List<Device>();
            for (int i = 0; i < count; i++)
            {
                Device newDevice = new Device((DeviceStruct)structs[i]);
                bool added=false;
                foreach (Device oldDevice in devices)
                {
                    // Devices match by NameWithType. A newDevice built for a matched record is
                    // discarded in favour of the old object.
                    if(oldDevice.NameWithType== newDevice.NameWithType)
                    {
                        // The fresh native record replaces the old struct, but the open state and
                        // open id come from the old one, so a reopen can rely on them.
                        int bufIsOpen = oldDevice.DeviceStruct.isOpen;
                        int bufOpenDeviceId = oldDevice.DeviceStruct.openDeviceId;
                        DeviceStruct bufDeviceStruct = (DeviceStruct)structs[i];
                        bufDeviceStruct.isOpen = bufIsOpen;
                        bufDeviceStruct.openDeviceId = bufOpenDeviceId;
                        oldDevice.DeviceStruct = bufDeviceStruct;
                        oldDevice.IsConnected = true;
                        added = true;
                        newDevices.Add(oldDevice);
                        break;
                    }
                }
                // Records with no old match become new Device objects marked connected.
                if (!added)
                {
                    newDevice.IsConnected = true;
                    newDevices.Add(newDevice);
                }
            }
            // Old devices absent from the refresh are kept, marked disconnected, and appended
            // after all connected ones. Contains uses List's default equality.
            foreach (Device oldDevice in devices)
            {
                if (!newDevices.Contains(oldDevice))
                {
                    oldDevice.IsConnected = false;
                    newDevices.Add(oldDevice);
                }
            }
            // Assigning the ref parameter replaces the caller's array reference.
            devices = new Device[newDevices.Count];
            for (int i = 0; i < newDevices.Count; i++)
            {
                devices[i] = newDevices[i];
            }
            // Only devices closed at the start are candidates for reopening, and those now
            // disconnected stay closed.
            foreach (Device device in forClose)
            {
                if(device.IsConnected)
                    device.Open();
            }
        }

        /// <summary>
        /// Reads numOfStructs consecutive elements starting at pStructsArray, stepping by
        /// Marshal.SizeOf(destType). For three NoteEventStruct elements (8 bytes each) it reads
        /// offsets 0, 8 and 16. It returns true in every path; the result is boxed structs in an
        /// ArrayList, which callers cast back.
        /// </summary>
        public static bool ConvertArrayOfStructs(IntPtr pStructsArray, uint numOfStructs, Type destType, out ArrayList finalStructs)
        {
            finalStructs = new ArrayList();
            int pCurrStruct = 0;

            IntPtr paCurrStruct;

            for (uint i = 0; i < numOfStructs; i++)
            {
                paCurrStruct = pOffset(pStructsArray, pCurrStruct);		// pointer to current structure (array element), offset by the struct size
                finalStructs.Add(Marshal.PtrToStructure(paCurrStruct, destType));					// convert IntPtr address to struct and add to current array
                pCurrStruct = pCurrStruct + Marshal.SizeOf(destType);		// shift to next structure (next array item)
            }
            return true;
        }

        /// <summary>
        /// Runs the native get-and-release device cycle three times in a row and discards every
        /// result.
        /// </summary>
        public static void _Test()
        {
            ods("SOLTETIX.Midi._Test");
            IntPtr pStruct = IntPtr.Zero;
            int count = 0;
            GetDevices(out pStruct, out count);
            ReleaseDevices();
            GetDevices(out pStruct, out count);
            ReleaseDevices();
            GetDevices(out pStruct, out count);
            ReleaseDevices();
        }
    }
}
