namespace ValneVio.Tutorials
{
    /// <summary>
    /// Element and attribute names of the tutorial library XML.
    /// </summary>
    internal static class MT
    {
        internal const string Soltetix_TutorialLibrary = "TutorialLibrary";
        internal const string Soltetix_TutorialLibrary_OnlineLink = "OnlineLink";
        internal const string Soltetix_TutorialLibrary_Tutorial = "Tutorial";
        internal const string Soltetix_TutorialLibrary_Name = "Name";
        internal const string Soltetix_TutorialLibrary_Link = "Link";
        internal const string Soltetix_TutorialLibrary_Duration = "Duration";
        internal const string Soltetix_TutorialLibrary_Category = "Category";
        internal const string Soltetix_TutorialLibrary_Description = "Description";
    }
}
