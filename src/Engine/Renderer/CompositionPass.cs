namespace Engine.Renderer;

using System;
using Engine.MathEx;
using Engine.FileSystem;
using OgreInterop2;

/// <summary>
/// Pass definition.
/// </summary>
public sealed class CompositionPass
{
	public enum PassType
	{
		/// <summary>
		/// Clear the buffers
		/// </summary>
		Clear,
		/// <summary>
		/// Render a fullscreen quad for stencilling
		/// </summary>
		Stencil,
		/// <summary>
		/// Render the results of the scene
		/// </summary>
		RenderScene,
		/// <summary>
		/// Render a fullscreen quad
		/// </summary>
		RenderQuad
	};

	unsafe CompositionPassNative* nativePtr;

	//

	internal unsafe CompositionPass( CompositionPassNative* pass )
	{
		nativePtr = pass;
	}

	internal unsafe void Dispose()
	{
		if( (IntPtr)nativePtr != IntPtr.Zero )
		{
			if( RendererWorld.Instance == null )
				Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

			nativePtr = null;
		}
		GC.SuppressFinalize( this );
	}


	/// <summary>
	/// Type of pass
	/// </summary>
	public unsafe PassType Type
	{
		get
		{
			return CompositionPassNative.getType( nativePtr );
		}
		set
		{
			CompositionPassNative.setType( nativePtr, value );
		}
	}

	/// <summary>
	/// Material name to use during this pass (quad materials only)
	/// </summary>
	public unsafe string MaterialName
	{
		get
		{
			return NativeBridge.ReadOutString( CompositionPassNative.getMaterialName( nativePtr ) );
		}
		set
		{
			CompositionPassNative.setMaterialName( nativePtr, value );
		}
	}

	//

	public unsafe void SetInput( int id, string input )
	{
		CompositionPassNative.setInput( nativePtr, id, input );
	}

	/// <summary>
	/// Release attached texture input.
	/// </summary>
	/// <remarks>
	/// This is useful if you want to plug this passes results into a later technique, read them but replace them in your
	/// own compositor. Be careful not to create dependency problems if you do this!
	/// </remarks>
	public void SetInput( int id )
	{
		SetInput( id, "" );
	}

	/// <summary>
	/// Accessor for pass identifier. 0 by default, so don’t use this value to override any system passes.
	/// </summary>
	public unsafe uint Identifier
	{
		get
		{
			return CompositionPassNative.getIdentifier( nativePtr );
		}
		set
		{
			CompositionPassNative.setIdentifier( nativePtr, value );
		}
	}
};
