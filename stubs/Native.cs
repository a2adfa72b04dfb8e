// Helpers shared by the managed stand-ins for the server's native libraries.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace NativeStubs
{
    static class Native
    {
        /// <summary>A NUL-ended UTF-8 string passed by the library, or null.</summary>
        public static string Str(IntPtr p)
        {
            if (p == IntPtr.Zero)
                return null;
            int n = 0;
            while (Marshal.ReadByte(p, n) != 0)
                n++;
            byte[] bytes = new byte[n];
            Marshal.Copy(p, bytes, 0, n);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>Writes s NUL-ended into a caller's buffer of size bytes; returns the bytes written.</summary>
        public static int Put(IntPtr buffer, string s, int size)
        {
            if (buffer == IntPtr.Zero || size <= 0)
                return 0;
            byte[] bytes = Encoding.UTF8.GetBytes(s ?? "");
            int n = Math.Min(bytes.Length, size - 1);
            Marshal.Copy(bytes, 0, buffer, n);
            Marshal.WriteByte(buffer, n, 0);
            return n;
        }

        /// <summary>A path as the library passes it, with this machine's separators.</summary>
        public static string LocalPath(string path)
        {
            return path == null ? null : path.Replace('\\', '/');
        }
    }
}
