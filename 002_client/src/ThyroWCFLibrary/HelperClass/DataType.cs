using System;
using System.Runtime.InteropServices;

namespace ThyroWCFLibrary.HelperClass
{
    public static class DataType 
    {
        /// <summary>
        /// Converts a float value to an integer value keeping its raw-value.
        /// </summary>
        /// <param name="fIn">The value to convert.</param>
        /// <returns>The integer value with the raw-data from "<paramref name="fIn"/>".</returns>
        public static UInt64 GetU64(float fIn)
        {
            DataTypeConvert u2f;
            // Clears all 8 bytes first, because the float fills only the first 4. On little-endian
            // hardware the upper 32 bits of the result are therefore always zero.
            u2f.u64 = 0;
            u2f.f32 = fIn;
            return u2f.u64;
        }
        /// <summary>
        /// Converts a double value to an integer value keeping its raw-value.
        /// </summary>
        /// <param name="dIn">The value to convert.</param>
        /// <returns>The integer value with the raw-data from "<paramref name="dIn"/>".</returns>
        public static UInt64 GetU64(double dIn)
        {
            DataTypeConvert u2f;
            u2f.u64 = 0;
            u2f.f64 = dIn;
            return u2f.u64;
        }
        /// <summary>
        /// Converts a integer value to an float value keeping its raw-value.
        /// </summary>
        /// <param name="unIn">The value to convert.</param>
        /// <returns>The float value with the raw-data from "<paramref name="unIn"/>".</returns>
        public static float GetF32(UInt64 unIn)
        {
            DataTypeConvert u2f;
            // Only satisfies definite assignment so f32 can be read. The next line overwrites it,
            // and only the first 4 bytes of unIn become the float.
            u2f.f32 = 0;
            u2f.u64 = unIn;
            return u2f.f32;
        }
        /// <summary>
        /// Converts a integer value to an double value keeping its raw-value.
        /// </summary>
        /// <param name="unIn">The value to convert.</param>
        /// <returns>The double value with the raw-data from "<paramref name="unIn"/>".</returns>
        public static double GetF64(UInt64 unIn)
        {
            DataTypeConvert u2f;
            // Only satisfies definite assignment. The next line overwrites all 8 bytes.
            u2f.f64 = 0;
            u2f.u64 = unIn;
            return u2f.f64;
        }
        /// <summary>
        /// All three fields share offset 0, so writing one and reading another reinterprets the
        /// same bytes without numeric conversion.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct DataTypeConvert
        {
            [FieldOffset(0)]
            public UInt64 u64;
            [FieldOffset(0)]
            public Single f32;
            [FieldOffset(0)]
            public Double f64;
        }
    }
}
