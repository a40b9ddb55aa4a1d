/*
 * Holds a frame's point array along with a name and a scan-rate percentage. It converts the points
 * to and from a packed 16-byte-per-point binary form, used by both .NET serialization and XML
 * storage. A run of equal consecutive points is stored once, with a repeat count in multiplier:
 * Normalize builds that form, ConvertToMiltiplier1Frame expands it again, and the point-count
 * properties sum the multipliers. The combining methods build new arrays instead of growing the
 * old one, and the Points setter turns null into an empty array. Neither serialization path writes
 * ScanratePerc, so a loaded frame gets the initializer value of 100.
 */
using ValneVio.Mathematics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;

// -------------------------------------
// LFrame.cs
// -------------------------------------
// Класс начал разрабатываться с Февраля 2011
// Содержит данные фрейма и функции работы с ним
// -------------------------------------

namespace ValneVio.Laser
{
    /// <summary>
    /// Represents a piece of a light show. Stores a continuous trace made by the scanners.
    /// </summary>
    [Serializable]
    public class LFrame : ICloneable, System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// The constructors, the Points setter and both loaders always assign an array here, which
        /// the code that reads Length depends on.
        /// </summary>
        private LPoint[] m_Points;
        private string m_Name = string.Empty;
        /// <summary>
        /// A percentage, 100 by default; AppendFrame keeps the lower of two frames' values.
        /// </summary>
        private int m_ScanratePerc = 100;

        /// <summary>
        /// Pack = 1 removes padding: three 4-byte floats plus four bytes make a 16-byte record, so
        /// n points serialize to 16 * n bytes. Changing these fields changes the stored format.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        private struct PointRecord
        {
            public float X, Y, Z;
            public byte R, G, B;
            public byte Multiplier;
        };

        #region ctor

        /// <summary>
        /// Points start as default values; the ILDA loaders pass 0 and assign Points afterwards.
        /// </summary>
        public LFrame(int initialPointCount = 0)
        {
            m_Points = new LPoint[initialPointCount];
        }

        #endregion

        #region ISerializable
        /// <summary>
        /// Stores only Name and the packed point bytes; ScanratePerc is not stored.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("Name", m_Name);
            info.AddValue("Points", SerializePoints(m_Points), typeof(byte[]));
        }

        /// <summary>
        /// Field initializers still run before this body, so a deserialized frame has ScanratePerc
        /// 100.
        /// </summary>
        public LFrame(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            m_Name = info.GetString("Name");
            byte[] serPoints = (byte[])info.GetValue("Points", typeof(byte[]));
            m_Points = DeserializePoints(serPoints);
        }

        #endregion

        /// <summary>
        /// Copies a's points and then b's into a new frame. A null side counts as empty, and two
        /// nulls give null. The operands' Name and ScanratePerc are not carried over, so the result
        /// has the defaults.
        /// </summary>
        public static LFrame operator + (LFrame a, LFrame b)
        {
            if (a == null && b == null)
                return null;

            int p1Count = 0;
            if (a != null)
                p1Count = a.m_Points.Length;

            int p2Count = 0;
            if (b != null)
                p2Count = b.m_Points.Length;

            LFrame res = new LFrame(0);
            res.m_Points = new LPoint[p1Count + p2Count];

            if (a != null)
            {
                for (int p = 0; p < p1Count; p++)
                {
                    res.m_Points[p] = a.m_Points[p];
                }
            }

            if (b != null)
            {
                for (int p = 0; p < p2Count; p++)
                {
                    res.m_Points[p1Count + p] = b.m_Points[p];
                }
            }

            return res;
        }

        #region Properties

        /// <summary>
        /// Точки фрейма
        /// </summary>
        public LPoint[] Points
        {
            get
            {
                return m_Points;
            }
            // Null becomes an empty array so that Length reads stay valid; a non-null array is
            // stored by reference, not copied.
            set
            {
                if (value != null)
                    m_Points = value;
                else
                    m_Points = new LPoint[0];
            }
        }

        /// <summary>
        /// Indexes the array directly, so an out-of-range index throws IndexOutOfRangeException.
        /// </summary>
        public LPoint this[int index]
        {
            get
            {
                return m_Points[index];
            }
            set
            {
                m_Points[index] = value;
            }
        }

        /// <summary>
        /// Возвращает количество точек
        /// </summary>
        public int PointCount
        {
            get
            {
                return m_Points.Length;
            }
        }

        /// <summary>
        /// Имя фрейма, метка
        /// </summary>
        public string Name
        {
            get
            {
                return m_Name;
            }

            set
            {
                m_Name = value;
            }
        }

        /// <summary>
        /// Параметр частоты сканирования для текущего фрейма.
        /// Выделен как отдельный параметр потому как используется при загрузке,
        /// поэтому DorraTix должен понимать что это такое
        /// </summary>
        public int ScanratePerc
        {
            get
            {
                return m_ScanratePerc;
            }
            set
            {
                m_ScanratePerc = value;
            }
        }

        /// <summary>
        /// Возвращает число точек во фрейме с учетом их размножения 
        /// </summary>
        public int TotalNumberOfPoints
        {
            get
            {
                // Each point counts as many times as its multiplier, so points with multipliers 3
                // and 1 give 4.
                int res = 0;
                for (int p = 0; p < m_Points.Length; p++)
                {
                    res += m_Points[p].multiplier;
                }

                return res;
            }
        }

        /// <summary>
        /// Возвращает число пробельных точек во фрейме с учетом их размножения 
        /// </summary>
        public int NumOfBlanks
        {
            get
            {
                if (m_Points == null)
                    return 0;

                int res = 0;
                for (int p = 0; p < m_Points.Length; p++)
                {
                    // Blank points are weighted by their multiplier, the same way
                    // TotalNumberOfPoints counts them.
                    if (m_Points[p].IsBlank == true)
                    {
                        res += m_Points[p].multiplier;
                    }
                }

                return res;
            }
        }

        #endregion

        #region Serialization File

        /// <summary>
        /// Сохраняет фрейм в XML документ
        /// </summary>
        /// <param name="doc">XML документ</param>
        /// <param name="parent">Родительской нод фрейма</param>
        public void Save(System.Xml.XmlDocument doc, System.Xml.XmlElement parent)
        {
            Xml.XmlUtils.AppendElement(doc, parent, "Name", m_Name);

            int i;

            // Each point is copied into the packed record layout before marshaling.
            PointRecord[] raw = new PointRecord[m_Points.Length];
            for (i = 0; i < m_Points.Length; i++)
            {
                raw[i].X = m_Points[i].x;
                raw[i].Y = m_Points[i].y;
                raw[i].Z = m_Points[i].z;

                raw[i].R = m_Points[i].r;
                raw[i].G = m_Points[i].g;
                raw[i].B = m_Points[i].b;
                raw[i].Multiplier = m_Points[i].multiplier;
            }

            int bufferSize;


            // Each record is 16 bytes with Pack = 1, so 10 points need a 160-byte buffer.
            int ptSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(PointRecord));
            bufferSize = ptSize * m_Points.Length;
            var ouByte = new byte[bufferSize];

            // The records are marshaled one after another into unmanaged memory and then copied
            // out as one byte array; the block is freed right after the copy.
            IntPtr finalArrayPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(bufferSize);
            unsafe
            {
                byte* bufPointer = (byte*)finalArrayPointer;
                for (i = 0; i < m_Points.Length; i++)
                {
                    System.Runtime.InteropServices.Marshal.StructureToPtr(raw[i], (IntPtr)bufPointer, true);
                    bufPointer += ptSize;
                }
            }

            System.Runtime.InteropServices.Marshal.Copy(finalArrayPointer, ouByte, 0, bufferSize);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(finalArrayPointer);

            System.Xml.XmlElement pointData = doc.CreateElement("RawPoints");
            // BufferSize lets LoadNodeByNode reject text whose decoded length differs.
            Xml.XmlUtils.AppendAttribute(doc, pointData, "BufferSize", bufferSize.ToString());
            pointData.InnerText = Convert.ToBase64String(ouByte);

            parent.AppendChild(pointData);
        }

        /// <summary>
        /// Загружает фрейм из XML документа
        /// </summary>
        /// <param name="parent">Родительской нод фрейма</param>
        /// <returns></returns>
        public bool Load(System.Xml.XmlNode parent)
        {
            // Visits every child: a Name child sets the name, and each RawPoints child reloads the
            // points, so when there are several only the last one's result counts. Returns false
            // when there is no RawPoints child or the last one failed.
            System.Xml.XmlNode tmpNode = parent.FirstChild;
            bool pointsAreLoaded = false;

            while (tmpNode != null)
            {
                if (tmpNode.Name == "Name")
                {
                    m_Name = tmpNode.InnerText;
                }

                if (tmpNode.Name == "RawPoints")
                {
                    pointsAreLoaded = LoadNodeByNode(tmpNode);
                }

                tmpNode = tmpNode.NextSibling;
            }

            return pointsAreLoaded;
        }

        #endregion

        #region Funcs

        /// <summary>
        /// Resets points, scan rate and name to the values a new frame has.
        /// </summary>
        public void Clear()
        {
            m_Points = new LPoint[0];
            m_ScanratePerc = 100;
            m_Name = string.Empty;
        }

        /// <summary>
        /// Нормализует фрейм с учетом множителя
        /// </summary>
        public void Normalize()
        {
            if (m_Points == null)
                return;

            //новый список точек
            var newPointList = new List<LPoint>();

            // Merges runs of matching consecutive points into one point whose multiplier is the
            // run's total, and drops points with multiplier 0 except the first. For example A(1),
            // A(2), B(1), B(0) becomes A(3), B(1).
            for (int p = 0; p < m_Points.Length; p++)
            {
                //первую точку в любом случае добавляем в список
                if (p == 0)
                {
                    newPointList.Add(m_Points[p]);
                    continue;
                }

                //каждая точка должна отрисовываться как минумум 1 раз
                if (m_Points[p].multiplier == 0)
                {
                    System.Diagnostics.Trace.WriteLine("LFrame::Normalize() multiplier == 0 !!!");
                    continue;
                }

                // Each point is compared with the last kept point, so a merged run keeps growing
                // as long as the following points match it.
                int last = newPointList.Count - 1;

                //если точка такая же как предыдущая, то размножаем ее на сумму точек
                //иначе добавляем в конец
                if (LPoint.PointsAreSame(m_Points[p], newPointList[last]) == true)
                {
                    // The element is read into a local, changed and stored back; LPoint array
                    // elements are used throughout without being constructed, so it is a value
                    // type and the list indexer returns a copy.
                    var prevPoint = newPointList[last];
                    prevPoint.multiplier += m_Points[p].multiplier;
                    newPointList[last] = prevPoint;
                }
                else
                {
                    newPointList.Add(m_Points[p]);
                }
            }

            m_Points = new LPoint[newPointList.Count];
            newPointList.CopyTo(m_Points);
        }

        /// <summary>
        /// Создает копию фрейма с нормализованными точками с множителем 1.
        /// Это необходимо для DorraTix управляемой по USB
        /// </summary>
        /// <returns></returns>
        public LFrame ConvertToMiltiplier1Frame()
        {
            var points = new List<LPoint>();

            for (int p = 0; p < m_Points.Length; p++)
            {
                // Each point is rebuilt from its x, y and Color with multiplier 1, then added
                // multiplier times; multipliers 3 and 2 give 5 points. The name is not copied.
                LPoint workPt = LPoint.MakePoint(m_Points[p].x, m_Points[p].y, 1, m_Points[p].Color);

                for (int l = 0; l < m_Points[p].multiplier; l++)
                {
                    points.Add(workPt);
                }
            }

            LFrame res = new LFrame(0)
            {
                Points = points.ToArray(),
                ScanratePerc = m_ScanratePerc
            };

            return res;
        }

        /// <summary>
        /// Добавляет точки к фрейму
        /// </summary>
        /// <param name="newPoints">Новые точки</param>
        public void AddPoints(List<LPoint> newPoints)
        {
            // Builds a new array holding the old points followed by the list's points; newPoints
            // must not be null.
            LPoint[] tmp = new LPoint[m_Points.Length + newPoints.Count];

            m_Points.CopyTo(tmp, 0);
            newPoints.CopyTo(tmp, m_Points.Length);
            m_Points = tmp;
        }

        /// <summary>
        /// Добавляет точку к фрейму
        /// </summary>
        /// <param name="pt">Добавляемая точка</param>
        public void AddPoint(LPoint pt)
        {
            // Each call allocates and copies the whole array, so adding n points one at a time
            // copies on the order of n² elements.
            LPoint[] tmp = new LPoint[m_Points.Length + 1];

            m_Points.CopyTo(tmp, 0);
            tmp[m_Points.Length] = pt;
            m_Points = tmp;
        }

        /// <summary>
        /// Перекрашивает все точки фрейма в указанный цвет
        /// </summary>
        /// <param name="color"></param>
        public void Recolor(System.Drawing.Color color)
        {
            for (int p = 0; p < m_Points.Length; p++)
            {
                // Points that report IsBlank are left unchanged.
                if (m_Points[p].IsBlank == false)
                {
                    m_Points[p].SetRGB(color);
                }
            }
        }

        /// <summary>
        /// Перекрашивает все точки фрейма в указанный цвет
        /// </summary>
        /// <param name="color"></param>
        public void RecolorWithFade(System.Drawing.Color color)
        {
            for (int p = 0; p < m_Points.Length; p++)
            {
                if (m_Points[p].IsBlank == false)
                {
                    //Если яркость точки = 0, то пусть ярко-красный цвет с ярко-синим дают ярко-фиолетовый
                    //Поэтому берем цвет = максимально яркой составляющей
                    int col = m_Points[p].r;
                    // Example: point (200, 50, 0) with color (255, 0, 128) gives col 200 and the
                    // new color (200, 0, 100), since 200 * 128 / 255 truncates to 100.
                    if (m_Points[p].g > col)
                        col = m_Points[p].g;
                    if (m_Points[p].b > col)
                        col = m_Points[p].b;

                    //Умножаем цвет на интенсивность
                    m_Points[p].SetRGB(
                        (byte)((col * color.R) / 255),
                        (byte)((col * color.G) / 255),
                        (byte)((col * color.B) / 255)
                        );
                }
            }
        }

        /// <summary>
        /// Присоединяет фрейм к текущему
        /// </summary>
        /// <param name="frame"></param>
        public void AppendFrame(LFrame frame)
        {
            // A null or empty frame changes nothing, not even the scan rate.
            if (frame == null || frame.m_Points.Length == 0)
                return;

            // The lower scan rate wins, so 100 and 80 give 80.
            if (frame.m_ScanratePerc < m_ScanratePerc)
                m_ScanratePerc = frame.m_ScanratePerc;

            LPoint[] res = new LPoint[frame.PointCount + m_Points.Length];

            //append my first
            Array.Copy(m_Points, res, m_Points.Length);

            //append frame seconds
            Array.Copy(frame.m_Points, 0, res, m_Points.Length, frame.m_Points.Length);

            m_Points = res;
        }

        /// <summary>
        /// Копирует фрейм
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            LFrame frame = new LFrame(0);

            // The point array is copied into a new one, so assigning elements in the clone does
            // not change this frame.
            LPoint[] points = new LPoint[this.m_Points.Length];
            m_Points.CopyTo(points, 0);

            frame.Points = points;
            frame.m_Name = m_Name;
            frame.m_ScanratePerc = m_ScanratePerc;

            return frame;
        }

        /// <summary>
        /// Возвращает информацию о фрейме в строке
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (m_Points == null || m_Points.Length == 0)
                return "Пустой";

            // Both counts include multipliers, and the percentage uses integer division: 25 blanks
            // out of 200 gives 12%.
            int numOfPts = TotalNumberOfPoints;
            int numOfBlanks = NumOfBlanks;

            string str = "Точек: " + numOfPts.ToString();

            if (numOfPts > 0)
            {
                str += ", Пустых: " + numOfBlanks.ToString() + " (" + (100 * numOfBlanks / numOfPts).ToString() + "%)";
            }

            return str;
        }

        #endregion

        #region Private

        /// <summary>
        /// Сериализует точки для их последующего сохранения в бинарный файл
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        private static byte[] SerializePoints(LPoint[] points)
        {
            // Uses the same packing as Save: one 16-byte record per point, marshaled into
            // unmanaged memory and then copied out.
            var res = new PointRecord[points.Length];

            for (int i = 0; i < points.Length; i++)
            {
                res[i].X = points[i].x;
                res[i].Y = points[i].y;
                res[i].Z = points[i].z;
                res[i].R = points[i].r;
                res[i].G = points[i].g;
                res[i].B = points[i].b;
                res[i].Multiplier = points[i].multiplier;
            }

            int bufferSize;

            int ptSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(PointRecord));
            bufferSize = ptSize * points.Length;
            var ouByte = new byte[bufferSize];

            IntPtr finalArrayPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(bufferSize);
            unsafe
            {
                byte* bufPointer = (byte*)finalArrayPointer;
                for (int i = 0; i < points.Length; i++)
                {
                    System.Runtime.InteropServices.Marshal.StructureToPtr(res[i], (IntPtr)bufPointer, true);
                    bufPointer += ptSize;
                }
            }

            System.Runtime.InteropServices.Marshal.Copy(finalArrayPointer, ouByte, 0, bufferSize);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(finalArrayPointer);

            return ouByte;
        }

        /// <summary>
        /// Десериализует точки из бинарного буфера
        /// </summary>
        private static LPoint[] DeserializePoints(byte[] points)
        {
            int ptSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(PointRecord));
            // Only whole records are read, and trailing bytes short of 16 are ignored, so 40 bytes
            // give 2 points.
            int ptCnt = points.Length / ptSize;
            var p = new LPoint[ptCnt];

            // The bytes are copied into unmanaged memory so that PtrToStructure can read each
            // record; the block is freed after the loop.
            IntPtr finalArrayPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(points.Length);
            System.Runtime.InteropServices.Marshal.Copy(points, 0, finalArrayPointer, points.Length);

            unsafe
            {
                byte* bufPointer = (byte*)finalArrayPointer;
                for (int i = 0; i < ptCnt; i++)
                {
                    var res = (PointRecord)System.Runtime.InteropServices.Marshal.PtrToStructure((IntPtr)bufPointer, typeof(PointRecord));
                    p[i].x = res.X;
                    p[i].y = res.Y;
                    p[i].z = res.Z;
                    p[i].r = res.R;
                    p[i].g = res.G;
                    p[i].b = res.B;
                    p[i].multiplier = res.Multiplier;
                    bufPointer += ptSize;
                }
            }

            System.Runtime.InteropServices.Marshal.FreeHGlobal(finalArrayPointer);

            return p;
        }

        /// <summary>
        /// Загрузка точек из XML файла фрейминтом
        /// </summary>
        private unsafe bool LoadNodeByNode(System.Xml.XmlNode node)
        {
            //размер буфера с точками
            if (Xml.XmlUtils.GetNodeAttribute(node, "BufferSize", out string bufferSize) == false)
            {
                return false;
            }

            // int.Parse throws on a non-numeric attribute instead of returning false.
            int iBufferSize = int.Parse(bufferSize);
            if (iBufferSize < 0)
            {
                return false;
            }

            // Convert.FromBase64String throws on malformed text.
            byte[] ouByte = Convert.FromBase64String(node.InnerText);
            // The stated size must equal the decoded byte count exactly; otherwise the points are
            // left unchanged and false is returned.
            if (iBufferSize != ouByte.Length)
            {
                return false;
            }

            int ptSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(PointRecord));
            int ptCount = iBufferSize / ptSize;

            // Existing points are replaced only after every check passes; a size that is not a
            // multiple of 16 loses its remainder.
            m_Points = new LPoint[ptCount];

            IntPtr finalArrayPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(ouByte.Length);
            System.Runtime.InteropServices.Marshal.Copy(ouByte, 0, finalArrayPointer, iBufferSize);

            byte* bufPointer = (byte*)finalArrayPointer;
            for (int i = 0; i < ptCount; i++)
            {
                var res = (PointRecord)System.Runtime.InteropServices.Marshal.PtrToStructure((IntPtr)bufPointer, typeof(PointRecord));
                m_Points[i].x = res.X;
                m_Points[i].y = res.Y;
                m_Points[i].z = res.Z;
                m_Points[i].r = res.R;
                m_Points[i].g = res.G;
                m_Points[i].b = res.B;
                m_Points[i].multiplier = res.Multiplier;
                bufPointer += ptSize;
            }

            System.Runtime.InteropServices.Marshal.FreeHGlobal(finalArrayPointer);

            return true;
        }
        #endregion
    }
}
