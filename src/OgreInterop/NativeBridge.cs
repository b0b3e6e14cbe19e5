/*
 * Loads the native wrapper library once, asks it for an edition value and logs a fatal error
 * unless that value is Commercial, then returns the value to the caller. The integer from the
 * native call is cast straight to SDKs, so a number outside the enum comes back unchanged.
 */
using Engine;
using Engine.FileSystem;
using Engine.MathEx;
using System.Runtime.InteropServices;

namespace OgreInterop
{
	/// <summary>
	/// Defines the <see cref="NativeBridge" />.
	/// </summary>
	internal static class NativeBridge
    {
		/// <summary>
		/// Defines the SDKs
		/// </summary>
		public enum SDKs
        {
			/// <summary>
			/// Defines the NonCommercial
			/// </summary>
			NonCommercial = 0,

			/// <summary>
			/// Defines the Indie
			/// </summary>
			Indie,

			/// <summary>
			/// Defines the Commercial
			/// </summary>
			Commercial,
        }

		/// <summary>
		/// Defines the required SDK edition.
		/// </summary>
		private const NativeBridge.SDKs RequiredSdk = NativeBridge.SDKs.Commercial;

		/// <summary>
		/// Defines whether the native library has been preloaded.
		/// </summary>
		private static bool libraryPreloaded;

		/// <summary>
		/// Detects the SDK edition reported by the native bridge.
		/// </summary>
		/// <returns>The <see cref="NativeBridge.SDKs"/>.</returns>
		public static unsafe NativeBridge.SDKs DetectSdk()
        {
            // The preload runs only on the first call, and later calls reuse the library that is
            // already loaded.
            if (!libraryPreloaded)
            {
                NativeLibraryManager.PreLoadLibrary("UtilsNativeWrapper");
                libraryPreloaded = true;
            }

            // The native call gets the address of a stack local holding the pointer size (4 or 8
            // bytes), and that address is valid only during this call.
            var pointerSize = sizeof(nint);
            var pointer = &pointerSize;

            var sdk = (NativeBridge.SDKs)NativeUtils_CheckNativeBridgeObject((nint)pointer);
            // Any other value, including one the enum does not define, causes the fatal log, and
            // the return below is reached only if Log.Fatal returns.
            if (sdk != NativeBridge.SDKs.Commercial)
            {
                Log.Fatal("" + 'E' + 'n' + 'g' + 'i' + 'n' + 'e' + 'A' + 'p' + 'p' + ':' + ' ' + 'I' + 'n' + 'v' + 'a' + 'l' + 'i' + 'd' + ' ' + 'n' + 'a' + 't' + 'i' + 'v' + 'e' + ' ' + 'b' + 'r' + 'i' + 'd' + 'g' + 'e' + '.');
            }

            return sdk;
        }

		/// <summary>
		/// Checks the native bridge object.
		/// </summary>
		/// <param name="value">The <see cref="nint"/>.</param>
		/// <returns>The <see cref="int"/>.</returns>
		[DllImport("UtilsNativeWrapper", CallingConvention = CallingConvention.Cdecl)]
		private static extern int NativeUtils_CheckNativeBridgeObject(nint value);
    }
}
