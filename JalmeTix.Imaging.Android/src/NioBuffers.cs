using System;

namespace JalmeTix.Imaging.Android
{
    /// <summary>
    /// Access to the direct NIO buffers that the bound classes read and write in managed code.
    /// </summary>
    internal static class NioBuffers
    {
        /// <summary>
        /// Native address of a direct buffer that holds at least count elements.
        /// </summary>
        public static IntPtr Address(Java.Nio.Buffer buffer, int count)
        {
            if (buffer == null || !buffer.IsDirect)
                throw new ArgumentException("NIO Buffer is not direct!");
            if (count < 0 || buffer.Capacity < count)
                throw new ArgumentException("NIO Buffer holds " + buffer.Capacity + " elements, " + count + " needed.");
            return buffer.GetDirectBufferAddress();
        }
    }
}
