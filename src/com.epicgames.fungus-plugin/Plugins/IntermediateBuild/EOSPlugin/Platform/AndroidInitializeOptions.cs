/*
 * Android initialization options: three raw function pointers named for allocating, reallocating
 * and releasing memory, a UTF-8 product name and version, a reserved pointer, and two nullable
 * settings that can be left unset.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Platform
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct AndroidInitializeOptions
	{
		public IntPtr AllocateMemoryFunction { get; set; }

		public IntPtr ReallocateMemoryFunction { get; set; }

		public IntPtr ReleaseMemoryFunction { get; set; }

		public Utf8String ProductName { get; set; }

		public Utf8String ProductVersion { get; set; }

		public IntPtr Reserved { get; set; }

		public AndroidInitializeOptionsSystemInitializeOptions? SystemInitializeOptions { get; set; }

		public InitializeThreadAffinity? OverrideThreadAffinity { get; set; }
	}
}
