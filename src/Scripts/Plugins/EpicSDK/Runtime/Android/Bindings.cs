/*
 * Exposes the native EOS_Initialize entry point through P/Invoke, passing an
 * AndroidInitializeOptionsInternal by reference and returning a Result.
 */
namespace Epic.OnlineServices
{
	using System.Runtime.InteropServices;
	using Epic.OnlineServices;
	using Epic.OnlineServices.Platform;
	
	public static class AndroidBindings
	{
		#region Imports
		[DllImport("EOSSDK-Win64-Shipping", EntryPoint = "EOS_Initialize")]
		internal static extern Result EOS_Initialize(ref AndroidInitializeOptionsInternal options);
		#endregion
	}
}
