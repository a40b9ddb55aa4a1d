using ValneVio.Mathematics;
using ValneVio.Xml;
using System.Windows;

/// <summary>
/// One fitting configuration point
/// </summary>
public sealed class LedLine
{
    #region Public methods

    /// <summary>
    /// Constructor
    /// </summary>
    public LedLine()
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="fittingMainPt"> coordinates of fitting's main point </param>
    public LedLine( Point fittingMainPt)
    {
        // The side points start at (0,0) here. They are absolute coordinates, not offsets, so
        // MoveMainPoint moves them along with the main point.
        FittingMainPt = fittingMainPt;
        FittingType = LineCurve.Linear;
        FittingStartPt = new Point( 0, 0 );
        FittingEndPt = new Point( 0, 0 );

    }

    /// <summary>
    /// Default number of LEDs
    /// </summary>
    static int FittingPixelPpDefault = 30;

    /// <summary>
    /// Get the default number of LEDs
    /// </summary>
    /// <returns></returns>
    public static int GetDefaultLedCount()
    {
        return FittingPixelPpDefault;
    }

    /// <summary>
    /// Set the default value 
    /// </summary>
    /// <param name="val"> default value }</param>
    public static void SetDefaultLedCount( int val )
    {
        FittingPixelPpDefault = val;
        // The default LED count is clamped to at least 1.
        MathUtils.PutToRange( ref FittingPixelPpDefault, 1, int.MaxValue );
    }

    /// <summary>
    /// Default value for pixels
    /// </summary>
    static int FittingPixelGapDefault = 20;

    /// <summary>
    /// Get the default pixel diameter
    /// </summary>
    /// <returns></returns>
    public static int GetDefaultPixelDiameter()
    {
        return FittingPixelGapDefault;
    }

    /// <summary>
    /// Set the default value 
    /// </summary>
    /// <param name="val"> default value }</param>
    public static void SetDefaultPixelDiameter( int val )
    {
        FittingPixelGapDefault = val;
        // The default pixel diameter is clamped to at least 1.
        MathUtils.PutToRange( ref FittingPixelGapDefault, 1, int.MaxValue );
    }

    /// <summary>
    /// Default value for gradien
    /// </summary>
    static float FittingGradientDefault = 0.02f;

    /// <summary>
    /// Get the default value for gradient calcuations
    /// </summary>
    /// <returns></returns>
    public static float GetDefaultGradient()
    {
        return FittingGradientDefault;
    }


    /// <summary>
    /// Set a new default value for Gradient calculation
    /// </summary>
    /// <param name="val"></param>
    public static void SetDefaultGradient( float val )
    {
        FittingGradientDefault = val;
        // The default gradient is clamped to the range 0 to 1.
        MathUtils.PutToRange( ref FittingGradientDefault, 0f, 1f );
    }

    /// <summary>
    /// Use this fitting as current point
    /// </summary>
    /// <param name="p"></param>
    public static implicit operator Point( LedLine p )
    {
        return p.GetMainPoint();
    }

    /// <summary>
    /// get the x coordinate
    /// </summary>
    /// <returns></returns>
    public double GetMainX()
    {
        return FittingMainPt.X;
    }

    /// <summary>
    /// get the y coordinate
    /// </summary>
    /// <returns></returns>
    public double GetMainY()
    {
        return FittingMainPt.Y;
    }


    /// <summary>
    /// Get the physical coordinates of fittings main donfiguratino point
    /// </summary>
    /// <returns></returns>
    public Point GetMainPoint()
    {
        return FittingMainPt;
    }

    /// <summary>
    /// Save the value. Delta coordinates of start and end points of fitting
    /// will be updated too
    /// </summary>
    /// <param name="pt"></param>
    public void MoveMainPoint(Point pt)
    {
        // The side points are made relative to the old main point and then re-added to the new
        // one, so a move keeps their offsets. For example, main (10,10) with left (12,10) moved to
        // (0,0) gives left (2,0).
        FittingStartPt.X -= FittingMainPt.X;
        FittingStartPt.Y -= FittingMainPt.Y;
        FittingEndPt.X   -= FittingMainPt.X;
        FittingEndPt.Y   -= FittingMainPt.Y;

        // Update the main point
        FittingMainPt = pt;

        // Correct coordinates for all others points 
        FittingStartPt.X += FittingMainPt.X;
        FittingStartPt.Y += FittingMainPt.Y;
        FittingEndPt.X += FittingMainPt.X;
        FittingEndPt.Y += FittingMainPt.Y;
    }

    /// <summary>
    /// Save the coordinates without deltas 
    /// </summary>
    /// <param name="posXY"></param>
    public void SetMainPointOnly( Point posXY )
    {
        // The side points are not moved here, so their offsets from the main point change.
        FittingMainPt = posXY;
    }

    /// <summary>
    /// Get the left config. point
    /// </summary>
    /// <returns></returns>
    public Point GetLeftPoint()
    {
        return FittingStartPt;
    }

    /// <summary>
    /// Save the coordinates
    /// </summary>
    /// <param name="posXY"></param>
    public void SetLeftPoint( Point posXY )
    {
        FittingStartPt = posXY;
    }


    /// <summary>
    /// Get the right config. point
    /// </summary>
    /// <returns></returns>
    public Point GetRightPoint()
    {
        return FittingEndPt;
    }

    /// <summary>
    /// Save the right coordinates
    /// </summary>
    /// <param name="posXY"></param>
    public void SetRightPoint( Point posXY )
    {
        FittingEndPt = posXY;
    }

    /// <summary>
    /// Get the draw style
    /// </summary>
    /// <returns></returns>
    public LineCurve GetLineType()
    {
        return FittingType;
    }

    /// <summary>
    /// Set the new draw style
    /// </summary>
    /// <param name="style"></param>
    public void SetLineType( LineCurve style )
    {
        FittingType = style;
    }


    /// <summary>
    /// get number of points in fitting
    /// </summary>
    /// <returns></returns>
    public int GetLedCount()
    {
        return FittingPixel;
    }
    /// <summary>
    /// set number of points in fitting
    /// </summary>
    /// <param name="nPixels"></param>
    public void SetLedCount( int nPixels )
    {
        // Unlike the static defaults, the per-line setters are not clamped.
        FittingPixel = nPixels;
    }
    /// <summary>
    /// get diameter of signle point
    /// </summary>
    /// <returns></returns>
    public int GetPixelDiameter()
    {
        return FittingPixelGap;
    }
    /// <summary>
    /// Set diameter of single point
    /// </summary>
    /// <param name="dCm"></param>
    public void SetPixelDiameter( int dCm )
    {
        FittingPixelGap = dCm;
    }


    /// <summary>
    /// Gradient parametr
    /// </summary>
    /// <returns></returns>
    public float GetGradient()
    {
        return FittingGradient;
    }

    /// <summary>
    /// Gradient function
    /// </summary>
    /// <param name="deltaGr"></param>
    public void SetGradient( float deltaGr )
    {
        FittingGradient = deltaGr;
    }

    /// <summary>
    /// Make a copy of this configuration
    /// </summary>
    /// <returns></returns>
    public LedLine Clone()
    {
        // Point is a struct, so the clone holds its own copies of all the coordinates.
        var ret = new LedLine( FittingMainPt )
        {
            FittingStartPt = FittingStartPt,
            FittingEndPt = FittingEndPt,
            FittingType = FittingType,
            FittingPixel = FittingPixel,
            FittingPixelGap = FittingPixelGap,
            FittingGradient = FittingGradient
        };
        return ret;
    }

    /// <summary>
    /// For debugging
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        return FittingMainPt.ToString() + " [" + FittingType.ToString() + "]";
    }

    #endregion

    #region XML Serialization for this class

    /// <summary>
    /// Fitting draw style
    /// </summary>
    [XmlStclSerialized( SaveName = "Type" )]
    private LineCurve FittingType;

    /// <summary>
    /// Main coordinates of current fitting
    /// </summary>
    [XmlStclSerialized( SaveName = "MainPt" )]
    private Point FittingMainPt;

    /// <summary>
    /// For curved fitting this option have member for calculating curveture
    /// </summary>
    [XmlStclSerialized( SaveName = "LeftPt" )]
    private Point FittingStartPt;

    /// <summary>
    /// For curved fitting this option have member for calculating curveture
    /// </summary>
    [XmlStclSerialized( SaveName = "RightPt" )]
    private Point FittingEndPt;

    /// <summary>
    /// New lines take the defaults as they are at construction time. A later change to a default
    /// does not touch existing lines.
    /// </summary>
    [XmlStclSerialized( SaveName = "NumOfLEDs" )] 
    private int FittingPixel = FittingPixelPpDefault;

    /// <summary>
    /// Diamater in pixels
    /// </summary>
    [XmlStclSerialized( SaveName = "PixelDiameter" )]
    private int FittingPixelGap = FittingPixelGapDefault;

    /// <summary>
    /// get the default value for gradient
    /// </summary>
    [XmlStclSerialized( SaveName = "Gradient" )]
    private float FittingGradient = GetDefaultGradient();

    #endregion

    /// <summary>
    /// Shape of the line
    /// </summary>
    public enum LineCurve
    {
        Linear = 0,
        Curved = 1,
    }
}
