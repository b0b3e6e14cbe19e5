/*
 * Binds native ribbon trail calls: viewing the trail as a billboard chain, setting the trail
 * length, attaching and detaching scene nodes, and reading or writing the per-index initial
 * colour, initial width, colour change and width change. Each per-index setting is one getter and
 * one setter that take the same index.
 */
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	internal struct OgreRibbonTrail
	{
		/// <summary>
		/// The returned pointer views the same trail as a billboard chain.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRibbonTrail_castToBillboardChain", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void* castToBillboardChain(
			void* _this);

		/// <summary>
		/// The length is a single float for the whole trail, not indexed like the colour and width
		/// settings.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRibbonTrail_getTrailLength", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe float getTrailLength(
			void* _this);

		[DllImport("OgreMain", EntryPoint = "OgreRibbonTrail_setTrailLength", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void setTrailLength(
			void* _this,
			float value);

		/// <summary>
		/// removeNode takes the same kind of node pointer to detach a node.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRibbonTrail_addNode", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void addNode(
			void* _this,
			void* node);

		[DllImport("OgreMain", EntryPoint = "OgreRibbonTrail_removeNode", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void removeNode(
			void* _this,
			void* node);

		/// <summary>
		/// Colour getters fill an out ColorValue, while setters pass the caller's value by
		/// reference, so no ColorValue is returned by value across the boundary. index is forwarded
		/// without a managed range check.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRibbonTrail_getInitialColour", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void getInitialColour(
			void* _this,
			int index,
			out ColorValue value);

		[DllImport("OgreMain", EntryPoint = "OgreRibbonTrail_setInitialColour", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void setInitialColour(
			void* _this,
			int index,
			ref ColorValue value);

		/// <summary>
		/// Width values are plain floats returned directly, unlike colours.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRibbonTrail_getInitialWidth", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe float getInitialWidth(
			void* _this,
			int index);

		[DllImport("OgreMain", EntryPoint = "OgreRibbonTrail_setInitialWidth", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void setInitialWidth(
			void* _this,
			int index,
			float value);

		/// <summary>
		/// getColourChange and setColourChange use the same index and ColorValue passing as the
		/// initial colour pair.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRibbonTrail_getColourChange", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void getColourChange(
			void* _this,
			int index,
			out ColorValue value);

		[DllImport("OgreMain", EntryPoint = "OgreRibbonTrail_setColourChange", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void setColourChange(
			void* _this,
			int index,
			ref ColorValue value);

		[DllImport("OgreMain", EntryPoint = "OgreRibbonTrail_getWidthChange", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe float getWidthChange(
			void* _this,
			int index);

		[DllImport("OgreMain", EntryPoint = "OgreRibbonTrail_setWidthChange", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void setWidthChange(
			void* _this,
			int index,
			float value);
	}
}
