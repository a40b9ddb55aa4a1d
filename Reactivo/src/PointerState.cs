/// <summary>
/// Plain holder for the pointer position, the pressed state and the Control, Alt and Shift states,
/// filled by the caller and read by tools. PathEditTool ignores the wheel when any modifier is set,
/// and hit tests use the position; there is no logic beyond the accessors.
/// </summary>
public sealed class PointerState
{
    private System.Windows.Point position;

    private bool pressed;

    private bool controlPressed;

    private bool altPressed;
    private bool shiftPressed;

    public PointerState()
    {
    }

    public System.Windows.Point GetPosition()
    {
        return position;
    }

    public void SetPosition(System.Windows.Point value)
    {
        position = value;
    }

    public bool GetPressed()
    {
        return pressed;
    }

    public void SetPressed(bool value)
    {
        pressed = value;
    }

    public bool GetControlPressed()
    {
        return controlPressed;
    }

    public void SetControlPressed(bool value)
    {
        controlPressed = value;
    }

    public bool GetAltPressed()
    {
        return altPressed;
    }

    public void SetAltPressed(bool value)
    {
        altPressed = value;
    }

    public bool GetShiftPressed()
    {
        return shiftPressed;
    }

    public void SetShiftPressed(bool value)
    {
        shiftPressed = value;
    }
}
