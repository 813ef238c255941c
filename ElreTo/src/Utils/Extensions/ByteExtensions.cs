/*
 * Concatenates byte arrays into new arrays and converts between strings and UTF-8 bytes. The
 * public Add overloads fold their arguments left to right into the private two-array Add. C# picks
 * that private Add for any single byte[] argument, because its normal form beats the params
 * overloads. String pieces are UTF-8 encoded before they are appended.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ElreTo.Utils.Extensions
{
    public static class ByteExtensions
    {
        /// <summary>
        /// A null side returns the other array itself rather than a copy, and both null returns
        /// null.
        /// </summary>
        private static byte[] Add(this byte[] array1, byte[] array2)
        {
            if (array1 == null)
            {
                return array2;
            }
            if (array2 == null)
            {
                return array1;
            }
            var array3 = new byte[array1.Length + array2.Length];
            Array.Copy(array1, array3, array1.Length);
            Array.Copy(array2, 0, array3, array1.Length, array2.Length);
            return array3;
        }

        /// <summary>
        /// Elements that are neither byte[] nor string are skipped, nulls included. Example:
        /// Add(new byte[]{1}, "A", new byte[]{2}) gives {1, 65, 2}.
        /// </summary>
        public static byte[] Add(this byte[] array1, params object[] objects)
        {
            foreach (var obj in objects)
            {
                if (obj is byte[] bytes)
                {
                    array1 = Add(array1, bytes);
                }
                else if (obj is string str)
                {
                    array1 = Add(array1, str.ToBytes());
                }
            }

            return array1;
        }

        /// <summary>
        /// All strings are joined first and encoded once, so bytes.Add("\r\n") appends the two
        /// bytes 13 and 10.
        /// </summary>
        public static byte[] Add(this byte[] array, params string[] strings)
        {
            var sb = new StringBuilder();
            foreach (string s in strings)
            {
                sb.Append(s);
            }
            return array.Add(sb.ToString().ToBytes());
        }

        public static byte[] Add(this byte[] array1, params byte[][] arrays)
        {
            foreach (var array in arrays)
            {
                array1 = array1.Add(array);
            }
            return array1;
        }

        /// <summary>
        /// Unlike Add, bytes must be non-null here, because List.AddRange rejects null. A null
        /// addBytes returns the same array unchanged.
        /// </summary>
        public static byte[] AddBytes(this byte[] bytes, byte[] addBytes)
        {
            if (addBytes == null)
            {
                return bytes;
            }
            var ret = new List<byte>();
            ret.AddRange(bytes);
            ret.AddRange(addBytes);
            return ret.ToArray();
        }

        /// <summary>
        /// A null or empty value returns the original array; otherwise the value's UTF-8 bytes are
        /// appended.
        /// </summary>
        public static byte[] AddBytes(this byte[] bytes, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return bytes;
            }
            var ret = new List<byte>();
            ret.AddRange(bytes);
            ret.AddRange(Encoding.UTF8.GetBytes(value));
            return ret.ToArray();
        }

        public static byte[] AddLF(this byte[] bytes)
        {
            return bytes.Add("\n");
        }

        public static byte[] AddCrLF(this byte[] bytes)
        {
            return bytes.Add("\r\n");
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static byte[] ToBytes(this string source)
        {
            return Encoding.UTF8.GetBytes(source);
        }
        public static string ToUTF8(this byte[] array)
        {
            return Encoding.UTF8.GetString(array);
        }        
    }
}
