/*
 * Contract for workspace elements: a SaveOrder, XML save and load, and hooks for program start,
 * clearing, after-load initialisation and close.
 */
using Reactivo.Common.WorkspaceFolders;
using ValneVio.Xml;
using System.Xml;

namespace Reactivo.Data
{
    interface IWorkspaceElement
    {
        int SaveOrder { get; }

        void ProgramStarted();
        void Preclear();

        void Clear();

        void Save(XmlSaveFile xsf, XmlElement parent);
        void Load(XmlLoadFile xlf, XmlNode parent);

        void InitAfterLoad();

        void ProgramClosed();
    }
}
