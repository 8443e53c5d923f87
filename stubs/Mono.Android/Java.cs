// Stand-in for Mono.Android (the Android host): Java objects, and Java.Nio buffers whose direct
// memory is native, so that callers can copy to and from GetDirectBufferAddress().
using System;
using System.Runtime.InteropServices;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>Base of the classes bound to Java; off device there is no Java peer.</summary>
    public class Object : IJavaObject, IDisposable
    {
        public Object()
        {
        }

        protected Object(IntPtr handle, JniHandleOwnership transfer)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Java.Nio
{
    public sealed class ByteOrder
    {
        private static readonly ByteOrder Native = new ByteOrder();

        private ByteOrder()
        {
        }

        public static ByteOrder NativeOrder() => Native;
    }

    /// <summary>
    /// A run of native memory. Views made from a byte buffer share its memory and keep it alive;
    /// the memory is freed when the last of them is collected.
    /// </summary>
    public abstract class Buffer : Java.Lang.Object
    {
        private sealed class Block
        {
            public readonly IntPtr Address;

            public Block(int bytes)
            {
                Address = Marshal.AllocHGlobal(Math.Max(bytes, 1));
                unsafe
                {
                    new Span<byte>((void*)Address, bytes).Clear();
                }
            }

            ~Block()
            {
                Marshal.FreeHGlobal(Address);
            }
        }

        private readonly Block _block;
        private readonly int _elementSize;
        private int _position;

        protected Buffer(int bytes, int elementSize, bool direct)
        {
            _block = new Block(bytes);
            _elementSize = elementSize;
            Capacity = bytes / elementSize;
            IsDirect = direct;
        }

        protected Buffer(Buffer owner, int elementSize)
        {
            _block = owner._block;
            _elementSize = elementSize;
            Capacity = owner.Capacity * owner._elementSize / elementSize;
            IsDirect = owner.IsDirect;
        }

        public bool IsDirect { get; }

        public int Capacity { get; }

        internal IntPtr Address => _block.Address;

        /// <summary>The address of the memory, or zero for a buffer that is not direct.</summary>
        public IntPtr GetDirectBufferAddress() => IsDirect ? _block.Address : IntPtr.Zero;

        public Buffer Rewind()
        {
            _position = 0;
            return this;
        }

        protected int Advance(int count)
        {
            if (_position + count > Capacity)
                throw new InvalidOperationException("Buffer underflow");
            var at = _position;
            _position += count;
            return at;
        }
    }

    public sealed class ByteBuffer : Buffer
    {
        private ByteBuffer(int capacity, bool direct) : base(capacity, 1, direct)
        {
        }

        public static ByteBuffer AllocateDirect(int capacity) => new ByteBuffer(capacity, true);

        public static ByteBuffer Allocate(int capacity) => new ByteBuffer(capacity, false);

        /// <summary>Native order only, the one the app asks for.</summary>
        public ByteBuffer Order(ByteOrder order) => this;

        public DoubleBuffer AsDoubleBuffer() => new DoubleBuffer(this);

        public IntBuffer AsIntBuffer() => new IntBuffer(this);

        public FloatBuffer AsFloatBuffer() => new FloatBuffer(this);

        /// <summary>Reads the next bytes into the array.</summary>
        public ByteBuffer Get(byte[] dst)
        {
            Marshal.Copy(Address + Advance(dst.Length), dst, 0, dst.Length);
            return this;
        }

        /// <summary>Writes the array at the next bytes.</summary>
        public ByteBuffer Put(byte[] src)
        {
            Marshal.Copy(src, 0, Address + Advance(src.Length), src.Length);
            return this;
        }
    }

    public sealed class DoubleBuffer : Buffer
    {
        internal DoubleBuffer(ByteBuffer bytes) : base(bytes, sizeof(double))
        {
        }
    }

    public sealed class IntBuffer : Buffer
    {
        internal IntBuffer(ByteBuffer bytes) : base(bytes, sizeof(int))
        {
        }
    }

    public sealed class FloatBuffer : Buffer
    {
        internal FloatBuffer(ByteBuffer bytes) : base(bytes, sizeof(float))
        {
        }
    }
}

namespace Android.Runtime
{
    public interface IJavaObject
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    /// <summary>Names the Java class or member a binding stands for.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector)
        {
            Name = name;
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; }
        public string Signature { get; }
        public string Connector { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }

    public static class ResourceIdManager
    {
        /// <summary>The resource ids are fixed at build time off device.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}
