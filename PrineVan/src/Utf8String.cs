using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PrineVan
{
    /// <summary>
    /// A NUL-terminated UTF-8 copy of a string in native memory, passed to the engine as a pointer.
    /// Length is the byte count without the terminator.
    /// </summary>
    internal sealed class Utf8String : SafeHandle
    {
        public ulong Length { get; }

        public Utf8String(string value) : base(IntPtr.Zero, true)
        {
            SetHandle(Marshal.StringToCoTaskMemUTF8(value));
            Length = (ulong)Encoding.UTF8.GetByteCount(value);
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle()
        {
            Marshal.FreeCoTaskMem(handle);
            return true;
        }
    }
}
