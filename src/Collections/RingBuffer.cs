namespace Fentevia.Collections
{
    /// <summary>
    /// First-in first-out buffer of samples. The length given to the constructor is the starting
    /// capacity; the buffer doubles when an insert finds it full.
    /// </summary>
    public class RingBuffer<T>
    {
        private T[] _buffer;
        private int _head;

        public int Count { get; private set; }

        public RingBuffer(int length)
        {
            _buffer = new T[System.Math.Max(length, 1)];
        }

        /// <summary>
        /// Counted from the oldest item.
        /// </summary>
        public T this[int index]
        {
            get { return _buffer[(_head + index) % _buffer.Length]; }
            set { _buffer[(_head + index) % _buffer.Length] = value; }
        }

        public void InsertLast(T item)
        {
            if (Count == _buffer.Length)
            {
                grow(Count + 1);
            }

            _buffer[(_head + Count) % _buffer.Length] = item;
            Count++;
        }

        /// <summary>
        /// Appends the first length items of array; -1 means the whole array.
        /// </summary>
        public void InsertLast(T[] array, int length = -1)
        {
            if (length < 0)
            {
                length = array.Length;
            }

            if (Count + length > _buffer.Length)
            {
                grow(Count + length);
            }

            for (int i = 0; i < length; i++)
            {
                _buffer[(_head + Count + i) % _buffer.Length] = array[i];
            }
            Count += length;
        }

        /// <summary>
        /// Copies and removes up to array.Length of the oldest items; returns how many.
        /// </summary>
        public int ExtractFirst(T[] array)
        {
            int n = System.Math.Min(array.Length, Count);
            for (int i = 0; i < n; i++)
            {
                array[i] = this[i];
            }
            EraseFirst(n);
            return n;
        }

        /// <summary>
        /// Drops up to n of the oldest items.
        /// </summary>
        public void EraseFirst(int n)
        {
            n = System.Math.Min(n, Count);
            _head = (_head + n) % _buffer.Length;
            Count -= n;
        }

        private void grow(int needed)
        {
            int capacity = _buffer.Length;
            while (capacity < needed)
            {
                capacity *= 2;
            }

            T[] larger = new T[capacity];
            for (int i = 0; i < Count; i++)
            {
                larger[i] = this[i];
            }
            _buffer = larger;
            _head = 0;
        }
    }
}
