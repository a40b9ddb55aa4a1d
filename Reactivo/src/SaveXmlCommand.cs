using System.Xml;
using ValneVio.SystemUtils;
using ValneVio.Xml;

/// <summary>
/// Saves the workspace under the root LoadWorkspaceFileCommand reads into the given file and logs an error when the file
/// cannot be opened.
/// </summary>
internal sealed class SaveXmlCommand : CommandBase
{
    private string fileName;

    public SaveXmlCommand(string b)
    {
        fileName = b;
    }

    public override void Execute()
    {
        EZLogger.LogFunctionNameInfo();
        EZLogger.Info(this.fileName);
        XmlSaveFile b = new XmlSaveFile();
        if (!b.Init(StringTable.hr(1176690925), out XmlElement c, this.fileName, null))
        {
            EZLogger.Error("Error while saving configs to " + this.fileName);
            return;
        }
        XmlElement d = b.XmlDoc.CreateElement(StringTable.hr(1176690881));
        AppServices.GetWorkspace().Save(b, d);
        c.AppendChild(d);
        b.Close();
    }
}
