/*
 * Overlays a double and a ulong at offset 0, so writing one field exposes the same 64 raw bits
 * through the other.
 */
using System.Runtime.InteropServices;

namespace System.Numerics
{
    [StructLayout(LayoutKind.Explicit)]
    internal struct DoubleUlong
    {
        [FieldOffset(0)]
        public double dbl;

        [FieldOffset(0)]
        public ulong uu;
    }
}
