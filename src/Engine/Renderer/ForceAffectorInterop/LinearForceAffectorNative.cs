/*
 * Declares native imports for a linear force affector. castFromParticleAffector maps a particle
 * affector pointer to another void*, which the accessor calls take as their affector argument.
 */
using System.Runtime.InteropServices;

namespace Engine.Renderer.ForceAffectorInterop
{
    internal struct LinearForceAffectorNative
    {
        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreLinearForceAffector_castFromParticleAffector", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void* OgreLinearForceAffector_castFromParticleAffector(void* particleAffector);

        /// <summary>
        /// The enum crosses the boundary as its underlying integer, so the managed and native
        /// values must match one to one.
        /// </summary>
        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreLinearForceAffector_getForceApplication", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe Engine.Renderer.LinearForceAffector.ForceApplicationType OgreLinearForceAffector_getForceApplication(void* affector);

        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreLinearForceAffector_setForceApplication", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void OgreLinearForceAffector_setForceApplication(void* affector, Engine.Renderer.LinearForceAffector.ForceApplicationType forceApplication);

        /// <summary>
        /// With out, the native side writes the vector straight into the caller's Vec3, so the two
        /// struct layouts must match.
        /// </summary>
        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreLinearForceAffector_getForceVector", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void OgreLinearForceAffector_getForceVector(void* affector, out Engine.MathEx.Vec3 force);

        /// <summary>
        /// With ref, the call passes the address of the caller's vector rather than a copy of the
        /// struct.
        /// </summary>
        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreLinearForceAffector_setForceVector", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void OgreLinearForceAffector_setForceVector(void* affector, ref Engine.MathEx.Vec3 force);
    }
}
