/*
 * Hands the newest object from a writer to a reader through two preallocated instances, tracking a
 * state for each. The writer calls GetWriteBuffer, fills it, then calls EndWriting; the reader
 * calls GetReadBuffer, then EndReading. Either Get returns null when no buffer is in the needed
 * state. Each End call uses the index stored by its matching Get, so it must follow a successful
 * Get.
 */
namespace ValneVio.Performance
{
    public class DoubleBuffer<T> where T : class, new() 
    {
        T[] items = new T[] { new T(), new T() };
        enum BufferState { EMPTY, FULL, WRITING, READING }
        BufferState[] itemsStates = new BufferState[2] { BufferState.EMPTY, BufferState.EMPTY };
        int writingIndex = -1;
        int readingIndex = -1;

        public T GetReadBuffer()
        {
            for (int i = 0; i < itemsStates.Length; i++)
            {
                if (itemsStates[i] == BufferState.FULL)
                {
                    itemsStates[i] = BufferState.READING;
                    readingIndex = i;
                    return items[i];
                }
            }
            return null;
        }

        public void EndReading()
        {
            itemsStates[readingIndex] = BufferState.EMPTY;
            readingIndex = -1;
        }

        public T GetWriteBuffer()
        {
            for (int i = 0; i < itemsStates.Length; i++)
            {
                if (itemsStates[i] == BufferState.EMPTY)
                {
                    itemsStates[i] = BufferState.WRITING;
                    writingIndex = i;
                    return items[i];
                }
            }
            return null;
        }

        public void EndWriting()
        {
            // A newly full buffer empties any other full one, so the reader only ever gets the
            // latest data; with two slots the other index of 0 is 1 and of 1 is 0, and a buffer
            // being read is left alone.
            itemsStates[writingIndex] = BufferState.FULL;
            int otherIndex = (writingIndex + 1) % 2;
            if (itemsStates[otherIndex] == BufferState.FULL)
            {
                itemsStates[otherIndex] = BufferState.EMPTY;
            }
            writingIndex = -1;
        }
    }
}
