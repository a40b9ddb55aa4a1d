/*
 * Hands out curve IDs and, after a workspace load, resumes numbering past every curve ID found in
 * both device lists. Nothing is written on save; the counter is rebuilt from WEDevices and
 * WEDevices3RD in InitAfterLoad, which Workspace calls only after every element has loaded.
 */
using ValneVio;
using ValneVio.Xml;
using System.Collections.Generic;
using System.Xml;
using Reactivo.Data.Devices;

namespace Reactivo.Data {
  class WESettings : IWorkspaceElement {
    uint nextCurveID = 1;
    public WESettings() {
    }

    /// <summary>
    /// Each read returns the current value and advances it, so reading the property consumes an ID;
    /// with nextCurveID at 8, two reads give 8 and then 9.
    /// </summary>
    public uint NextCurveID => nextCurveID++; 
    public int SaveOrder => 1000;

    public void Clear() {
      nextCurveID = 1;
    }

    public void Preclear() {
    }

    public void ProgramClosed() {
    }

    public void ProgramStarted() {
    }

    public void Load(XmlLoadFile xlf, XmlNode parent) {
      // Resets the counter to 1; the real value is set later in InitAfterLoad.
      Clear();
    }

    public void Save(XmlSaveFile xsf, XmlElement parent) {
    }

    public void InitAfterLoad() {
      WEDevices devs = AppServices.GetWorkspace().GetElem<WEDevices>();
      // With no curves in either list this stays 0, so numbering restarts at 1.
      uint maxElementID = 0;
      foreach (ReactivoDevice device in devs.Devices) {
        foreach (BezierCurve curve in device.BG.GetStrokes()) {
          if (curve.GetOrAssignCurveId() > maxElementID)
            maxElementID = curve.GetOrAssignCurveId();
        }
      }
      IEnumerable<IDevice3RD> ieDevices = AppServices.GetWorkspace().GetElem<WEDevices3RD>().Devices;
      foreach (IDevice3RD device in ieDevices) {
        List<uint> deviceElementIDs = device.GetCurveIDs();
        foreach (uint f_ElementId in deviceElementIDs) {
          if (f_ElementId > maxElementID)
            maxElementID = f_ElementId;
        }
      }
      // Example: curve IDs 3, 7 and 5 found across both lists give nextCurveID 8.
      nextCurveID = maxElementID + 1;
    }
  }
}
