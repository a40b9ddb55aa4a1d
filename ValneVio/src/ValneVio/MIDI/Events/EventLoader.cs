using ValneVio.Xml;
using System.Collections.Generic;
using System.Xml;

namespace ValneVio.MIDI.Events;

/// <summary>
/// Statická třída MIDI událostí.
/// </summary>
public static class EventLoader
{
    /// <summary>
    /// Uložení MIDI události (včetně MIDI události). Není uložena možnost jejího 
    /// vyvolání pomocí akce.
    /// </summary>
    public static void Save(XmlDocument doc, XmlElement parent, Event me)
    {
        // The numeric type is written as an attribute of the parent element, and LoadEvent reads
        // it from there to choose which class to create.
        XmlUtils.AppendAttribute(doc, parent, "Type", ((int)me.Type).ToString());

        me.Save(doc, parent);
    }

    /// <summary>
    /// Načtení MIDI události.
    /// </summary>
    /// <param name="parent">
    /// Zdrojový XML element.
    /// </param>
    /// <param name="loadedEvent">
    /// Cílová načtená MIDI událost.
    /// </param>
    /// <returns>
    /// True - pokud načtení proběhlo bez chyby, false - pokud došlo k chybě.
    /// </returns>
    public static bool LoadEvent(XmlNode parent, List<Device> midiDevices, out Event loadedEvent)
    {
        loadedEvent = null;

        // Načtem si zakódovaný typ události, kvůli zajištění správnosti jejího načtení.
        //
        if (!XmlUtils.GetNodeAttribute(parent, "Type", out string eventType))
        {
            return false;
        }

        // Uděláme si převod na celé číslo, kvůli použití ve switch.
        //
        if (!int.TryParse(eventType, out int intEventType))
        {
            return false;
        }

        // Typ události nesmí být 0 (neinicializovaná hodnota) ani mimo rozsah výčtu.
        //
        if (intEventType == 0 ||
            intEventType >= System.Enum.GetValues(typeof(EventType)).Length)
        {
            return false;
        }

        // CreateEvent returns null for a type it does not handle, and the Load call below would
        // then throw.
        loadedEvent = CreateEvent((EventType)intEventType);

        if (loadedEvent.Load(parent, midiDevices) == false)
        {
            loadedEvent = null;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Vytvoření spropávného objektu MIDI události podle zadaného typu.
    /// </summary>
    /// <param name="et">
    /// Typ vytvářené události.
    /// </param>
    /// <returns>
    /// Vytvořená MIDI událost podle zadaného typu.
    /// </returns>
    public static Event CreateEvent(EventType et)
    {
        if (et == EventType.Note)
        {
            return new NoteEvent(null);
        }
        else if (et == EventType.ControlModeChange)
        {
            return new ControlModeChangeEvent(null);
        }
        else if (et == EventType.PitchBlend)
        {
            return new PitchBlendEvent(null);
        }
        else if (et == EventType.Time)
        {
            return new TimeEvent(null);
        }
        else if (et == EventType.Other)
        {
            return new OtherEvent(null);
        }
        return null;
    }
}
