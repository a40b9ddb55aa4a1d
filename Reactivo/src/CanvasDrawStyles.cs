/// <summary>
/// Draw settings for this viewer
/// </summary>
public sealed class CanvasDrawStyles : ValneVio.Editor.DrawSettings
{
    /// <summary>
    /// Default brush for drawing LEDs without color
    /// </summary>
    private System.Windows.Media.Brush noColorLedBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(128, 128, 128, 128));
    private System.Windows.Media.Brush noColorBrushPreview = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(128, 128, 128, 128));

    /// <summary>
    /// Selected edge
    /// </summary>
    private System.Windows.Media.Pen selectedEdgePen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.SkyBlue), 0);

	/// <summary>
	/// Brush for unselected edges
	/// </summary>
    private System.Windows.Media.Pen UnselectedEdgePen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(128, 128, 128, 128)), 0);


    /// <summary>
    /// Pen for drawing rubber band
    /// </summary>
    private System.Windows.Media.Pen pen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Violet), 0);
	/// <summary>
	/// Canvas edge pen
	/// </summary>
	private System.Windows.Media.Pen canvasEdgePen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 0, 128)), 0);
	/// <summary>
	/// Selection rectangle pen
	/// </summary>
	private System.Windows.Media.Pen selectedRectanglePen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 128, 128)), 0);
    /// <summary>
    /// Brush for drawing equal lengths tag
    /// </summary>
    private System.Windows.Media.Brush equalLengthsTagBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Violet);
    /// <summary>
    /// Brush for drawing black level text
    /// </summary>
    private System.Windows.Media.Brush blackLevelBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 100, 100, 255));
    /// <summary>
    /// Brush for drawing black level tag side text
    /// </summary>
    private System.Windows.Media.Brush blackLevelSideBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 100, 100));
    /// <summary>
    /// Brush for drawing point selection tag
    /// </summary>
    private System.Windows.Media.Brush pointSelectionbrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightBlue);
    /// <summary>
    /// PEN for drawing edge lengths
    /// </summary>
    private System.Windows.Media.Pen edgeLengthPen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightBlue), 0);
    /// <summary>
    /// Pen for drawing vertical and horizontal divider
    /// </summary>
    private System.Windows.Media.Pen verHorLinePen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(200, 255, 128, 128)), 0);
    /// <summary>
    /// Curve edge pen
    /// </summary>
    private System.Windows.Media.Pen curveEdgePen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(150, 255, 128, 200)), 0);
    /// <summary>
    /// Brush for displaying control point index
    /// </summary>
    private System.Windows.Media.Brush checkPointIndexBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 128, 200));
    /// <summary>
    /// Brush for drawing selected LED
    /// </summary>
    private System.Windows.Media.Brush selectedLedBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(192, 255, 255, 255));
    /// <summary>
    /// Brush for drawing unselected LED
    /// </summary>
    private System.Windows.Media.Brush unselectedLedBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(128, 255, 255, 255));
    /// <summary>
    /// LED edge brush
    /// </summary>
    private System.Windows.Media.Brush ledEdgeBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(128, 0, 0, 0));
    /// <summary>
    /// Thickness of the pens in pixels
    /// </summary>
    private double penThickness = 2;
    /// <summary>
    /// Thickness of the thin pens in pixels
    /// </summary>
    private double thinPenThickness = 1;

    /// <summary>
    /// Pixel size
    /// </summary>
    public override double PixelSize { get; set; } = 0.01;

    /// <summary>
    /// Sky blue pen with thickness set
    /// </summary>
    public System.Windows.Media.Pen GetSkyBluePen()
    {
        // Thickness is stored in pixels and scaled on every get; with 2 px and PixelSize 0.01 this
        // gives 0.02.
        selectedEdgePen.Thickness = penThickness * PixelSize;
        return selectedEdgePen;
    }

    public void SetSkyBluePen(System.Windows.Media.Pen value)
    {
        selectedEdgePen = value;
    }

    /// <summary>
    /// Violet pen with thickness set
    /// </summary>
    public System.Windows.Media.Pen GetVioletPen()
    {
        pen.Thickness = penThickness * PixelSize;
        return pen;
    }

    public void SetVioletPen(System.Windows.Media.Pen value)
    {
        pen = value;
    }

    /// <summary>
    /// Canvas edge pen with thickness set
    /// </summary>
    public System.Windows.Media.Pen GetAccentPen()
    {
        canvasEdgePen.Thickness = penThickness * PixelSize;
        return canvasEdgePen;
    }

    public void SetAccentPen(System.Windows.Media.Pen value)
    {
        canvasEdgePen = value;
    }

    /// <summary>
    /// Selection rectangle pen with thickness set
    /// </summary>
    public System.Windows.Media.Pen GetHighlightPen()
    {
        selectedRectanglePen.Thickness = penThickness * PixelSize;
        return selectedRectanglePen;
    }

    public void SetHighlightPen(System.Windows.Media.Pen value)
    {
        selectedRectanglePen = value;
    }

    /// <summary>
    /// Pen for unselected edges with thickness set
    /// </summary>
    public System.Windows.Media.Pen GetOutlinePen()
    {
        UnselectedEdgePen.Thickness = penThickness * PixelSize;
        return UnselectedEdgePen;
    }

    public void SetOutlinePen(System.Windows.Media.Pen value)
    {
        UnselectedEdgePen = value;
    }

    /// <summary>
    /// Pen for drawing vertical and horizontal line
    /// </summary>
    public System.Windows.Media.Pen GetSoftPinkPen()
    {
        // One pixel thick, with no penThickness factor.
        verHorLinePen.Thickness = PixelSize;
        return verHorLinePen;
    }

    public void SetSoftPinkPen(System.Windows.Media.Pen value)
    {
        verHorLinePen = value;
    }

    /// <summary>
    /// Size of the vertex
    /// </summary>
    public double GetHandleSize()
    {
        return 6 * PixelSize;
    }

    public System.Windows.Media.Brush GetBlueBrush()
    {
        return blackLevelBrush;
    }

    public void SetBlueBrush(System.Windows.Media.Brush value)
    {
        blackLevelBrush = value;
    }

    public System.Windows.Media.Brush GetRedBrush()
    {
        return blackLevelSideBrush;
    }

    public void SetRedBrush(System.Windows.Media.Brush value)
    {
        blackLevelSideBrush = value;
    }

    public System.Windows.Media.Brush GetLightBlueBrush()
    {
        return pointSelectionbrush;
    }

    public void SetLightBlueBrush(System.Windows.Media.Brush value)
    {
        pointSelectionbrush = value;
    }

    public System.Windows.Media.Brush GetVioletBrush()
    {
        return equalLengthsTagBrush;
    }

    public void SetVioletBrush(System.Windows.Media.Brush value)
    {
        equalLengthsTagBrush = value;
    }

    public System.Windows.Media.Brush GetWhiteBrush()
    {
        return selectedLedBrush;
    }

    public void SetWhiteBrush(System.Windows.Media.Brush value)
    {
        selectedLedBrush = value;
    }

    public System.Windows.Media.Brush GetSelectionFillBrush()
    {
        return noColorLedBrush;
    }

    public void SetSelectionFillBrush(System.Windows.Media.Brush value)
    {
        noColorLedBrush = value;
    }

    public System.Windows.Media.Brush GetSelectionStrokeBrush()
    {
        return noColorBrushPreview;
    }

    public void SetSelectionStrokeBrush(System.Windows.Media.Brush value)
    {
        noColorBrushPreview = value;
    }

    /// <summary>
    /// Size of the large handle
    /// </summary>
    public double GetLargeHandleSize()
    {
        return 20 * PixelSize;
    }

    /// <summary>
    /// Pen for drawing edge lengths with thickness set
    /// </summary>
    public System.Windows.Media.Pen GetLightBluePen()
    {
        edgeLengthPen.Thickness = thinPenThickness * PixelSize;
        return edgeLengthPen;
    }

    public void SetLightBluePen(System.Windows.Media.Pen value)
    {
        edgeLengthPen = value;
    }

    /// <summary>
    /// Size of one pixel of the primary screen
    /// </summary>
    /// <returns>Size of one pixel of the primary screen</returns>
    public double GetPrimaryScreenPixelSize()
	{
		// Returns 1 over the longer side of the primary screen; 1920x1080 gives 1/1920. With no
		// primary screen it returns 1.
		foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
		{
			if (screen.Primary)
			{
				System.Drawing.Rectangle bounds = screen.Bounds;
				if (bounds.Width > bounds.Height)
				{
					return 1 / (double)bounds.Width;
				}
				else
				{
					// The float cast leaves slightly less precision than the width branch.
					return 1 / (float)bounds.Height;
				}
			}
		}

        return 1;
    }

    /// <summary>
    /// Text offset to the canvas
    /// </summary>
    /// <returns>Text offset</returns>
    public double GetSnapSize()
	{
		return PixelSize * 8;
	}

    /// <summary>
    /// Size of the small handle
    /// </summary>
    public double GetSmallHandleSize()
    {
        return PixelSize * 3;
    }

    public void SetMagentaPen(System.Windows.Media.Pen value)
    {
        curveEdgePen = value;
    }

    /// <summary>
    /// Pen for drawing edges between points
    /// </summary>
    public System.Windows.Media.Pen GetMagentaPen()
    {
        curveEdgePen.Thickness = 3 * this.PixelSize;
        return curveEdgePen;
    }

    /// <summary>
    /// Brush for displaying point index
    /// </summary>
    public System.Windows.Media.Brush GetPinkBrush()
    {
        return checkPointIndexBrush;
    }

    public void SetPinkBrush(System.Windows.Media.Brush value)
    {
        checkPointIndexBrush = value;
    }

    public System.Windows.Media.Brush GetFaintWhiteBrush()
    {
        return unselectedLedBrush;
    }

    public void SetFaintWhiteBrush(System.Windows.Media.Brush value)
    {
        unselectedLedBrush = value;
    }

    public System.Windows.Media.Brush GetShadowBrush()
    {
        return ledEdgeBrush;
    }

    public void SetShadowBrush(System.Windows.Media.Brush value)
    {
        ledEdgeBrush = value;
    }

    public double ToPixels(double size)
    {
        return PixelSize * size;
    }

    /// <summary>
    /// ToDevice and FromDevice are inverses; with PixelSize 0.01, 0.05 becomes 5 and back.
    /// </summary>
    public override double ToDevice(double value)
    {
        return value / PixelSize;
    }

    public override double FromDevice(double value)
    {
        return value * PixelSize;
    }

    /// <summary>
    /// Gets a point to device space
    /// </summary>
    /// <param name="input">Input</param>
    /// <returns>Converted point</returns>
    public System.Windows.Point ToDevicePoint(System.Windows.Point input)
    {
        return new System.Windows.Point(ToDevice(input.X), ToDevice(input.Y));
    }

    /// <summary>
    /// Gets a point from device space to view space
    /// </summary>
    /// <param name="input">Input</param>
    /// <returns>Converted point</returns>
    public System.Windows.Point FromDevicePoint(System.Windows.Point input)
    {
        return new System.Windows.Point(FromDevice(input.X), FromDevice(input.Y));
    }
}
