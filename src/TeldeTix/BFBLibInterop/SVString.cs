/*
 * Represents UTF-8 text as a byte count plus an unmanaged pointer, so it can be passed to native
 * code. Alloc copies a managed string into memory from AllocHGlobal, and the caller releases it
 * with Free or TryFree. The implicit conversion copies the bytes back into a managed string.
 */
using System;
using System.Runtime.InteropServices;

namespace TeldeTix.BFBLibInterop
{
    /// <summary>
    /// A string representation that can be passed over
    /// the interop boundary. You are responsible for
    /// freeing memory.
    /// </summary>
    public struct SVString
    {
        /// <summary>
        /// Number of UTF-8 bytes at Data; Alloc writes no terminating zero.
        /// </summary>
        public int Length;
        public IntPtr Data;

        /// <summary>
        /// Shared one-byte buffer holding a zero, allocated on first access and then reused. Its
        /// Length stays 0, so TryFree returns false for it and Free throws.
        /// </summary>
        private static SVString empty;
        public static SVString Empty
        {
            get {
                if (SVString.empty.Data != IntPtr.Zero)
                    return SVString.empty;

                SVString.empty.Data = Marshal.AllocHGlobal(1);
                Marshal.WriteByte(SVString.empty.Data, (byte)0);

                return SVString.empty;
            }
        }

        /// <summary>
        /// Allocates memory for the specified string. You will need
        /// to call SVString.Free to release this memory
        /// </summary>
        /// <param name="text">The string to copy</param>
        /// <returns>An SVString</returns>
        public static SVString Alloc(string text)
        {
            var svstr = new SVString();

            // Null gives a zero SVString, which converts back to null. Empty text gives the shared
            // Empty value, which converts back to an empty string.
            if (text == null)
            {
                return svstr;
            }

            if (text.Length == 0)
            {
                return SVString.Empty;
            }

            var utf8 = System.Text.Encoding.UTF8.GetBytes(text);

            // Length counts bytes, not chars; e.g. "é" becomes two UTF-8 bytes, so Length is 2.
            svstr.Data = Marshal.AllocHGlobal(utf8.Length);
            svstr.Length = utf8.Length;

            Marshal.Copy(utf8, 0, svstr.Data, utf8.Length);

            return svstr;
        }

        public static void Free(ref SVString str)
        {
            if (str.Data == IntPtr.Zero)
            {
                throw new System.NullReferenceException("str.Data");
            }

            if (str.Length <= 0)
            {
                throw new System.ArgumentException("str.Length");
            }

            TryFree(ref str);
        }

        public static bool TryFree(ref SVString str)
        {
            if (str.Data == IntPtr.Zero)
            {
                // Already freed or never allocated
                return false;
            }

            if (str.Length <= 0)
            {
                return false;
            }

            Marshal.FreeHGlobal(str.Data);

            // Resetting the caller's copy through ref makes a second TryFree on it return false
            // instead of freeing the memory twice.
            str = new SVString();

            return true;
        }

        public static implicit operator string (SVString str)
        {
            if (str.Data == IntPtr.Zero)
            {
                return null;
            }

            if (str.Length < 0)
            {
                throw new System.ArgumentOutOfRangeException("str.Length");
            }

            if (str.Length == 0)
            {
                return String.Empty;
            }

            var utf8 = new byte[str.Length];
            Marshal.Copy(str.Data, utf8, 0, utf8.Length);

            return System.Text.Encoding.UTF8.GetString(utf8);
        }
    }
}
