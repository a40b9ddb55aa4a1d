/*
 * Same pattern as WEDevices for devices typed by the IDevice3RD interface: the list is serialized
 * under "Device" elements and comes after WEDevices and WEBanks in the workspace order. WESettings
 * reads this list after a load to find the highest curve ID in use.
 */
using ValneVio;
using ValneVio.Xml;
using Reactivo.Data;
using System.Collections.Generic;
using System.Xml;
using Reactivo.Data.Devices;

namespace Reactivo.Data {
  /// <summary>
  /// Workspace element : Devices. SaveOrder = 1000002.
  /// </summary>
  class WEDevices3RD : IWorkspaceElement {
    [XmlStclSerialized(SaveName = "Device")]
    List<IDevice3RD> devices = new List<IDevice3RD>();

    public WEDevices3RD() {
    }

    public int SaveOrder => 1000002;
    /// <summary>
    /// Read-only property over the live list; callers may add or remove items but cannot replace
    /// the list.
    /// </summary>
    internal List<IDevice3RD> Devices => devices;

    public void Clear() {
      devices.Clear();
    }

    public void InitAfterLoad() {
    }

    public void Preclear() {
    }

    public void ProgramClosed() {
    }

    public void ProgramStarted() {
    }

    public void Load(XmlLoadFile xlf, XmlNode parent) {
      XmlLoadObject.Load(this, xlf, parent);
    }

    public void Save(XmlSaveFile xsf, XmlElement parent) {
      XmlSaveObject.Save(this, xsf, parent);
    }
  }
}
