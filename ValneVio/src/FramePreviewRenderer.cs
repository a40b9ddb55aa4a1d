/*
 * Renders one RGBW frame into a private bitmap that the caller fetches with GetBitmap. Render
 * clears the canvas to black and then takes one of two paths. Without an Ethernet layout it draws
 * a list of every distributor and strip, one pixel column per LED. With a layout it places each
 * LED at its mapped point inside a centred square. ResizeCanvas swaps in a new bitmap, so a
 * reference obtained earlier from GetBitmap no longer receives drawing.
 */
using ValneVio.Laser.OutputDevices;
using ValneVio.LEDNET3.FrameConstruct;
using ValneVio.LEDNET3.VisualRepresentation;
using ValneVio.GUIUtils;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

internal sealed class FramePreviewRenderer
{
    private Font font = Utils.GetSafeFont(13f);
    private Brush textBrush = new SolidBrush(Color.Black);
    private Brush backgroundBrush = new SolidBrush(Color.DarkGray);
    private Pen borderPen = new Pen(Color.FromArgb(128, 128, 128, 128));
    /// <summary>
    /// Starts at the 20 by 20 minimum that ResizeCanvas also enforces.
    /// </summary>
    private Bitmap bitmap = new Bitmap(20, 20);
    public FramePreviewRenderer()
    {
    }
    /// <summary>
    /// Returns the live canvas itself, which later Render calls draw over.
    /// </summary>
    public Bitmap GetBitmap()
    {
        Bitmap result;
        result = this.bitmap;
        return result;
    }
    /// <summary>
    /// Clamps each dimension to at least 20 pixels, so 5 by 300 becomes 20 by 300. The new bitmap
    /// stays blank until the next Render.
    /// </summary>
    public void ResizeCanvas(int width, int height)
    {
        if (width < 20)
        {
            width = 20;
        }

        if (height < 20)
        {
            height = 20;
        }

        this.bitmap = new Bitmap(width, height);
    }
    public void Render(RGBWFrame frame, VREthernet ethernet)
    {
        using (Graphics graphics = Graphics.FromImage(this.bitmap))
        {
            graphics.Clear(Color.Black);
            // A null frame leaves a black canvas.
            if (frame == null)
            {
                return;
            }

            if (ethernet == null)
            {
                this.DrawStripList(graphics, frame);
            }
            else
            {
                this.DrawMapped(graphics, frame, ethernet);
            }
        }
    }
    /// <summary>
    /// Stacks one grey block per distributor: a header line, then a 20-pixel row per strip with a
    /// text label on the left. The LED colours are written straight into bitmap memory from x =
    /// 105, one column per LED and 19 rows tall. With top starting at 1, the first header sits at y
    /// 6 and its first strip at y 26.
    /// </summary>
    private unsafe void DrawStripList(Graphics graphics, RGBWFrame frame)
    {
        int top = 1;
        for (int i = 0; i < frame.Distributors.Count; i++)
        {
            int y = top + 5;
            RGBWDistributor distributor = frame.Distributors[i];
            int maxPixels = 0;
            for (int j = 0; j < distributor.Strips.Count; j++)
            {
                if (maxPixels < distributor.Strips[j].Pixels.Length)
                {
                    maxPixels = distributor.Strips[j].Pixels.Length;
                }
            }

            // The block width covers the 105-pixel label column plus the longest strip. Its height
            // is one row per strip, plus the header row and 10 pixels of padding.
            graphics.FillRectangle(this.backgroundBrush, new Rectangle(1, top, 110 + maxPixels, (distributor.Strips.Count + 1) * 20 + 10));
            graphics.DrawString(StringTable.aft(614191009) + i.ToString() + StringTable.aft(614171567), this.font, this.textBrush, new PointF(5f, (float)y));
            y += 20;
            RectangleF layoutRectangle = new RectangleF(6f, 0f, 100f, 20f);
            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Near;
            stringFormat.LineAlignment = StringAlignment.Center;
            Rectangle lockRect = new Rectangle(0, 0, this.bitmap.Width, this.bitmap.Height);
            for (int k = 0; k < distributor.Strips.Count; k++)
            {
                ValneVio.Performance.ColorRGBW[] pixels = distributor.Strips[k].Pixels;
                layoutRectangle.Y = (float)y;
                graphics.DrawString(distributor.Strips[k].StripIndex.ToString() + StringTable.aft(614191037) + pixels.Length.ToString(), this.font, this.textBrush, layoutRectangle, stringFormat);
                // The bitmap is locked per strip, after that strip's DrawString, and unlocked
                // before the next one. GDI+ cannot draw text on a bitmap whose bits are locked.
                BitmapData bitmapData = this.bitmap.LockBits(lockRect, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                byte* scan0 = (byte*)(void*)bitmapData.Scan0;
                for (int pixelIndex = 0; pixelIndex < pixels.Length; pixelIndex++)
                {
                    int x = 105 + pixelIndex;
                    // Pixels and rows beyond the canvas are cut off rather than written out of
                    // bounds.
                    if (x >= this.bitmap.Width)
                    {
                        break;
                    }

                    for (int line = 0; line < 19; line++)
                    {
                        int row = y + line;
                        if (row >= this.bitmap.Height)
                        {
                            break;
                        }

                        // Each pixel is 4 bytes at row * Stride + x * 4. In 32bppArgb memory the
                        // byte order is blue, green, red, alpha, so R goes to offset 2 and B to
                        // offset 0; the alpha byte is not written.
                        byte* pixel = scan0 + row * bitmapData.Stride + x * 4;
                        ValneVio.Performance.Color color = pixels[pixelIndex].ToSoltetixColor();
                        pixel[2] = color.R;
                        pixel[1] = color.G;
                        *pixel = color.B;
                    }
                }

                this.bitmap.UnlockBits(bitmapData);
                y += 20;
            }

            // Advances past the block just drawn plus a 1-pixel gap. With 3 strips, top moves from
            // 1 to 92.
            top += (distributor.Strips.Count + 1) * 20 + 10 + 1;
        }
    }
    /// <summary>
    /// Pairs each frame distributor and strip with the layout entry of the same DistrIndex and
    /// StripIndex, skipping any without a match. It plots as many LEDs as the smaller of the point
    /// count and the pixel count. Each point's X and Y are scaled by the draw area's width and
    /// height and offset by its corner, so (0.5, 0.5) in a 180-pixel area at (60, 10) lands at
    /// (150, 100).
    /// </summary>
    private void DrawMapped(Graphics graphics, RGBWFrame frame, VREthernet ethernet)
    {
        Rectangle area = this.GetDrawArea();
        BitmapPointParser pointParser = new BitmapPointParser();
        pointParser.Init(this.bitmap, true);
        frame.Distributors.ForEach(delegate (RGBWDistributor distributor)
        {
            VRDistr distr = ethernet.Distributors.FirstOrDefault((VRDistr candidate) => candidate.DistrIndex == distributor.DistrIndex);
            if (distr == null)
            {
                return;
            }

            distributor.Strips.ForEach(delegate (RGBWStrip strip)
            {
                RGBWStrip rgbStrip = strip;
                VRStrip vrstrip = distr.Strips.FirstOrDefault((VRStrip candidate) => candidate.StripIndex == rgbStrip.StripIndex);
                if (vrstrip == null)
                {
                    return;
                }

                ValneVio.Performance.ColorRGBW[] pixels = rgbStrip.Pixels;
                for (int i = 0; i < vrstrip.Points.Count; i++)
                {
                    if (i >= pixels.Length)
                    {
                        break;
                    }

                    int x = area.X + (int)(vrstrip.Points[i].X * (double)area.Width);
                    int y = area.Y + (int)(vrstrip.Points[i].Y * (double)area.Height);
                    System.Drawing.Color drawingColor = pixels[i].ToDrawingColor();
                    // Each LED becomes a 3 by 3 marker: the centre and its four direct neighbours
                    // at full colour, the four diagonals at half brightness.
                    pointParser.SetColor(x, y, drawingColor);
                    pointParser.SetColor(x + 1, y, drawingColor);
                    pointParser.SetColor(x - 1, y, drawingColor);
                    pointParser.SetColor(x, y + 1, drawingColor);
                    pointParser.SetColor(x, y - 1, drawingColor);
                    drawingColor = System.Drawing.Color.FromArgb(255, (int)(drawingColor.R / 2), (int)(drawingColor.G / 2), (int)(drawingColor.B / 2));
                    pointParser.SetColor(x + 1, y + 1, drawingColor);
                    pointParser.SetColor(x - 1, y + 1, drawingColor);
                    pointParser.SetColor(x - 1, y - 1, drawingColor);
                    pointParser.SetColor(x + 1, y - 1, drawingColor);
                }
            });
        });
        pointParser.Close();
        // The outline of the mapped area is drawn only after the point plotting is closed.
        graphics.DrawRectangle(this.borderPen, area);
    }
    /// <summary>
    /// Chooses the largest centred square in the canvas and insets it by 10 pixels on each side.
    /// For a 300 by 200 canvas the square is (50, 0, 200, 200) and the result is (60, 10, 180,
    /// 180).
    /// </summary>
    private Rectangle GetDrawArea()
    {
        Rectangle result;
        int difference = 0;
        if (this.bitmap.Width < this.bitmap.Height)
        {
            difference = this.bitmap.Height - this.bitmap.Width;
            result = new Rectangle(0, difference / 2, this.bitmap.Width, this.bitmap.Width);
        }
        else
        {
            difference = this.bitmap.Width - this.bitmap.Height;
            result = new Rectangle(difference / 2, 0, this.bitmap.Height, this.bitmap.Height);
        }

        int margin = 10;
        result = new Rectangle(result.X + margin, result.Y + margin, result.Width - 2 * margin, result.Height - 2 * margin);
        return result;
    }
}
