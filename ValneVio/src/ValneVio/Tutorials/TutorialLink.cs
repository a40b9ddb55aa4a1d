/*
 * Plain holder for one tutorial link's display name and address, filled by Tutorial.Load.
 */
namespace ValneVio.Tutorials
{
    public class TutorialLink
    {
        private string name;
        private string link;

        public TutorialLink()
        {
        }

        public string Name { get => name; set => name = value; }
        public string Link { get => link; set => link = value; }
    }
}
