/*
 * Builds one instance of each type that InheritedFinder reports as implementing IWorkspaceElement
 * in this assembly, keeps them sorted by SaveOrder and drives their lifecycle. Save writes one
 * child element per instance, named after its class; Load routes each child node back to the
 * instance with that class name and, once every node is processed, calls InitAfterLoad on all
 * instances, so setup that spans elements, such as WESettings reading the device lists, sees fully
 * loaded data.
 */
using ValneVio;
using ValneVio.SystemUtils;
using ValneVio.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;


namespace Reactivo.Data {
  interface IWorkspaceElement {
    void Load(XmlLoadFile xlf, XmlNode parent);
    void Save(XmlSaveFile xsf, XmlElement parent);
    // Clear before loading.
    void Clear();
    // Init after load.
    void InitAfterLoad();
    void Preclear();
    void ProgramClosed();
    void ProgramStarted();

    /// <summary>
    /// Also sets the order of ProgramStarted, Clear and InitAfterLoad calls, because Workspace
    /// keeps its list sorted by this value.
    /// </summary>
    int SaveOrder { get; } // Defines the save order in the file.
  }

  /// <summary>
  /// A container for the rest of data that is not saved or loaded via the Program.
  /// </summary>
  class Workspace {
    List<IWorkspaceElement> wspElems = new List<IWorkspaceElement>();

    public Workspace() {
      Type[] f_type = VelveZo.SystemUtils.InheritedFinder.FindInheritedFromInterface(typeof(IWorkspaceElement), Assembly.GetExecutingAssembly());
      EZLogger.Info(string.Format("I found {0} types.", f_type.Length));
      for (int i = 0; i < f_type.Length; i++) {
        EZLogger.Info("Name:" + f_type[i].AssemblyQualifiedName);
        // Each implementing type needs a public parameterless constructor, or CreateInstance
        // throws and the workspace is not built.
        IWorkspaceElement wse = (IWorkspaceElement)Activator.CreateInstance(f_type[i]);
        wspElems.Add(wse);
      }
      // OrderBy is stable, so elements with equal SaveOrder keep their discovery order.
      wspElems = wspElems.OrderBy(we => we.SaveOrder).ToList<IWorkspaceElement>();
      // Fill Program Started.
      foreach (var elem in wspElems) {
        elem.ProgramStarted();
      }
      EZLogger.Info("Done filling workspace");
    }

    public bool WorkspaceHasChanged { get; set; }

    public T GetElem<T>() where T:IWorkspaceElement{
      // Matches the exact runtime type, so an instance of a subclass of T is not returned; First
      // throws InvalidOperationException when nothing matches.
      return (T)wspElems.First(x => x.GetType() == typeof(T));
    }
    public void Clear() {
      wspElems.ForEach(we => we.Clear());
    }
    public void Save(XmlSaveFile xsf, XmlElement parent) {
      foreach (IWorkspaceElement wse in wspElems) {
        // The element name is the class's short name, which Load uses to find the instance again;
        // renaming a class leaves its saved node unmatched.
        XmlElement element = xsf.XmlDoc.CreateElement(wse.GetType().Name);
        wse.Save(xsf, element);
        parent.AppendChild(element);
      }
    }
    public void Load(XmlLoadFile xlf, XmlNode parent) {
      foreach (XmlNode node in parent.ChildNodes) {
        // Find the correct object.
        IWorkspaceElement wse = wspElems.FirstOrDefault(x => x.GetType().Name == node.Name);
        // Nodes with no matching class are skipped, and elements with no node in the file are not
        // loaded at all.
        if (wse != null) {
          wse.Load(xlf, node);
        }
      }
      // Runs only after every node is loaded, so each element can read the loaded state of the
      // others.
      wspElems.ForEach(we => we.InitAfterLoad());
    }
  }
}
