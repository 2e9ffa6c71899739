using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;


/// @file 
/// @brief Enthält die Klasse BuildDateTime.
/// @ingroup ThyroHelperLibrary

namespace ThyroServiceLibrary.HelperClass
{
    /// @brief Klasse für das Erzeugungsdatum der Library.
    /// @ingroup ThyroHelperLibrary
    public static class BuildDateTime
    {
        #region Internal helpers to evaluate the Portable Executable (PE) header

        private static bool s_bReadDateTime = false;
        private static DateTime s_oBuildDateTime;
        private static Assembly s_oAssembly;

        [StructLayout(LayoutKind.Sequential)]
        private struct _IMAGE_FILE_HEADER
        {
            public UInt16 Machine;
            public UInt16 NumberOfSections;
            public UInt32 TimeDateStamp;
            public UInt32 PointerToSymbolTable;
            public UInt32 NumberOfSymbols;
            public UInt16 SizeOfOptionalHeader;
            public UInt16 Characteristics;
        }

        /// <summary>
        /// Löscht die Struktur _IMAGE_FILE_HEADER.
        /// </summary>
        private static void ClearStruct()
        {
            _IMAGE_FILE_HEADER header;
            header = new _IMAGE_FILE_HEADER();
            header.Machine = 0;
            header.NumberOfSections = 0;
            header.TimeDateStamp = 0;
            header.PointerToSymbolTable = 0;
            header.NumberOfSymbols = 0;
            header.SizeOfOptionalHeader = 0;
            header.Characteristics = 0;
        }

        #endregion

        /// @brief Liest das Erzeugungsdatum des angegebenen Assemblys, wenn nicht schon erfolgt.
        /// @param assembly Der Assembly, von dem das Erzeugungsdatum gelesen werden soll.
        /// @return Das Erzeugungsdatum des Assemblys.
        public static DateTime GetBuildDateTime(Assembly assembly)
        {
            // The cache holds one assembly only. A call with a different assembly rereads the file
            // and replaces the cached value, so alternating between two assemblies reads the file
            // on every call.
            if (!s_bReadDateTime || s_oAssembly != assembly)
            {
                s_oBuildDateTime = ReadBuildDateTime(assembly);
                s_oAssembly = assembly;
                s_bReadDateTime = true;
            }
            return s_oBuildDateTime;
        }

        /// @brief Liest das Erzeugungsdatum des angegebenen Assemblys.
        /// @param assembly Der Assembly, von dem das Erzeugungsdatum gelesen werden soll.
        /// @return Das Erzeugungsdatum des Assemblys.
        public static DateTime ReadBuildDateTime(Assembly assembly)
        {
            if (File.Exists(assembly.Location))
            {
                // The buffer must hold the file header and also the 4-byte offset read first,
                // hence the maximum of both sizes.
                byte[] dataRead = new byte[Math.Max(Marshal.SizeOf(typeof(_IMAGE_FILE_HEADER)), 4)];
                using (FileStream stream = new FileStream(assembly.Location, FileMode.Open, FileAccess.Read))
                {
                    // Offset 0x3c in the DOS header holds the file offset of the PE signature.
                    stream.Position = 0x3c;
                    stream.Read(dataRead, 0, 4);
                    stream.Position = BitConverter.ToUInt32(dataRead, 0);
                    // This skips the 4-byte PE signature so the next read starts at the file
                    // header.
                    stream.Read(dataRead, 0, 4);
                    stream.Read(dataRead, 0, dataRead.Length);
                }
                // The buffer is pinned so its address stays valid while PtrToStructure copies from
                // it.
                GCHandle gcHandle = GCHandle.Alloc(dataRead, GCHandleType.Pinned);
                try
                {
                    _IMAGE_FILE_HEADER fileHeader = (_IMAGE_FILE_HEADER)Marshal.PtrToStructure(
                        gcHandle.AddrOfPinnedObject(),
                        typeof(_IMAGE_FILE_HEADER));
                    // TimeDateStamp counts seconds since 1970-01-01 UTC and is shown in local
                    // time. For example, 86400 gives 1970-01-02 00:00 UTC. The product is computed
                    // as long, so it does not overflow.
                    return TimeZone.CurrentTimeZone.ToLocalTime(
                        new DateTime(1970, 1, 1) + new TimeSpan(fileHeader.TimeDateStamp * TimeSpan.TicksPerSecond));
                }
                finally
                {
                    gcHandle.Free();
                }
            }
            // When no file exists at the assembly location, the default DateTime is returned
            // instead of throwing.
            return new DateTime();
        }


    }
}
