using ValneVio.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ValneVio.MIDI;

/// <summary>
/// Všechny typy událostí, ke kterým může docházet.
/// </summary>
public class Event
{
    public Event(Device device)
    {
        Device = device;
    }

    /// <summary>
    /// Typ události.
    /// </summary>
    protected EventType type;

    /// <summary>
    /// Ekvivalent vlastnosti Type. Viz dokuementace u Type.
    /// </summary>
    public EventType Type
    {
        get { return type; }
    }

    /// <summary>
    /// Dočča MIDI, přijímačem události.
    /// </summary>
    protected Device device;

    /// <summary>
    /// Nastavení MIDI zařízení, vstupní nebo výstupní podle src (zdrojového) type.
    /// </summary>
    public Device Device
    {
        get { return device; }
        set
        {
            device = value;
            if (device != null)
            {
                // The remembered name survives setting Device to null, so a later Save still
                // writes it.
                desiredDeviceName = device.Name;
            }
        }
    }

    /// <summary>
    /// Pokud chybí MIDI zařízení v momentě načítání, připraví si toto jméno pro pozdější
    /// nalezení zařízení s tímto jménem.
    /// </summary>
    private string desiredDeviceName;

    public string DesiredDeviceName
    {
        get { return desiredDeviceName; }
    }

    /// <summary>
    /// Jméno dočasného vstupního MIDI zařízení.
    /// </summary>
    public override string ToString()
    {

        if (device == null)
        {
            return "--";
        }

        return "--" + device.Id;

    }

    /// <summary>
    /// Test shody dvou událostí.
    /// </summary>
    /// <param name="evt">
    /// Událost k porovnání.
    /// </param>
    /// <returns>
    /// True - pokud se události shodují, false - pokud se liší.
    /// </returns>
    public virtual bool IsEqual(Event evt)
    {
        // Testujeme shodu typů.
        //
        if (GetType() != evt.GetType())
        {
            return false;
        }

        // Testujeme shodu vstupních MIDI zařízení.
        //
        if (this.Device == null && evt.Device == null)
        {
            // Obě události jsou bez zařízení, považujeme je za shodné.
            //
            return true;
        }

        // When this event has no device but the other one does, the result is false; the reverse
        // case depends on Device.IsEqual, which returns false for null.
        if (this.Device != null && this.Device.IsEqual(evt.Device) == true)
        {
            // Zdrojová MIDI zařízení obou událostí se shodují.
            //
            return true;
        }

        return false;
    }

    /// <summary>
    /// Identita událostí, kvůli akcím, kdy se jedna událost má
    /// měnit na jinou.
    /// </summary>
    /// <param name="evt"></param>
    /// <returns></returns>
    public virtual bool IsEqualIdentity(Event evt)
    {
        // Testujeme shodu typů.
        //
        if (GetType() != evt.GetType())
        {
            return false;
        }

        // Testujeme shodu vstupních MIDI zařízení.
        //
        if (this.Device == null && evt.Device == null)
        {
            // Obě události jsou bez zařízení, považujeme je za shodné.
            //
            return true;
        }

        if (this.Device != null && this.Device.IsEqual(evt.Device) == true)
        {
            // Zdrojová MIDI zařízení obou událostí se shodují.
            //
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uložení do XML dokumentu zděděné události.
    /// </summary>
    /// <param name="doc">
    /// Cílový XML dokument, nutný pro inicializaci XML elementu.
    /// </param>
    /// <param name="parent">
    /// Rodičovský XML element.
    /// </param>
    /// <remarks>
    /// Zde se ukládá pouze jméno MIDI zařízení události.
    /// </remarks>
    /// <remarks>
    /// Zděděné přepíše zděděné, nemá-li to být uskutečněno, je nutné nedat žádný kód do zděděného modulu.
    /// </remarks>
    public virtual void Save(XmlDocument doc, XmlElement parent)
    {
        // A device that is set takes precedence over a name loaded earlier, so the saved name
        // matches the current device.
        if (device != null)
        {
            desiredDeviceName = device.Name;
        }
        XmlUtils.AppendElement(doc, parent, "DeviceName", desiredDeviceName);
    }

    /// <summary>
    /// Načtení XML elementu.
    /// </summary>
    /// <param name="parent">
    /// Zdrojový rodičovský XML element.
    /// </param>
    /// <returns>
    /// True - pokud došlo k načtení bez chyby, false - pokud došlo k chybě.
    /// </returns>
    /// <remarks>
    /// Zde se načítá pouze jméno MIDI zařízení a podle něj se vyhledá zařízení.
    /// </remarks>
    /// <remarks>
    /// Zděděné přepíše zděděné, pokud to není žádoucí, nedá se do zděděného žádný
    /// kód.
    /// </remarks>
    public virtual bool Load(XmlNode parent, List<Device> midiDevices)
    {
        bool loaded = false;

        foreach (XmlNode actNode in parent.ChildNodes)
        {
            if (XmlUtils.TryToLoadString(actNode, "DeviceName", ref desiredDeviceName))
            {
                loaded = true;

                Device deviceToSet = null;

                // Vyhledání MIDI zařízení podle načteného jména.
                List<Device> device = midiDevices.Where(midiDevice => midiDevice.Name == desiredDeviceName).ToList();
                if (device.Count > 0)
                {
                    deviceToSet = device[0];
                }
                Device = deviceToSet;
            }
        }

        return loaded;
    }
}
