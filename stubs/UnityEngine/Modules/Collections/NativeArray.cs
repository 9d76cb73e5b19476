// Stand-in for Unity.Collections.NativeArray<T> and Allocator: a view over a managed byte buffer (so a texture's raw data can be read and written in place).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }

    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        byte[] buffer;

        internal NativeArray(byte[] buffer) { this.buffer = buffer; }
        public NativeArray(int length, Allocator allocator) { buffer = new byte[length * Marshal.SizeOf<T>()]; }
        public NativeArray(T[] array, Allocator allocator) { buffer = MemoryMarshal.AsBytes(array.AsSpan()).ToArray(); }

        Span<T> Items => buffer == null ? Span<T>.Empty : MemoryMarshal.Cast<byte, T>(buffer.AsSpan());

        public bool IsCreated => buffer != null;
        public int Length => Items.Length;
        public T this[int index] { get => Items[index]; set => Items[index] = value; }
        public T[] ToArray() => Items.ToArray();
        /// <summary>
        /// Dispose nulls only this copy's buffer, and afterwards Length reads 0; in Unity every
        /// copy is invalidated and any use throws.
        /// </summary>
        public void Dispose() => buffer = null;

        public IEnumerator<T> GetEnumerator() { for (int i = 0; i < Length; i++) yield return this[i]; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
