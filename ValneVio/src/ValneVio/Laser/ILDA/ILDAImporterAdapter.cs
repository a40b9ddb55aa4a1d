/*
 * Presents an ILDA file as indexed frames. The constructor opens the file read-only and walks it
 * once in skip mode, recording where each section starts; GetFrame then seeks to a recorded offset
 * and decodes one section. Every use of the shared reader and offset list inside this class goes
 * through lock(this), so GetFrame calls run one at a time. If opening fails, the reader stays
 * null, no offsets are recorded and every query reports no frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValneVio.Mathematics;

// ---------------------------------------------------------------------------------
// Файл ILDAImporterAdapter.cs
// ---------------------------------------------------------------------------------
// Провайдер фреймов ILDA
// Используется для загрузки файлов формата ILDA (*.ild) в лазерный воспроизводитель DorraTix
// ---------------------------------------------------------------------------------

namespace ValneVio.Laser.ILDA
{
    /// <summary>
    /// Адаптер для работы с форматом ILDA
    /// Используется провайдер ILDAImporter
    /// </summary>
    public class ILDAImporterAdapter : ILFrames
    {
        /// <summary>
        /// Holds an "fps" entry of 20, returned through OptionalProperties; Close empties it.
        /// </summary>
        private Dictionary<string, int> m_OptProps = new Dictionary<string, int>();

        /// <summary>
        /// Start offset of each readable section, in file order; null when the file could not be
        /// opened.
        /// </summary>
        private List<long> m_FramePositions;

        string m_FilePath;

        BinaryReader m_BinaryReader = null;

        public ILDAImporterAdapter(string filePath)
        {
            m_FilePath = filePath;
            m_OptProps.Add("fps", 20);
            // Opening must come first, because GetFramesPositions returns at once when there is no
            // reader.
            PreOpen();
            GetFramesPositions();
        }

        public int GetNumberOfFrames()
        {
            if (m_FramePositions != null)
            {
                return m_FramePositions.Count;
            }

            return 0;
        }

        public bool GetFrame(int index, out LFrame frame)
        {
            lock (this)
            {
                //заранее обычно инициализирутся значением по умолчанию
                frame = null;

                if (m_BinaryReader == null)
                {
                    return false;
                }

                // Only the upper bound is checked here, so callers must pass a non-negative index.
                if (index >= m_FramePositions.Count)
                {
                    return false;
                }

                m_BinaryReader.BaseStream.Position = m_FramePositions.ElementAt(index);

                return ILDAImporter.LoadILDAFrame(ref m_BinaryReader, out frame);
            }
        }

        public void Close()
        {
            lock (this)
            {
                if (m_BinaryReader != null)
                {
                    m_BinaryReader.Close();
                }

                m_BinaryReader = null;

                if (m_FramePositions != null)
                {
                    m_FramePositions.Clear();
                }

                m_OptProps.Clear();
            }
        }

        public Dictionary<string, int> OptionalProperties
        {
            get
            {
                return m_OptProps;
            }
        }

        private void GetFramesPositions()
        {
            lock (this)
            {
                if (m_BinaryReader == null)
                {
                    return;
                }

                //первый кадр - всегда в начале файла
                m_FramePositions = new List<long>();
                m_FramePositions.Add(0);

                LFrame frame;

                while (ILDAImporter.LoadILDAFrame(true, ref m_BinaryReader, out frame))
                {
                    // Each successful skip records where the next section would begin, so the
                    // final entry is the end-of-data offset and is removed after the loop. An
                    // unreadable first section leaves the list empty.
                    m_FramePositions.Add(m_BinaryReader.BaseStream.Position);
                }

                //последний кадр добавлен ошибочно
                m_FramePositions.RemoveAt(m_FramePositions.Count - 1);
            }
        }

        private bool PreOpen()
        {
            lock (this)
            {
                if (m_BinaryReader != null)
                {
                    return true;
                }

                try
                {
                    // FileShare.Read lets other readers open the file while this reader holds it.
                    m_BinaryReader = new BinaryReader(File.Open(m_FilePath, FileMode.Open, FileAccess.Read, FileShare.Read));
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }
        }

    }
}
