/*
 * Declares native imports for a rotation affector: one cast from a particle affector pointer, then
 * getter and setter pairs for a rotation speed range and a rotation range. Each range is split
 * into a start and an end value. Every value is a float passed or returned by value, and each call
 * takes the affector pointer first.
 */
using System.Runtime.InteropServices;

namespace Engine.Renderer.RotationAffectorInterop
{
	internal struct RotationAffectorNative
	{
        /// <summary>
        /// The returned void* is the affector argument taken by every accessor below.
        /// </summary>
        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreRotationAffector_castFromParticleAffector", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void* OgreRotationAffector_castFromParticleAffector(void* particleAffector);

        /// <summary>
        /// Start and end are set by separate calls, and nothing here checks them against each
        /// other, so keeping start at or below end is the caller's job.
        /// </summary>
        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreRotationAffector_getRotationSpeedRangeStart", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe float OgreRotationAffector_getRotationSpeedRangeStart(void* affector);

        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreRotationAffector_setRotationSpeedRangeStart", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void OgreRotationAffector_setRotationSpeedRangeStart(void* affector, float value);

        /// <summary>
        /// This reads only the upper bound of the speed range. A caller needing both bounds makes
        /// two native calls.
        /// </summary>
        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreRotationAffector_getRotationSpeedRangeEnd", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe float OgreRotationAffector_getRotationSpeedRangeEnd(void* affector);

        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreRotationAffector_setRotationSpeedRangeEnd", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void OgreRotationAffector_setRotationSpeedRangeEnd(void* affector, float value);

        /// <summary>
        /// The rotation range is a second start and end pair, kept apart from the speed range
        /// above.
        /// </summary>
        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreRotationAffector_getRotationRangeStart", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe float OgreRotationAffector_getRotationRangeStart(void* affector);

        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreRotationAffector_setRotationRangeStart", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void OgreRotationAffector_setRotationRangeStart(void* affector, float value);

        /// <summary>
        /// This reads only the end of the rotation range. Its start comes from the getter above.
        /// </summary>
        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreRotationAffector_getRotationRangeEnd", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe float OgreRotationAffector_getRotationRangeEnd(void* affector);

        /// <summary>
        /// The setter writes only the end. A new range set by start first may briefly hold an end
        /// below its start.
        /// </summary>
        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreRotationAffector_setRotationRangeEnd", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void OgreRotationAffector_setRotationRangeEnd(void* affector, float value);
	}
}
