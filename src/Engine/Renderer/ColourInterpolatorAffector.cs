/*
 * Exposes six colour and time keyframes of a native particle affector as editable properties,
 * Item0 to Item5. Each property reads or writes the native object directly through the index-based
 * helpers below, using the pointer converted once in the constructor. No managed copy of any value
 * is kept, so every get reflects the current native state and every set takes effect at once.
 */
namespace Engine.Renderer;

using System;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Utils;
using Interop;

/// <summary>
/// Allows the colour of particles to be interpolated between an arbitrary 
/// number of colour-time pairs.
/// </summary>
public class ColourInterpolatorAffector : ParticleAffector
{
	/// <summary>
	/// Set once in the constructor and passed to every native getter and setter in this class;
	/// nothing here clears it.
	/// </summary>
	unsafe ColourInterpolatorAffectorNative* _affector;

	internal unsafe ColourInterpolatorAffector( ParticleSystem system, IntPtr nativePtr )
		: base( system, nativePtr )
	{
		// The raw affector pointer handed to the base is converted here once to the form the
		// interpolator's native calls take, so no accessor has to convert it again.
		_affector = (ColourInterpolatorAffectorNative*)ColourInterpolatorAffectorNative.castFromParticleAffector( nativePtr.ToPointer() );
	}

	// These methods are index-driven; the public interface is offered
	// through the explicit properties below.

	unsafe ColorValue GetColourAdjust( int index )
	{
		// Filled by the native call through the out parameter rather than returned by value.
		ColorValue ret;
		ColourInterpolatorAffectorNative.getColourAdjust( _affector, index, out ret );
		return ret;
	}
	/// <summary>
	/// The colour goes by reference, which is why each Color setter passes its value argument with
	/// ref.
	/// </summary>
	unsafe void SetColourAdjust( int index, ref ColorValue colour )
	{ ColourInterpolatorAffectorNative.setColourAdjust( _affector, index, ref colour ); }
	unsafe float GetTimeAdjust( int index )
	{ return ColourInterpolatorAffectorNative.getTimeAdjust( _affector, index ); }
	unsafe void SetTimeAdjust( int index, float time )
	{ ColourInterpolatorAffectorNative.setTimeAdjust( _affector, index, time ); }
	/// <summary>
	/// The designer converts this string into a ColorValue and treats an equal colour as unchanged;
	/// the default is not written to the native affector from here.
	/// </summary>
	[global::System.ComponentModel.DefaultValue( typeof( ColorValue ), "127 127 127 0" )]
	public ColorValue Item0Color
	{
		get { return GetColourAdjust( 0 ); }
		set { SetColourAdjust( 0, ref value ); }
	}

	/// <summary>
	/// The 0 to 1 range is enforced only by the editor; the setter does not clamp, so a value set
	/// from code goes to the native affector as given.
	/// </summary>
	[global::System.ComponentModel.Editor( typeof( SingleValueEditor ), typeof( global::System.Drawing.Design.UITypeEditor ) )]
	[global::System.ComponentModel.DefaultValue( 1f )]
	[EditorLimitsRange( 0, 1 )]
	public float Item0Time
	{
		get { return GetTimeAdjust( 0 ); }
		set { SetTimeAdjust( 0, value ); }
	}


	[global::System.ComponentModel.DefaultValue( typeof( ColorValue ), "127 127 127 0" )]
	public ColorValue Item1Color
	{
		get { return GetColourAdjust( 1 ); }
		set { SetColourAdjust( 1, ref value ); }
	}

	[global::System.ComponentModel.DefaultValue( 1f )]
	[global::System.ComponentModel.Editor( typeof( SingleValueEditor ), typeof( global::System.Drawing.Design.UITypeEditor ) )]
	[EditorLimitsRange( 0, 1 )]
	public float Item1Time
	{
		get { return GetTimeAdjust( 1 ); }
		set { SetTimeAdjust( 1, value ); }
	}

	/// <summary>
	/// Every slot follows the same pattern as slot 0, differing only in the index passed to the
	/// helpers.
	/// </summary>
	[global::System.ComponentModel.DefaultValue( typeof( ColorValue ), "127 127 127 0" )]
	public ColorValue Item2Color
	{
		get { return GetColourAdjust( 2 ); }
		set { SetColourAdjust( 2, ref value ); }
	}

	[EditorLimitsRange( 0, 1 )]
	[global::System.ComponentModel.DefaultValue( 1f )]
	[global::System.ComponentModel.Editor( typeof( SingleValueEditor ), typeof( global::System.Drawing.Design.UITypeEditor ) )]
	public float Item2Time
	{
		get { return GetTimeAdjust( 2 ); }
		set { SetTimeAdjust( 2, value ); }
	}

	[global::System.ComponentModel.DefaultValue( typeof( ColorValue ), "127 127 127 0" )]
	public ColorValue Item3Color
	{
		get { return GetColourAdjust( 3 ); }
		set { SetColourAdjust( 3, ref value ); }
	}

	[global::System.ComponentModel.Editor( typeof( SingleValueEditor ), typeof( global::System.Drawing.Design.UITypeEditor ) )]
	[EditorLimitsRange( 0, 1 )]
	[global::System.ComponentModel.DefaultValue( 1f )]
	public float Item3Time
	{
		get { return GetTimeAdjust( 3 ); }
		set { SetTimeAdjust( 3, value ); }
	}

	[global::System.ComponentModel.DefaultValue( typeof( ColorValue ), "127 127 127 0" )]
	public ColorValue Item4Color
	{
		get { return GetColourAdjust( 4 ); }
		set { SetColourAdjust( 4, ref value ); }
	}

	[EditorLimitsRange( 0, 1 )]
	[global::System.ComponentModel.Editor( typeof( SingleValueEditor ), typeof( global::System.Drawing.Design.UITypeEditor ) )]
	[global::System.ComponentModel.DefaultValue( 1f )]
	public float Item4Time
	{
		get { return GetTimeAdjust( 4 ); }
		set { SetTimeAdjust( 4, value ); }
	}

	/// <summary>
	/// Slot 5 is the highest index exposed here; the helpers are never called with an index above
	/// it.
	/// </summary>
	[global::System.ComponentModel.DefaultValue( typeof( ColorValue ), "127 127 127 0" )]
	public ColorValue Item5Color
	{
		get { return GetColourAdjust( 5 ); }
		set { SetColourAdjust( 5, ref value ); }
	}

	[EditorLimitsRange( 0, 1 )]
	[global::System.ComponentModel.DefaultValue( 1f )]
	[global::System.ComponentModel.Editor( typeof( SingleValueEditor ), typeof( global::System.Drawing.Design.UITypeEditor ) )]
	public float Item5Time
	{
		get { return GetTimeAdjust( 5 ); }
		set { SetTimeAdjust( 5, value ); }
	}
}
