namespace ValneVio.Xml
{
    /// <summary>Called by XmlLoadObject.Load before any field is loaded.</summary>
    public interface IXmlLoadObjectInitBefore
    {
        void InitBeforeLoad();
    }

    /// <summary>Called by XmlLoadObject.Load after all fields; its result becomes the load result.</summary>
    public interface IXmlLoadObjectInitAfter
    {
        bool InitAfterLoad();
    }
}
