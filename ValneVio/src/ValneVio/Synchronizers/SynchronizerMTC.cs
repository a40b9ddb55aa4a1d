/*
 * Receives MIDI time code from one input device and turns it into a playback clock. Init starts a
 * background thread that polls the device's last time-code event under _lock, waiting up to 1 ms
 * between polls. When the received time drifts more than 60 ms from local elapsed time, the thread
 * shifts the _inMamToTmp reference so the local clock follows the time code. GetTime returns that
 * cached clock minus the user offset. Play needs a device, Close ends the thread and releases the
 * device, and settings persist as the offset and the device name.
 */
using ValneVio.MIDI;
using ValneVio.SystemUtils;
using ValneVio.SystemUtils.Plugins;
using ValneVio.WPF.GUI;
using ValneVio.Xml;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace ValneVio.Synchronizers
{
    public class SynchronizerMTC : ISynchronizer, IPlugin
    {
        //----- Variables -----//
        // instance fields
        private bool _isPaused = true;
        private bool _isPlaying;
        private long _timeOffsetMs;

        /// <summary>
        /// Shared by every instance; GetInputMidiDevices fills it and hands it back again when
        /// refresh is false.
        /// </summary>
        private static Device[] _inputMidiDevices;

        /// <summary>
        /// Serialises device swaps, Play, Stop and Close with each poll of the reader thread, so
        /// the thread never queries a device while it is being replaced.
        /// </summary>
        private object _lock = new object();

        private Device _midiDevice;

        /// <summary>
        /// Local-clock instant in ms treated as time zero: elapsed time is CurrentTimeMs minus this
        /// value, and the reader thread moves it to track the incoming time code.
        /// </summary>
        private long _inMamToTmp;

        private Thread _readerThread;

        /// <summary>
        /// Signalled by Close to make the reader loop exit.
        /// </summary>
        ManualResetEvent _readerThreadStopEvent = new ManualResetEvent(false);

        /// <summary>
        /// Only a valid device event sets this; Pause, Resume and a missing device clear it, and
        /// while it is false _cachedTimeOtOffset keeps its last value.
        /// </summary>
        private bool _timeValid;
        private long _cachedTimeOtOffset;

        /// <summary>
        /// Last received time code in ms, which the panel displays.
        /// </summary>
        private long _lastReceivedTime;

        //----- Nonstatic Calculated Properties -----//
        public string TypeName => "A6A1F7BF-8218-480F-9C71-2A82C06574EC"; // unique identifier in GUID format
        public long Duration => 0L;
        public bool CanBeRepeated => false;
        public bool IsPlaying => _isPlaying;
        public bool IsPaused => _isPaused;
        public object SpecialData => null;
        public long TimeOffsetMs { get { return _timeOffsetMs; } set { _timeOffsetMs = value; } }
        public Device MidiDevice
        {
            get { return _midiDevice; }
            set
            {
                // The old device is closed before the new one is opened; a null value just closes
                // the current device.
                lock (_lock)
                {
                    if (_midiDevice != null)
                        _midiDevice.Close();

                    _midiDevice = value;

                    if (_midiDevice != null)
                        _midiDevice.Open();
                }
            }
        }
        public SynchronizerUserControl UC => new SynchronizerMTCUC { Synchronizer = this };
        public long LastReceivedTime => _lastReceivedTime;

        //----- Static Methods -----//

        public static Device[] GetInputMidiDevices(bool refresh = true)
        {
            // The cached array is reused only when refresh is false and an earlier call found
            // devices.
            if (_inputMidiDevices != null && !refresh)
                return _inputMidiDevices;

            Device[] devices = Midi.GetDevices();

            // Find input devices.
            List<Device> inputDevices = new List<Device>();
            foreach (Device device in devices)
            {
                if (device.IsInput)
                    inputDevices.Add(device);
            }

            // With no input devices the result is null, and the array cached earlier is left as it
            // was.
            if (inputDevices.Count <= 0)
                return null;

            _inputMidiDevices = new Device[inputDevices.Count];
            for (int i = 0; i < inputDevices.Count; i++)
                _inputMidiDevices[i] = inputDevices[i];

            return _inputMidiDevices;
        }

        //----- Synchronizer Methods -----//

        public bool HasSettingsDialog()
        {
            return true;
        }

        public void DisplaySettingsDialog(out bool wasChanged)
        {
            // The window edits copies, so these fields change only when the dialog ends with OK.
            SynchronizerMTCWindow window = new SynchronizerMTCWindow(_timeOffsetMs, _midiDevice);

            bool? result = window.ShowDialog();

            if (result.Value)
            {
                _timeOffsetMs = window.GetResultTimeMs();
                _midiDevice = window.GetSelectedDevice();
            }

            // The window's change flag is passed back even when the dialog is cancelled.
            wasChanged = window.WasChanged;
        }

        //----- IPlugin Methods -----//
        public bool Init()
        {
            _inMamToTmp = MiscSystemUtils.CurrentTimeMs;
            _readerThread = new Thread(ReaderThreadRun);
            _readerThread.Name = "MIDI Time Manager";
            _readerThread.Start();

            return true;
        }

        //----- ISynchronizer Methods -----//
        public bool Play(long playFrom)
        {
            lock (_lock)
            {
                if (_midiDevice == null)
                    return false;

                if (!_midiDevice.IsOpen)
                    _midiDevice.Open();

                _isPlaying = true;
                _isPaused = false;

                // Resetting the reference makes local elapsed time start again at 0 until the
                // first valid time code corrects it.
                _inMamToTmp = MiscSystemUtils.CurrentTimeMs;

                Resume();

                return true;
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_midiDevice == null)
                    return;

                Pause();
                _isPlaying = false;
            }
        }

        public void PauseAt(long time)
        {
            Pause();
        }

        public void Pause()
        {
            // GetTime stays at the last cached value only until the reader's next valid event sets
            // the flag again.
            _timeValid = false;
            _isPaused = true;
        }

        public void Resume()
        {
            _timeValid = false;
            _isPaused = false;
        }

        public long GetTime()
        {
            // The result is clamped at zero: with an offset of 2,000 a cached 1,500 gives 0, while
            // a cached 5,000 gives 3,000.
            if (_cachedTimeOtOffset < _timeOffsetMs)
                return 0;

            return _cachedTimeOtOffset - _timeOffsetMs;
        }

        public string GetName()
        {
            return "MTC Time Receiver";
        }

        public string GetDisplayName()
        {
            return GetName();
        }

        public void Close()
        {
            // Nothing was started if Init never ran.
            if (_readerThread == null)
                return;

            Stop();

            _readerThreadStopEvent.Set();
            long closeStartedTime = MiscSystemUtils.CurrentTimeMs;
            // The loop joins in 50 ms slices and runs pending UI messages between them; after 5 s
            // without an exit the thread is aborted and dropped.
            while (true)
            {
                Application.DoEvents();

                if (!_readerThread.Join(50))
                {
                    if (MiscSystemUtils.CurrentTimeMs - closeStartedTime > 5000)
                    {
                        if (_readerThread != null)
                            _readerThread.Abort();
                        _readerThread = null;
                    }
                    else
                        continue;
                }

                break;
            }

            lock (_lock)
            {
                if (_midiDevice != null)
                    _midiDevice.Close();

                _midiDevice = null;
            }
        }

        public void Save(XmlSaveFile saveFile, XmlElement parent)
        {
            Save(saveFile.XmlDoc, parent, saveFile.FileName);
        }

        public void Save(XmlDocument doc, XmlElement parent, string workspaceFile)
        {
            // The device is stored by name only, and an empty element means no device.
            XmlUtils.AppendElement(doc, parent, "TimeOffsetMs", _timeOffsetMs.ToString());

            if (_midiDevice == null)
                XmlUtils.AppendElement(doc, parent, "MidiDevice", string.Empty);
            else
                XmlUtils.AppendElement(doc, parent, "MidiDevice", _midiDevice.Name);
        }

        public bool Load(XmlLoadFile loadFile, XmlNode parent)
        {
            return Load(parent, loadFile.FileName);
        }

        public bool Load(XmlNode parent, string workspaceFile)
        {
            // Defaults are set first, so an element missing from the file leaves zero offset and
            // no device.
            _timeOffsetMs = 0L;
            _midiDevice = null;
            foreach (XmlNode node in parent.ChildNodes)
            {
                long value = 0L;
                // The range passed allows offsets from 0 to long.MaxValue.
                if (XmlUtils.TryToLoadInt64(node, "TimeOffsetMs", 0L, long.MaxValue, ref value))
                {
                    _timeOffsetMs = value;
                }
                else if (node.Name == "MidiDevice" && node.InnerText != String.Empty)
                {
                    // Finding a device by name also opens it.
                    _midiDevice = FindMidiDeviceByName(node.InnerText);
                }
            }

            return true;
        }

        private void ReaderThreadRun()
        {
            WaitHandle[] waitHandles = new WaitHandle[] { _readerThreadStopEvent };

            while (true)
            {
                // WaitAny returns 0 once the stop event is signalled, and WaitHandle.WaitTimeout
                // after 1 ms otherwise.
                int stopEvent = WaitHandle.WaitAny(waitHandles, 1);

                if (stopEvent == 0)
                    break;

                lock (_lock)
                {
                    if (_midiDevice == null)
                    {
                        _timeValid = false;
                        continue;
                    }

                    long currentTimeMs = MiscSystemUtils.CurrentTimeMs - _inMamToTmp;

                    Midi.TimeEventStruct lastTime;
                    int dataValid = Midi.GetDeviceLastEventTime(out lastTime, _midiDevice.Id);
                    // A return value of 0 is treated as fresh, valid time code.
                    if (dataValid == 0)
                    {
                        _timeValid = true;

                        // Frames become milliseconds through the frame rate: frame 12 at 25 fps
                        // adds 1000 * 12 / 25 = 480 ms to hh:mm:ss.
                        _lastReceivedTime = TimeEdit.FormatTimeToLongTime(lastTime.hours, lastTime.minutes, lastTime.seconds, (int)(1000 * lastTime.frame / GetTimeFramesPerSecond(lastTime.framesType)));
                        _cachedFrames[_cachedFramesIndex++] = lastTime.frame;
                        if (_cachedFramesIndex >= _cachedFrames.Length)
                            _cachedFramesIndex = 0;

                        // Example: local elapsed 10,000 and received 9,900 differ by 100 > 60, so
                        // the reference grows by 100 and the next pass reads about 9,900.
                        if (60L < Math.Abs(currentTimeMs - _lastReceivedTime))
                        {
                            EZLogger.Info("MTC clock correcting start time from " + currentTimeMs + " to " + _lastReceivedTime);
                            _inMamToTmp = (_inMamToTmp + currentTimeMs) - _lastReceivedTime;
                        }
                    }

                    // The value stored is this pass's elapsed time from before any correction;
                    // corrected values appear from the next pass on.
                    if (_timeValid)
                        _cachedTimeOtOffset = currentTimeMs;
                }
            }
        }

        private long[] _cachedFrames = new long[50];
        private int _cachedFramesIndex = 0;

        private Device FindMidiDeviceByName(string name)
        {
            Device[] inputDevices = GetInputMidiDevices();

            // When no input device matches, a Device is built from the name and returned without
            // Open, so the saved name survives for Save and for the device lists.
            if (inputDevices == null)
                return new Device(name);

            foreach (Device device in inputDevices)
            {
                if (device.Name == name)
                {
                    device.Open();
                    return device;
                }
            }

            return new Device(name);
        }

        /// <summary>
        /// Both _30Frame and any unlisted type map to 30 fps.
        /// </summary>
        private static float GetTimeFramesPerSecond(TimeFramesType type)
        {
            switch (type)
            {
                case TimeFramesType._24Frame:
                    return 24.0f;
                case TimeFramesType._25Frame:
                    return 25.0f;
                case TimeFramesType._29_97Frame:
                    return 29.97f;
                case TimeFramesType._30Frame:
                default:
                    return 30.0f;
            }
        }
    }
}
