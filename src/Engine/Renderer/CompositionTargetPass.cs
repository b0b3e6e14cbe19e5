namespace Engine.Renderer;

using System;
using System.Collections.Generic;
using Engine.MathEx;
using Engine.FileSystem;
using OgreInterop;
using OgreInterop2;

/// <summary>
/// Target passes define the rendering operations to take place when
/// outputting to a given target.
/// </summary>
/// <remarks>
/// These may be to the output target (i.e. the original viewport) or to an
/// offscreen texture.
/// </remarks>
public sealed class CompositionTargetPass
{
	public enum PassInputMode
	{
		/// <summary>
		/// No input texture.
		/// This means input textures of following passes can be accessed.
		/// </summary>
		None,
		/// <summary>
		/// Set the texture from the previous pass as an input.
		/// </summary>
		Previous
	};

	unsafe CompositionTargetPassNative* nativePtr;

	List<CompositionPass> passes;

	//

	internal unsafe CompositionTargetPass( CompositionTargetPassNative* ctp )
	{
		nativePtr = ctp;
	}

	internal unsafe void Dispose()
	{
		if( (IntPtr)nativePtr != IntPtr.Zero )
		{
			if( RendererWorld.Instance == null )
				Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

			if( passes != null )
			{
				foreach( CompositionPass pass in passes )
					pass.Dispose();
				passes = null;
			}
			nativePtr = null;
		}
		GC.SuppressFinalize( this );
	}


	/// <summary>
	/// Input mode of this pass.
	/// </summary>
	public unsafe PassInputMode InputMode
	{
		get { return CompositionTargetPassNative.getInputMode( nativePtr ); }
		set { CompositionTargetPassNative.setInputMode( nativePtr, value ); }
	}

	/// <summary>
	/// Name of texture to be the output from this pass, if any.
	/// </summary>
	public unsafe string OutputName
	{
		get
		{
			return NativeBridge.ReadOutString( CompositionTargetPassNative.getOutputName( nativePtr ) );
		}
		set { CompositionTargetPassNative.setOutputName( nativePtr, value ); }
	}
	/// <summary>
	/// Should we only execute this pass once?
	/// </summary>
	public unsafe bool OnlyInitial
	{
		get { return CompositionTargetPassNative.getOnlyInitial( nativePtr ); }
		set { CompositionTargetPassNative.setOnlyInitial( nativePtr, value ); }
	}
	/// <summary>
	/// Return list of ordered passes
	/// </summary>
	public unsafe List<CompositionPass> Passes
	{
		get
		{
			if( passes == null )
			{
				int numPasses = CompositionTargetPassNative.getNumPasses( nativePtr );
				passes = new List<CompositionPass>( numPasses );
				for( int n = 0; n < numPasses; n++ )
				{
					CompositionPassNative* p = (CompositionPassNative*)CompositionTargetPassNative.getPass( nativePtr, n );
					passes.Add( new CompositionPass( p ) );
				}
			}
			return passes;
		}
	}

	/// <summary>
	/// Append pass
	/// </summary>
	public unsafe CompositionPass CreatePass()
	{
		List<CompositionPass> l = this.Passes;

		CompositionPassNative* pass = (CompositionPassNative*)CompositionTargetPassNative.createPass( nativePtr );
		CompositionPass ret = new CompositionPass( pass );
		l.Add( ret );

		return ret;
	}

	/// <summary>
	/// Material scheme to use the set material in for passes.
	/// </summary>
	public unsafe string MaterialScheme
	{
		get { return NativeBridge.ReadOutString( CompositionTargetPassNative.getMaterialScheme( nativePtr ) ); }
		set { CompositionTargetPassNative.setMaterialScheme( nativePtr, value ); }
	}
};
