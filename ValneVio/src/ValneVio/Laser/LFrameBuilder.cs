using ValneVio.Mathematics;
using System.Collections.Generic;
using System.Drawing;

// ---------------------------------------
// LFrameBuilder.cs
// Добавление в фрейм частей необходимой графики
// ---------------------------------------

namespace ValneVio.Laser
{
    /// <summary>
    /// Вспомогательный класс, обеспечивает вспомогательными функцими
    /// создание кадров с фигурами и т.п.
    /// </summary>
    public static class LFrameBuilder
    {
        /// <summary>
        /// Добавляет линию от точки (x1, y1) до точки (x2, y2) в список точек кадра.
        /// </summary>
        public static void AppendLineToFramePoints(List<LPoint> points, float x1, float y1, float x2, float y2, int numOfPts, System.Drawing.Color color, bool addBlankAtStart = true, bool includingLastPt = true)
        {
            //Пустые точки в начале
            if (addBlankAtStart == true)
            {
                LPoint pt = new LPoint();
                pt.multiplier = 1;
                pt.x = x1;
                pt.y = y1;

                pt.SetRGB(0, 0, 0);

                points.Add(pt);
            }

            // With includingLastPt the last step reaches t=1, so the end point is drawn. With
            // numOfPts=5 t runs over 0, 0.25, 0.5, 0.75 and 1. Without it t stops at 0.8. When
            // numOfPts is 1 and includingLastPt is set, the division is by zero.
            float denominator = (float)numOfPts;
            if (includingLastPt == true)
                denominator -= 1.0f;

            for (int p = 0; p < numOfPts; p++)
            {
                float current = ((float)p) / denominator;

                LPoint pt = new LPoint();

                pt.multiplier = 1;
                pt.x = MathUtils.LinearInterpolation(x1, x2, current);
                pt.y = MathUtils.LinearInterpolation(y1, y2, current);

                pt.SetRGB(
                    color.R,
                    color.G,
                    color.B);

                points.Add(pt);
            }
        }

        /// <summary>
        /// Добавляет линию от точки (x1, y1) до точки (x2, y2) с переходом цвета в список точек кадра.
        /// </summary>
        public static void AppendLineToFramePoints(List<LPoint> points, float x1, float y1, float x2, float y2, int numOfPts, System.Drawing.Color colorFrom, System.Drawing.Color colorTo, bool addBlankAtStart = true, bool includingLastPt = true)
        {
            //Пустые точки в начале
            if (addBlankAtStart == true)
            {
                LPoint pt = new LPoint();
                pt.multiplier = 1;
                pt.x = x1;
                pt.y = y1;

                pt.SetRGB(0, 0, 0);

                points.Add(pt);
            }

            // Each channel is interpolated from the start colour to the end colour and cast to
            // byte. For example, going from 0 to 255 over 3 points gives 0, 127 and 255.
            byte subR = colorFrom.R;
            byte subG = colorFrom.G;
            byte subB = colorFrom.B;
            byte scaleR = colorTo.R;
            byte scaleG = colorTo.G;
            byte scaleB = colorTo.B;

            float denominator = (float)numOfPts;
            if (includingLastPt == true)
                denominator -= 1.0f;

            for (int p = 0; p < numOfPts; p++)
            {
                float current = ((float)p) / denominator;

                LPoint pt = new LPoint();

                pt.multiplier = 1;
                pt.x = MathUtils.LinearInterpolation(x1, x2, current);
                pt.y = MathUtils.LinearInterpolation(y1, y2, current);

                pt.SetRGB(
                    (byte)MathUtils.LinearInterpolation(subR, scaleR, current),
                    (byte)MathUtils.LinearInterpolation(subG, scaleG, current),
                    (byte)MathUtils.LinearInterpolation(subB, scaleB, current));

                points.Add(pt);
            }
        }
    }
}
