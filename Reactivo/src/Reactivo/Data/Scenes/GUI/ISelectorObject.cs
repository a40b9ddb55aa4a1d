
/*
 * Contract for a drawable selector with a SegmentAddress and a point-distance query.
 */
namespace Reactivo.Data.Scenes.GUI
{
    public interface ISelectorObject
    {
        SegmentAddress SA { get; set; }

        void Draw(SelectorDrawSettings sds);

        double DistanceFromPoint(System.Windows.Point p);
    }
}
