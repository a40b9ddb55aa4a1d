/*
 * Holds the workspace's list of banks plus a clipboard scene, and saves and loads the list through
 * the attribute-driven XML serializer. Load empties the list first, so the single default bank
 * created at construction does not survive a load.
 */
using System.Collections.Generic;
using System.Xml;
using Reactivo.Data.Scenes;
using ValneVio;
using ValneVio.Xml;

namespace Reactivo.Data {
  class WEBanks : IWorkspaceElement {
    /// <summary>
    /// Unlike banks, this field carries no XmlStclSerialized attribute.
    /// </summary>
    Scene clipboardScene;
    [XmlStclSerialized(SaveName = "Banks", ChildName = "Bank")]
    List<Bank> banks = new List<Bank>() { new Bank() };
    public WEBanks() {
    }

    public List<Bank> Banks => banks;

    public Bank this[int i] {
      get {
        return banks[i];
      }
      set {
        banks[i] = value;
      }
    }

    /// <summary>
    /// Places this element after WEDevices (1000000) and before WEDevices3RD (1000002) in the
    /// workspace order.
    /// </summary>
    public int SaveOrder => 1000001;
    public Scene ClipboardScene {
      get { return clipboardScene; }
      set { clipboardScene = value; }
    }
    public void Clear() {
      // Each bank is cleared before the list itself is emptied.
      banks.ForEach(b => b.Clear());
      banks.Clear();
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
      Clear();
      XmlLoadObject.Load(this, xlf, parent);
    }

    public void InitAfterLoad() {
    }
  }
}
