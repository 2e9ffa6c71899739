/*
 * Reads an assembly's build time from the link timestamp in its PE/COFF file header on disk.
 * GetBuildDateTime caches the result of ReadBuildDateTime for the last assembly asked about.
 * ReadBuildDateTime finds the header through the DOS header pointer, then copies its bytes into a
 * sequential struct.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;

namespace ThyroWCFLibrary.HelperClass
{
	public static class BuildDateTime
	{
		//*************
		//* Variables * 
		//************* 

		static DateTime s_oBuildDateTime;

		/// <summary>
		/// Compared by reference, so a call for a different assembly re-reads the file and replaces
		/// the cached value.
		/// </summary>
		static Assembly s_oAssembly;

		static bool s_bReadDateTime = false;

		//***********
		//* Structs * 
		//***********

		[StructLayout(LayoutKind.Sequential)]
		private struct _IMAGE_FILE_HEADER 
		{
			public UInt16  Machine;
			public UInt16  NumberOfSections;
			/// <summary>
			/// Seconds since the Unix epoch (UTC), as the PE/COFF format defines it.
			/// </summary>
			public UInt32  TimeDateStamp;
			public UInt32  PointerToSymbolTable;
			public UInt32  NumberOfSymbols;
			public UInt16  SizeOfOptionalHeader;
			public UInt16  Characteristics;
		};

		//*************
		//* Functions * 
		//************* 

		private static void 
		ClearStruct()
		{
			_IMAGE_FILE_HEADER structIMAGE_FILE_HEADER;

			structIMAGE_FILE_HEADER			= new _IMAGE_FILE_HEADER();
			structIMAGE_FILE_HEADER.Machine = 0;
			structIMAGE_FILE_HEADER.NumberOfSections = 0;
			structIMAGE_FILE_HEADER.TimeDateStamp = 0;
			structIMAGE_FILE_HEADER.PointerToSymbolTable = 0;
			structIMAGE_FILE_HEADER.NumberOfSymbols = 0;
			structIMAGE_FILE_HEADER.SizeOfOptionalHeader = 0;
			structIMAGE_FILE_HEADER.Characteristics = 0;
		}

		public static DateTime 
		GetBuildDateTime(Assembly assembly)
		{
			if (s_bReadDateTime == false || s_oAssembly != assembly)
			{
				s_oBuildDateTime	= ReadBuildDateTime(assembly);
				s_oAssembly	= assembly;
				s_bReadDateTime	= true;
			}
			return s_oBuildDateTime;
		}

		/// <summary>
		/// Gets the build datetime of the passed assembly
		/// </summary>
		/// <param name="assembly">Assembly to get build datetime from</param>
		/// <returns>Build DateTime of the assembly</returns> 
		public static DateTime 
		ReadBuildDateTime(Assembly assembly)
		{
			DateTime	retVal;
			string filePath = assembly.Location;

			if (File.Exists(filePath))
			{
				// The struct marshals to 20 bytes, but the buffer must also hold the 4-byte offset
				// read first.
				byte[] buffer = new byte[Math.Max(Marshal.SizeOf(typeof(_IMAGE_FILE_HEADER)), 4)];
				using (FileStream fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
				{
					// Offset 0x3C of the DOS header holds the file position of the PE signature.
					fileStream.Position = 0x3C;
					fileStream.Read(buffer, 0, 4);
					fileStream.Position = BitConverter.ToUInt32(buffer, 0); // COFF header offset
					// Reading past the 4-byte signature leaves the stream at the start of the COFF
					// file header.
					fileStream.Read(buffer, 0, 4); // "PE\0\0"
					fileStream.Read(buffer, 0, buffer.Length);
				}
				// Pinning keeps the array's address fixed while PtrToStructure copies from it.
				var pinnedBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);
				try {
					_IMAGE_FILE_HEADER coffHeader = (_IMAGE_FILE_HEADER)Marshal.PtrToStructure(pinnedBuffer.AddrOfPinnedObject(), typeof(_IMAGE_FILE_HEADER));

					// A stamp of 3600 gives one hour past the epoch, then shifted to local time.
					retVal = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1) + new TimeSpan(coffHeader.TimeDateStamp * TimeSpan.TicksPerSecond));
				}
				finally
				{
					pinnedBuffer.Free();
				}
			}
			else
				return new DateTime(); //bit of a hack but works for our purposes

			return retVal;
		}
	}
}
