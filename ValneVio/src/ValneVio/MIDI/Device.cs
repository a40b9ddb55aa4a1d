using ValneVio.SystemUtils.Invoker;
using System.Runtime.InteropServices;
using System.Threading;

namespace ValneVio.MIDI;

/// <summary>
/// Profivýstup na MIDI zařízení.
/// </summary>
public class Device
{
    [DllImport("kernel32.dll", EntryPoint = "OutputDebugString", CharSet = CharSet.Auto)]
    static extern void OutputDebugString(string lpOutputString);

    /// <summary>
    /// Typ zařízení - MIDI vstup.
    /// </summary>
    private const int DeviceMidiIn = 1;

    /// <summary>
    /// Typ zařízení - MIDI výstup.
    /// </summary>
    private const int DeviceMidiOut = 2;

    /// <summary>
    /// Jméno poslední chyby, ke které u aktuálního prvku MIDI došlo.
    /// </summary>
    private string lastError = string.Empty;

    #region konstruktor
    public Device()
    {
    }

    /// <summary>
    /// Nastavení parametrů výstupu MIDI podle zadaného jména včetně dopředného určení 
    /// typu zařízení.
    /// </summary>
    /// <param name="nameWithType">
    /// Zadané jméno včetně typu.
    /// </param>
    public Device(string nameWithType)
    {
        string midiInType = "I@";
        string midiOutType = "O@";

        // Substring throws when the argument is shorter than two characters, and a prefix other
        // than "I@" or "O@" leaves name and type at their defaults.
        if (nameWithType.Substring(0, midiInType.Length) == midiInType)
        {
            // The name begins after the two-character type prefix and a further two characters,
            // which matches NameWithType only when Def.NameSeparator is two characters long.
            deviceStruct.name = nameWithType.Substring(midiInType.Length + 2);
            deviceStruct.type = DeviceMidiIn;
        }
        else if (nameWithType.Substring(0, midiOutType.Length) == midiOutType)
        {
            deviceStruct.name = nameWithType.Substring(midiOutType.Length + 2);
            deviceStruct.type = DeviceMidiOut;
        }

        // -1 marks the device as not yet bound to any device id and not open in the operating
        // system.
        deviceStruct.id = -1;
        deviceStruct.openDeviceId = -1;
        deviceStruct.isConnected = 0;
    }

    /// <summary>
    /// Inicializace prvku MIDI pomocí externí struktury.
    /// </summary>
    /// <param name="deviceStruct">
    /// Vnější struktura prvku MIDI.
    /// </param>
    public Device(Midi.DeviceStruct deviceStruct)
    {
        this.deviceStruct = deviceStruct;
    }
    #endregion

    /// <summary>
    /// Seznam všech otevřených MIDI výstupů.
    /// </summary>
    private static System.Collections.Generic.List<Device> openDevices = new System.Collections.Generic.List<Device>();

    /// <summary>
    /// Vytvoří identickou kopii na heap.
    /// </summary>
    /// <returns>
    /// Identická kopie aktuálního prvku MIDI.
    /// </returns>
    public Device Clone()
    {
        // The copy gets no handlers, no receive thread and no lock object, and it is not added to
        // the open-device list.
        Device device = new Device();

        device.deviceStruct.id = deviceStruct.id;
        device.deviceStruct.isConnected = deviceStruct.isConnected;
        device.deviceStruct.isOpen = deviceStruct.isOpen;
        device.deviceStruct.name = deviceStruct.name;
        device.deviceStruct.openDeviceId = deviceStruct.openDeviceId;
        device.deviceStruct.type = deviceStruct.type;

        return device;
    }

    /// <summary>
    /// Zaslání zprávy o stisknutí klávesy na MIDI výstup.
    /// </summary>
    /// <param name="noteEvent">
    /// Zpráva, která se má zaslat.
    /// </param>
    /// <returns>
    /// True - pokud zaslání proběhlo bez chyby, false - pokud došlo k chybě.
    /// </returns>
    public bool Send(NoteEvent noteEvent)
    {
        int result = Midi.SendEventNote(noteEvent.NoteStruct, deviceStruct.id);

        if (result != 0)
        {
            Midi.ErrorDesc errorDesc = new Midi.ErrorDesc();

            Midi.GetErrorMessage(out errorDesc, result);
            lastError = errorDesc.description;
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Zaslání zprávy o změně režimu na MIDI výstup.
    /// </summary>
    /// <param name="controlModeChangeEvent">
    /// Zpráva, která se má zaslat.
    /// </param>
    /// <returns>
    /// True - pokud zaslání proběhlo bez chyby, false - pokud došlo k chybě.
    /// </returns>
    public bool Send(ControlModeChangeEvent controlModeChangeEvent)
    {
        int result = Midi.SendEventControlModeChange(controlModeChangeEvent.ControlModeChangeStruct, deviceStruct.id);

        if (result != 0)
        {
            Midi.ErrorDesc errorDesc = new Midi.ErrorDesc();

            Midi.GetErrorMessage(out errorDesc, result);
            lastError = errorDesc.description;
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Zaslání zprávy o posunu výšky tónu na MIDI výstup.
    /// </summary>
    /// <param name="pitchBlendEvent">
    /// Zpráva, která se má zaslat.
    /// </param>
    /// <returns>
    /// True - pokud zaslání proběhlo bez chyby, false - pokud došlo k chybě.
    /// </returns>
    public bool Send(PitchBlendEvent pitchBlendEvent)
    {
        int result = Midi.SendEventPitchBlend(pitchBlendEvent.PitchBlendStruct, deviceStruct.id);

        if (result != 0)
        {
            Midi.ErrorDesc errorDesc = new Midi.ErrorDesc();

            Midi.GetErrorMessage(out errorDesc, result);
            lastError = errorDesc.description;
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Zaslání zprávy hodinové MIDI výstup.
    /// </summary>
    /// <param name="timeEvent">
    /// Zpráva, která se má zaslat.
    /// </param>
    /// <returns>
    /// True - pokud zaslání proběhlo bez chyby, false - pokud došlo k chybě.
    /// </returns>
    public bool Send(TimeEvent timeEvent)
    {
        int result = Midi.SendEventTime(timeEvent.TimeStruct, deviceStruct.id);

        if (result != 0)
        {
            Midi.ErrorDesc errorDesc = new Midi.ErrorDesc();

            Midi.GetErrorMessage(out errorDesc, result);
            lastError = errorDesc.description;
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Zaslání libovolného bufferu na MIDI výstup.
    /// </summary>
    /// <param name="data">
    /// Buffer, který se má zaslat.
    /// </param>
    /// <returns>
    /// True - pokud zaslání proběhlo bez chyby, false - pokud došlo k chybě.
    /// </returns>
    public bool SendSysEx(byte[] data)
    {
        // Unlike the other Send overloads, a failure here leaves LastError unchanged.
        int result = Midi.SendSysEx(data, data.Length, deviceStruct.id);

        if (result != 0)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Externí reprezentace prvku MIDI.
    /// </summary>
    public Midi.DeviceStruct DeviceStruct
    {
        get { return deviceStruct; }
        set { deviceStruct = value; }
    }

    /// <summary>
    /// Operace otevření MIDI zařízení.
    /// </summary>
    /// <returns>
    /// True - pokud otevření proběhlo bez chyby, false - pokud došlo k chybě.
    /// </returns>
    public bool Open()
    {
        bool result;

        // Opening and closing run on the thread of Midi.MainDispatcher; any other caller waits for
        // MainThreadInvokerMachine to run the command there and return its boolean result.
        if (Midi.MainDispatcher.Thread == Thread.CurrentThread)
        {
            result = _Open();
        }
        else
        {
            result = (MainThreadInvokerMachine.InvokeCommand(new OpenDeviceInMainThread(this)) as bool?).Value;
        }

        return result;
    }

    /// <summary>
    /// This does the real work of Open and must run on the main dispatcher thread; Open is the
    /// entry point for other threads.
    /// </summary>
    public bool _Open()
    {
        Trace("Open ");
        Trace(Name);

        int result;

        lock (Midi.ThreadLocker)
        {
            // Calls into the MIDI layer are serialized with the receive threads through
            // Midi.ThreadLocker.
            result = Midi.OpenDevice(deviceStruct.id);
        }
        Trace("result=");
        Trace(result.ToString());
        if (result != 0)
        {
            deviceStruct.isOpen = 0;

            Midi.ErrorDesc errorDesc = new Midi.ErrorDesc();

            Midi.GetErrorMessage(out errorDesc, result);
            lastError = errorDesc.description;
            return false;
        }
        else
        {
            lastError = string.Empty;
            deviceStruct.isOpen = 1;

            lock (openDevices)
            {
                // Every successful open adds this instance to the list again, so opening twice
                // without closing leaves it listed twice.
                openDevices.Add(this);
            }

            return true;
        }
    }

    /// <summary>
    /// Operace uzavření otevřeného MIDI zařízení.
    /// </summary>
    /// <returns>
    /// True - pokud uzavření proběhlo bez chyby, false - pokud došlo k chybě.
    /// </returns>
    public bool Close()
    {
        bool result;

        if (Midi.MainDispatcher.Thread == Thread.CurrentThread)
        {
            result = _Close();
        }
        else
        {
            result = (MainThreadInvokerMachine.InvokeCommand(new CloseDeviceInMainThread(this)) as bool?).Value;
        }

        return result;
    }

    public bool _Close()
    {
        Trace("Close ");
        Trace(Name);

        // The field is read once into a local, because the receive thread or StopReceiveLoop may
        // set it to null at any moment.
        System.Threading.Thread loopThread = receiveLoopThread;
        if (loopThread != null)
        {
            lock (loopThread)
            {
                if (!IsOpen)
                {
                    return true;
                }
            }
        }

        Trace("deviceStruct.isOpen =");
        Trace(IsOpen.ToString());

        // isOpen is cleared before the native close so that a running receive loop, checking it in
        // ReadNextMidiFromBuffer, returns false and stops instead of reading from a closing
        // device.
        deviceStruct.isOpen = 0;

        // Setting the field to null is what ends the while condition in ReceiveLoop; the thread is
        // never joined, so it may still be finishing one pass when CloseDevice runs.
        receiveLoopThread = null;

        int result;

        lock (Midi.ThreadLocker)
        {
            result = Midi.CloseDevice(deviceStruct.id);
        }

        Trace("result = ");
        Trace(result.ToString());

        if (result != 0)
        {
            Midi.ErrorDesc errorDesc = new Midi.ErrorDesc();

            Midi.GetErrorMessage(out errorDesc, result);
            lastError = errorDesc.description;
            return false;
        }
        else
        {
            // If the native close fails, the device stays in openDevices even though isOpen is
            // already 0, so CloseAllOpenDevices will skip it later.
            StopReceiveLoop();

            lock (openDevices)
            {
                openDevices.Remove(this);
            }

            return true;
        }
    }

    /// <summary>
    /// Runs on its own thread until receiveLoopThread becomes null or the device is no longer open.
    /// Handlers are called on this thread while this object is locked.
    /// </summary>
    private void ReceiveLoop()
    {
        while (receiveLoopThread != null)
        {
            lock (this)
            {
                // With no handler set, events are not drained from the buffer; the loop only waits
                // 100 ms and checks again.
                if (
                    receiveEvent == null &&
                    ReceiveNoteEvent == null &&
                    ReceiveControlModeChangeEvent == null &&
                    ReceivePitchBlendEvent == null &&
                    ReceiveTimeEvent == null &&
                    ReceiveOtherEvent == null
                )
                {
                    Thread.Sleep(100);
                    continue;
                }

                bool read;

                // A caller-supplied lock lets the application keep its own state consistent with
                // the handlers called here.
                if (receiveLoopLocker != null)
                {
                    lock (receiveLoopLocker)
                    {
                        read = ReadNextMidiFromBuffer();
                    }
                }
                else
                {
                    read = ReadNextMidiFromBuffer();
                }

                if (!read)
                {
                    break;
                }
            }
            // The 10 ms pause happens outside the lock, so other threads can take the lock on this
            // object between passes.
            Thread.Sleep(10);
        }

        // Clearing the field again lets StartReceiveLoop start a new thread after the loop ends by
        // itself.
        receiveLoopThread = null;
    }

    /// <summary>
    /// Returns false only when the device is closed, which ends the receive loop. Each kind of
    /// event is fetched under Midi.ThreadLocker, but handlers run outside it, so a slow handler
    /// does not block other MIDI calls. For each event the generic handler is called first, then
    /// the specific one.
    /// </summary>
    private bool ReadNextMidiFromBuffer()
    {
        if (deviceStruct.isOpen == 0)
        {
            return false;
        }

        NoteEvent[] notes;
        lock (Midi.ThreadLocker)
        {
            notes = Midi.GetDeviceNoteEvents(this);
        }
        foreach (NoteEvent note in notes)
        {
            if (receiveEvent != null)
            {
                receiveEvent(note);
            }
            if (ReceiveNoteEvent != null)
            {
                ReceiveNoteEvent(note);
            }
        }

        ControlModeChangeEvent[] controllers;
        lock (Midi.ThreadLocker)
        {
            controllers = Midi.GetDeviceControlModeChangeEvents(this);
        }
        foreach (ControlModeChangeEvent controller in controllers)
        {
            if (receiveEvent != null)
            {
                receiveEvent(controller);
            }
            if (ReceiveControlModeChangeEvent != null)
            {
                ReceiveControlModeChangeEvent(controller);
            }
        }

        PitchBlendEvent[] pitchBlends;
        lock (Midi.ThreadLocker)
        {
            pitchBlends = Midi.GetDevicePitchBlendEvents(this);
        }
        foreach (PitchBlendEvent pitchBlend in pitchBlends)
        {
            if (receiveEvent != null)
            {
                receiveEvent(pitchBlend);
            }
            if (ReceivePitchBlendEvent != null)
            {
                ReceivePitchBlendEvent(pitchBlend);
            }
        }

        TimeEvent[] times;
        lock (Midi.ThreadLocker)
        {
            times = Midi.GetDeviceTimeEvents(this);
        }
        foreach (TimeEvent time in times)
        {
            if (receiveEvent != null)
            {
                receiveEvent(time);
            }
            if (ReceiveTimeEvent != null)
            {
                ReceiveTimeEvent(time);
            }
        }

        OtherEvent[] others;
        lock (Midi.ThreadLocker)
        {
            others = Midi.GetDeviceOtherEvents(this);
        }
        foreach (OtherEvent other in others)
        {
            if (receiveEvent != null)
            {
                receiveEvent(other);
            }
            if (ReceiveOtherEvent != null)
            {
                ReceiveOtherEvent(other);
            }
        }

        return true;
    }

    /// <summary>
    /// Uzavření všech otevřených MIDI zařízení.
    /// </summary>
    /// <returns>
    /// Případná chyba.
    /// </returns>
    public static string CloseAllOpenDevices()
    {
        Trace("CloseAllOpenDevices");

        string closeErrors = string.Empty;
        System.Collections.Generic.List<Device> openDevicesCopy = new System.Collections.Generic.List<Device>();

        // Close removes devices from openDevices, so the loop works on a copy to avoid changing
        // the collection while enumerating it.
        lock (openDevices)
        {
            // Uděláme si kopií seznamu otevřených zařízení, protože v průběhu jeho procházení
            // zařízení z kolekce openDevices v operaci Close mizí a dostali bychom
            // exception saying: Collection was modified..., even in lock (openDevices).
            //
            foreach (Device device in openDevices)
            {
                openDevicesCopy.Add(device);
            }
        }

        foreach (Device device in openDevicesCopy)
        {
            if (device.IsOpen == true)
            {
                if (!device.Close())
                {
                    // Errors are joined with CRLF; the result is empty when every close succeeded.
                    closeErrors += device.LastError + "\r\n";
                }
            }
        }
        return closeErrors;
    }

    /// <summary>
    /// Vyhledá zařízení v seznamu všech otevřených podle ID.
    /// </summary>
    /// <param name="id">
    /// ID hledaného MIDI zařízení.
    /// </param>
    /// <returns>
    /// Objekt MIDI zařízení jestliže bylo nalezeno, jinak null.
    /// </returns>
    public static Device GetOpenDeviceById(int id)
    {
        Trace("GetOpenDeviceById");

        lock (openDevices)
        {
            foreach (Device device in openDevices)
            {
                if (device.Id == id)
                {
                    return device;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Seznam všech otevřených MIDI zařízení.
    /// </summary>
    public static System.Collections.Generic.List<Device> OpenDevices
    {
        // Returns the live list itself; callers that enumerate it should lock on it, as this class
        // does.
        get { return openDevices; }
    }

    /// <summary>
    /// Nastavení vlákna pro asynchronní čtení MIDI.
    /// </summary>
    /// <param name="receiveLoopLocker">
    /// Objekt zámku pro threadsafe operace.
    /// </param>
    public void StartReceiveLoop(object receiveLoopLocker)
    {
        Trace("Device MasterMidiKeyboardDialog::StartReceiveLoop");

        // Only one receive thread per device; a second call keeps the first lock object as well.
        if (receiveLoopThread != null)
        {
            return;
        }

        this.receiveLoopLocker = receiveLoopLocker;
        receiveLoopThread = new System.Threading.Thread(ReceiveLoop);
        receiveLoopThread.Start();
    }

    /// <summary>
    /// Ukončení asynchronního vlákna pro čtení MIDI.
    /// </summary>
    public void StopReceiveLoop()
    {
        Trace("Device MasterMidiKeyboardDialog::StopReceiveLoop");

        if (receiveLoopThread == null)
        {
            return;
        }

        // The thread is only told to stop and is not waited for, so handlers may still be called
        // briefly after this returns.
        receiveLoopThread = null;
        receiveLoopLocker = null;
    }

    public bool IsReceive
    {
        get
        {
            return receiveLoopThread != null;
        }
    }

    /// <summary>
    /// Jméno zařízení, které je mu jednoznačně identifikováno ve seznamu všech MIDI zařízení.
    /// </summary>
    public string Name
    {
        get { return deviceStruct.name; }
    }

    /// <summary>
    /// Celé jméno zařízení s determinovaným typem.
    /// </summary>
    public string NameWithType
    {
        get
        {
            return (IsInput ? "I@" : "O@")
                + Def.NameSeparator
                + deviceStruct.name;
        }
    }

    /// <summary>
    /// Jméno poslední chyby, ke které došlo u MIDI prvku.
    /// </summary>
    public string LastError
    {
        get { return lastError; }
    }

    /// <summary>
    /// Celé jméno zařízení s určeným typem a příznakem, jestli existuje HW.
    /// </summary>
    public string NameWithTypeAndStatus
    {
        get
        {
            return (IsInput ? "I@" : "O@")
                + Def.NameSeparator
                + deviceStruct.name
                + Def.NameStatusSeparator
                + (IsConnected ? Def.Connected : Def.Disconnected);
        }
    }

    /// <summary>
    /// ID prvku MIDI.
    /// </summary>
    public int Id
    {
        get { return deviceStruct.id; }
    }

    /// <summary>
    /// ID otevření MIDI zařížení v operačním systému. Pokud není zařízení otevřené, vrátí -1.
    /// </summary>
    public int OpenDeviceId
    {
        get { return deviceStruct.openDeviceId; }
    }

    /// <summary>
    /// Typ MIDI prvu.
    /// </summary>
    public int Type
    {
        get { return deviceStruct.type; }
    }

    /// <summary>
    /// Přízank, jestli jde o vstup MIDI.
    /// </summary>
    public bool IsInput
    {
        get { return deviceStruct.type == DeviceMidiIn; }
    }

    /// <summary>
    /// Přízank, jestli jde o výstup MIDI.
    /// </summary>
    public bool IsOutput
    {
        get { return deviceStruct.type == DeviceMidiOut; }
    }

    /// <summary>
    /// Příznak, jestli je MIDI prvek aktivní (otevřený).
    /// </summary>
    public bool IsOpen
    {
        get { return deviceStruct.isOpen == 1; }
    }

    /// <summary>
    /// Příznak, zda existuje HW otevřeného zařízení (kabel, USB).
    /// </summary>
    /// <remarks>
    /// Ukládané zařízení MIDI si může o jménu uchovat, že je HW, ale nemá fyzickou
    /// existenci. V tomto případě ani nejde o to, co je třeba šetřit, a pokud se 
    /// zařízení najde, test se ukáže kladným, tudíž názvu pak příznak isConnected zmizí.
    /// 
    /// True - pokud existuje fyzický HW, false - pokud nikoliv.
    /// </remarks>
    public bool IsConnected
    {
        get { return deviceStruct.isConnected == 1; }
        set { deviceStruct.isConnected = value ? 1 : 0; }
    }

    private object receiveLoopLocker;

    private System.Threading.Thread receiveLoopThread;

    private Midi.DeviceStruct deviceStruct;

    /// <summary>
    /// Delegát pro volání externí funkce.
    /// </summary>
    public delegate void DReceiveEvent(Event evt);

    private DReceiveEvent receiveEvent;

    public DReceiveEvent ReceiveEvent
    {
        set { receiveEvent = value; }
    }

    /// <summary>
    /// Funkce volaná asynchronně s nápřchozí zprávou stisknutí klávesy.
    /// </summary>
    public DReceiveNoteEvent ReceiveNoteEvent { get; set; }

    /// <summary>
    /// Delegát pro volání externí funkce.
    /// </summary>
    public delegate void DReceiveNoteEvent(NoteEvent note);

    /// <summary>
    /// Funkce volaná asynchronně s příchozí zprávou změny režimu.
    /// </summary>
    public DReceiveControlModeChangeEvent ReceiveControlModeChangeEvent { set; private get; }

    /// <summary>
    /// Delegát pro volání externí funkce.
    /// </summary>
    public delegate void DReceiveControlModeChangeEvent(ControlModeChangeEvent controller);

    /// <summary>
    /// Funkce volaná asynchronně s příchozí zprávou pozice kolečka.
    /// </summary>
    public DReceivePitchBlendEvent ReceivePitchBlendEvent { set; private get; }

    /// <summary>
    /// Delegát pro volání externí funkce.
    /// </summary>
    public delegate void DReceivePitchBlendEvent(PitchBlendEvent pitchBlend);

    /// <summary>
    /// Funkce volaná asynchronně s příchozí zprávou hodinového taktu.
    /// </summary>
    public DReceiveTimeEvent ReceiveTimeEvent { set; private get; }

    /// <summary>
    /// Delegát pro volání externí funkce.
    /// </summary>
    public delegate void DReceiveTimeEvent(TimeEvent time);

    /// <summary>
    /// Funkce volaná asynchro s příchozí zprávou, která je mimo zprávy, na který je nastaven MIDI kontroler.
    /// </summary>
    public DReceiveOtherEvent ReceiveOtherEvent { set; private get; }

    /// <summary>
    /// Delegát pro volání externí funkce.
    /// </summary>
    public delegate void DReceiveOtherEvent(OtherEvent other);

    /// <summary>
    /// True - pokud jsou MIDI zařízení stejná, false - pokud se liší.
    /// </summary>
    public bool IsEqual(Device device)
    {
        if (device == null)
        {
            return false;
        }

        // Equality is by type prefix and name only; id and connection state are ignored.
        return NameWithType == device.NameWithType;
    }

    /// <summary>
    /// Smazání všech ReceiveEvent delegátů.
    /// </summary>
    public void ClearAllEvents()
    {
        Trace("Device ReceiveOtherEvent");

        ReceiveEvent = null;
        ReceiveNoteEvent = null;
        ReceiveControlModeChangeEvent = null;
        ReceivePitchBlendEvent = null;
        ReceiveTimeEvent = null;
        ReceiveOtherEvent = null;
    }
    /// <summary>
    /// Does nothing, so the Trace calls in this class have no effect.
    /// </summary>
    static void Trace(string text)
    {
    }
}
