/*
 * Keeps a fixed-size native array and writes each managed array passed to Push into it at a moving
 * head. When the end of the array is reached, writing wraps to index 0, so the newest items
 * overwrite the oldest. The head carries over between Push calls. Dispose must be called to free
 * the native memory.
 */
using Unity.Collections;
using UnityEngine;

namespace Fentevia
{
    /// <summary>
    /// functin: push.
    /// After push the array is ok, 
    /// </summary>
    public struct NativeRingBuffer<T> : System.IDisposable where T : struct
    {
        public int Length { get; }
        NativeArray<T> _buffer;
        int _head;

        public NativeRingBuffer(int length, Allocator allocType)
        {
            _buffer = new NativeArray<T>(length, allocType);
            Length = _buffer.Length;
            _head = 0;
        }

        public void Push(T[] data)
        {
            // Counts the items that run past the end of the array from the current head; zero or
            // less means the whole input fits without wrapping. For example, with Length 8, head 6
            // and 4 items, roleOver is 2.
            var roleOver = _head + data.Length - Length;
            int i = 0;
            /* push */
            if (roleOver <= 0)
            {
                for (i = 0; i < data.Length; i++)
                {
                    _buffer[_head + i] = data[i];
                }
            }
            else
            {
                // end equals Length minus the head, the slots left before the array end. In the
                // example, items 0–1 go to slots 6–7 and items 2–3 go to slots 0–1. Because of the
                // modulo, input longer than the buffer wraps again and later items overwrite
                // earlier ones: with Length 4, head 0 and 6 items, slots 0–1 end up holding items
                // 4–5.
                var end = data.Length - roleOver;
                for (i = 0; i < end; i++)
                {
                    _buffer[_head + i] = data[i];
                }
                var offset = 0;
                while (i < data.Length)
                {
                    _buffer[offset % Length] = data[i];
                    i++;
                    offset++;
                }
            }
            // The guard skips the update for a zero-length buffer, where the modulo would divide
            // by zero. In the first example the head ends at (6+4)%8 = 2.
            if (Length > 0)
            {
                _head = (_head + data.Length) % Length;
            }
        }

        /// <summary>
        /// Frees the native array; a Persistent one lives until then.
        /// </summary>
        public void Dispose()
        {
            _buffer.Dispose();
        }
    }
}
