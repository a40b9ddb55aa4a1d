namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// Raised by an HSV control when the user picks a new hue, saturation or value (each 0..1).
    /// </summary>
    public delegate void DSomeHSVChanged(double h, double s, double v);
}

namespace ValneVio.WPF.GUI.ColorControls
{
    /// <summary>
    /// A control that shows a colour given as hue, saturation and value (each 0..1).
    /// </summary>
    public interface HSVAbstract
    {
        void SetHSV(double h, double s, double v);
    }
}
