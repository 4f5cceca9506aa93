/*
 * Small interop and display helpers. The IntPtr extensions turn unmanaged memory into managed
 * strings or byte arrays, returning null for a zero pointer instead of reading it. The enum
 * extension finds the display text of a value by reflection.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace PrineVan
{
    internal static class IntPtrExtensions
    {
        /// <summary>
        /// Reads NUL-terminated UTF-8 text; null for a zero pointer.
        /// </summary>
        public static string? GetUtf8String(this IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(ptr);
        }

        public static string? GetUtf8String(this IntPtr ptr, ulong size)
        {
            // The size is a byte count and must fit in an int; the text is decoded from exactly
            // that many bytes instead of ending at a terminator.
            return ptr == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(ptr, (int)size);
        }

        public static byte[]? GetBytes(this IntPtr ptr, ulong length)
        {
            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            // The caller owns the new array, and the native buffer is left untouched.
            var bytes = new byte[length];
            Marshal.Copy(ptr, bytes, 0, (int)length);
            return bytes;
        }
    }

    internal static class EnumExtensions
    {
        /// <summary>
        /// The text of the value's [Description], or its name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            // A value with no single named member, such as a combination of flags or an undefined
            // number, has no field, so its ToString text is returned.
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
            return attribute?.Description ?? value.ToString();
        }
    }
}
