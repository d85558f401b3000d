// Stand-in for the Unity engine (Unity.Collections): a native array kept in managed memory.
namespace Unity.Collections
{
    public enum Allocator
    {
        Persistent = 4,
    }

    public struct NativeArray<T> where T : struct
    {
        private T[] _array;

        public NativeArray(int length, Allocator allocator)
        {
            _array = new T[length];
        }

        public int Length { get { return _array.Length; } }

        public T this[int index]
        {
            get { return _array[index]; }
            set { _array[index] = value; }
        }

        public void Dispose()
        {
            _array = null;
        }
    }
}
