namespace ValneVio.Editor
{
    using System.Windows;

    /// <summary>
    /// Draw settings for use for drawing
    /// </summary>
    public abstract class DrawSettings
    {
        #region Margins
        /// <summary>
        /// Margins
        /// </summary>
        private Thickness margins;

        /// <summary>
        /// Margins
        /// </summary>
        public Thickness Margins
        {
            get
            {
                return margins;
            }
            set
            {
                margins = value;
            }
        }

        /// <summary>
        /// Convert point to margins
        /// </summary>
        /// <param name="point"></param>
        public void ParseToMargins(
            ref Point point)
        {
            // Check X
            if (point.X < Margins.Left)
                point.X = Margins.Left;
            // Clamps the point into the Left..Right and Top..Bottom box. If Right is less than
            // Left, the Right check runs last and wins.
            if (Margins.Right < point.X)
                point.X = Margins.Right;

            // Check Y
            if (point.Y < Margins.Top)
                point.Y = Margins.Top;
            if (Margins.Bottom < point.Y)
                point.Y = Margins.Bottom;
        }
        #endregion Margins

        #region PixelSize
        /// <summary>
        /// PixelSize
        /// </summary>
        abstract public double PixelSize
        {
            get;
            set;
        }
        #endregion PixelSize

        #region Size conversion functions
        /// <summary>
        /// Delivers size in device coordinates
        /// </summary>
        /// <param name="x">size in axis coordinates</param>
        /// <returns>size in device coordinates</returns>
        public abstract double ToDevice(double x);

        /// <summary>
        /// Delivers size in axis coordinates
        /// </summary>
        /// <param name="x">size in device coordinates</param>
        /// <returns>size in axis coordinates</returns>
        public abstract double FromDevice(double x);
        #endregion Size conversion functions

        /// <summary>
        /// Constructor
        /// </summary>
        public DrawSettings()
        {
            // The default box is the unit square, from (0,0) to (1,1).
            Margins = new Thickness()
            {
                Left = 0,
                Top = 0,
                Right = 1,
                Bottom = 1
            };
        }
    }
}
