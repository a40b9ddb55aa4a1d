/*
 * Keeps the workspace's device list and hands saving and loading to the attribute-driven XML
 * serializer, each device stored under a "Device" element. Unlike WEBanks, Load does not clear the
 * list itself; the interface expects Clear to be called before loading.
 */
using ValneVio;
using ValneVio.Xml;
using Reactivo.Data;
using System.Collections.Generic;
using System.Xml;
using Reactivo.Data.Devices;

namespace Reactivo.Data {
  /// <summary>
  /// Workspace element : Devices. SaveOrder = 1000000.
  /// </summary>
  class WEDevices : IWorkspaceElement {
    [XmlStclSerialized(SaveName = "Device")]
    List<ReactivoDevice> devices = new List<ReactivoDevice>();

    public WEDevices() {
    }

    /// <summary>
    /// The setter replaces the whole list object, so code still holding the old list no longer sees
    /// the element's contents.
    /// </summary>
    internal List<ReactivoDevice> Devices { get => devices; set => devices = value;
    }

    /// <summary>
    /// Lowest SaveOrder of the device and bank elements, so its node is written before WEBanks and
    /// WEDevices3RD.
    /// </summary>
    public int SaveOrder => 1000000;
    public void Clear() {
      Devices.Clear();
    }

    public void Preclear() {
    }

    public void ProgramClosed() {
    }

    public void ProgramStarted() {
    }

    public void Save(XmlSaveFile xsf, XmlElement parent) {
      XmlSaveObject.Save(this, xsf, parent);
    }

    public void Load(XmlLoadFile xlf, XmlNode parent) {
      XmlLoadObject.Load(this, xlf, parent);
    }

    public void InitAfterLoad() {
    }
  }
}
