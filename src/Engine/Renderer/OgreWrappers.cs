/*
 * Declares the managed side of a flat C interface exported by the native OgreMain library. Each
 * struct groups the entry points for one native class and holds nothing but static P/Invoke
 * declarations. Every function takes a raw native pointer as its first argument, named _this, or
 * root in the compositor manager. Callers keep these pointers and pass them back; nothing here
 * tracks whether they are still valid. Getters and create calls return further void* handles,
 * which feed the matching struct's functions. That lets callers walk chains such as compositor to
 * technique to target pass to pass, with values crossing as blittable structs, wide strings going
 * in and raw IntPtr strings coming out.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;
using OgreQuaternion = OgreInterop2.QuaternionData;

namespace Engine.Renderer
{
	/// <summary>
	/// Bone entry points. The struct has no instance fields and only groups static externs; it is
	/// marked unsafe because the signatures use void*. Position and scale come back as pointers
	/// into native memory, while orientation is copied out through an out parameter.
	/// </summary>
	unsafe struct OgreBone
	{
		/// <summary>
		/// The name arrives as a raw pointer; the marshaler neither converts nor frees an IntPtr
		/// return, so the caller reads the characters itself.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBone_getName", CallingConvention = CallingConvention.Cdecl )]
		public extern static IntPtr getName( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreBone_getHandle", CallingConvention = CallingConvention.Cdecl )]
		public extern static ushort getHandle( void* _this );
		/// <summary>
		/// Returns the address of native vector data rather than a copy; dereferencing it as a Vec3
		/// relies on Vec3 having the same field layout as the native vector.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBone_getPosition", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* getPosition( void* _this );
		/// <summary>
		/// Passing by ref hands the native side the address of the caller's vector, so no managed
		/// copy is marshaled and the layout again has to match exactly.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBone_setPosition", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setPosition( void* _this, ref Vec3 value );
		/// <summary>
		/// Orientation is filled through out, so C# treats the variable as assigned after the call
		/// regardless of what the native side writes.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBone_getOrientation", CallingConvention = CallingConvention.Cdecl )]
		public extern static void getOrientation( void* _this, out OgreQuaternion value );
		[DllImport( "OgreMain", EntryPoint = "OgreBone_setOrientation", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setOrientation( void* _this, ref OgreQuaternion value );
		[DllImport( "OgreMain", EntryPoint = "OgreBone_getScale", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* getScale( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreBone_setScale", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setScale( void* _this, ref Vec3 value );
		/// <summary>
		/// The native flag is one byte; without U1 the default bool marshaling would read a
		/// four-byte Win32 BOOL and could pick up unrelated upper bytes.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBone_isManuallyControlled", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public extern static bool isManuallyControlled( void* _this );
		/// <summary>
		/// U1 makes the argument go across as a single byte, matching the getter above.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBone_setManuallyControlled", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setManuallyControlled( void* _this, [MarshalAs( UnmanagedType.U1 )] bool value );
		/// <summary>
		/// The derived getters report the transform combined through the parent chain, using the
		/// same pointer or out forms as their local counterparts.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBone_getDerivedPosition", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* getDerivedPosition( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreBone_getDerivedOrientation", CallingConvention = CallingConvention.Cdecl )]
		public extern static void getDerivedOrientation( void* _this, out OgreQuaternion value );
		[DllImport( "OgreMain", EntryPoint = "OgreBone_getDerivedScale", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* getDerivedScale( void* _this );
		/// <summary>
		/// The parent comes back as another native handle usable with these same functions.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBone_getParent", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* getParent( void* _this );
		/// <summary>
		/// Both arguments are native handles; the call links child under _this on the native side.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBone_addChild", CallingConvention = CallingConvention.Cdecl )]
		public extern static void addChild( void* _this, void* child );
	}

	/// <summary>
	/// Camera entry points, mixing pointer returns for positions with out parameters for directions
	/// and orientations.
	/// </summary>
	unsafe struct OgreCamera
	{
		/// <summary>
		/// A dedicated native cast is used because under C++ inheritance the base-class subobject
		/// can sit at a different address than the camera itself, so reusing _this for base-class
		/// functions would not be equivalent.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_castToMovableObject", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* castToMovableObject( void* _this );
		/// <summary>
		/// Same reasoning as the movable-object cast: the returned pointer is the one to pass to
		/// frustum-level functions.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_castToFrustum", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* castToFrustum( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getName", CallingConvention = CallingConvention.Cdecl )]
		public extern static IntPtr getName( void* _this );
		/// <summary>
		/// Like the bone getters, these return an address into native memory that the caller
		/// dereferences as a Vec3.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getPosition", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* getPosition( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getDerivedPosition", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* getDerivedPosition( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_setPosition", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setPosition( void* _this, ref Vec3 value );
		/// <summary>
		/// Directions are copied into an out Vec3 instead of being exposed as a pointer, unlike
		/// position.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getDirection", CallingConvention = CallingConvention.Cdecl )]
		public extern static void getDirection( void* _this, out Vec3 value );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getDerivedDirection", CallingConvention = CallingConvention.Cdecl )]
		public extern static void getDerivedDirection( void* _this, out Vec3 value );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_setDirection", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setDirection( void* _this, ref Vec3 value );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getUp", CallingConvention = CallingConvention.Cdecl )]
		public extern static void getUp( void* _this, out Vec3 value );
		/// <summary>
		/// useFixed is a one-byte bool and fixedAxis is passed by address; both travel together in
		/// a single call.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_setFixedYawAxis", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setFixedYawAxis( void* _this, [MarshalAs( UnmanagedType.U1 )] bool useFixed, ref Vec3 fixedAxis );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_lookAt", CallingConvention = CallingConvention.Cdecl )]
		public extern static void lookAt( void* _this, ref Vec3 targetPoint );
		/// <summary>
		/// The bool result is marshaled as one byte; the four screen-space bounds are written
		/// through out parameters.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_projectSphere_Old", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public extern static bool projectSphere_Old( void* _this, ref Vec3 sphereCenter, float sphereRadius, out float left, out float top, out float right, out float bottom );
		/// <summary>
		/// The screen position is passed by address and the Ray struct is filled in place, so Ray's
		/// layout must match the native ray.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getCameraToViewportRay", CallingConvention = CallingConvention.Cdecl )]
		public extern static void getCameraToViewportRay( void* _this, ref Vec2 screenPosition, out Ray ray );
		/// <summary>
		/// The enum is marshaled as its underlying integer, so PolygonMode values have to line up
		/// with the native enumeration.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getPolygonMode", CallingConvention = CallingConvention.Cdecl )]
		public extern static PolygonMode getPolygonMode( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_setPolygonMode", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setPolygonMode( void* _this, PolygonMode value );
		/// <summary>
		/// EntryPoint binds the exported symbol, which leaves the managed name free to carry the
		/// leading underscore.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getNumRenderedFaces", CallingConvention = CallingConvention.Cdecl )]
		public extern static uint _getNumRenderedFaces( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getNumRenderedBatches", CallingConvention = CallingConvention.Cdecl )]
		public extern static uint _getNumRenderedBatches( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getOrientation", CallingConvention = CallingConvention.Cdecl )]
		public extern static void getOrientation( void* _this, out OgreQuaternion value );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getDerivedOrientation", CallingConvention = CallingConvention.Cdecl )]
		public extern static void getDerivedOrientation( void* _this, out OgreQuaternion value );
		/// <summary>
		/// The index comes back as a plain int from the native camera.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getDirectionalLightPSSMTextureIndex", CallingConvention = CallingConvention.Cdecl )]
		public extern static int getDirectionalLightPSSMTextureIndex( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getLodBias", CallingConvention = CallingConvention.Cdecl )]
		public extern static float getLodBias( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_setLodBias", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setLodBias( void* _this, float value );
	}

	/// <summary>
	/// Affector wrappers start from a generic particle-affector pointer; castFromParticleAffector
	/// turns it into the specific type's pointer used by the other functions in the struct.
	/// </summary>
	unsafe struct OgreColourFaderAffector
	{
		[DllImport( "OgreMain", EntryPoint = "OgreColourFaderAffector_castFromParticleAffector", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* castFromParticleAffector( void* source );
		/// <summary>
		/// The adjust value is exchanged as a Vec4, read through out and written by ref.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreColourFaderAffector_getAdjust", CallingConvention = CallingConvention.Cdecl )]
		public extern static void getAdjust( void* _this, out Vec4 value );
		[DllImport( "OgreMain", EntryPoint = "OgreColourFaderAffector_setAdjust", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setAdjust( void* _this, ref Vec4 value );
	}

	/// <summary>
	/// Same cast pattern as the single fader, but with two separate adjust vectors, each with its
	/// own getter and setter.
	/// </summary>
	unsafe struct OgreColourFaderAffector2
	{
		[DllImport( "OgreMain", EntryPoint = "OgreColourFaderAffector2_castFromParticleAffector", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* castFromParticleAffector( void* source );
		[DllImport( "OgreMain", EntryPoint = "OgreColourFaderAffector2_getAdjust1", CallingConvention = CallingConvention.Cdecl )]
		public extern static void getAdjust1( void* _this, out Vec4 value );
		[DllImport( "OgreMain", EntryPoint = "OgreColourFaderAffector2_setAdjust1", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setAdjust1( void* _this, ref Vec4 value );
		[DllImport( "OgreMain", EntryPoint = "OgreColourFaderAffector2_getAdjust2", CallingConvention = CallingConvention.Cdecl )]
		public extern static void getAdjust2( void* _this, out Vec4 value );
		[DllImport( "OgreMain", EntryPoint = "OgreColourFaderAffector2_setAdjust2", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setAdjust2( void* _this, ref Vec4 value );
	}

	/// <summary>
	/// Colour and time adjustments are addressed by index; nothing here checks the index, so the
	/// valid range is whatever the native affector accepts.
	/// </summary>
	unsafe struct OgreColourInterpolatorAffector
	{
		[DllImport( "OgreMain", EntryPoint = "OgreColourInterpolatorAffector_castFromParticleAffector", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* castFromParticleAffector( void* source );
		[DllImport( "OgreMain", EntryPoint = "OgreColourInterpolatorAffector_getColourAdjust", CallingConvention = CallingConvention.Cdecl )]
		public extern static void getColourAdjust( void* _this, int index, out ColorValue value );
		[DllImport( "OgreMain", EntryPoint = "OgreColourInterpolatorAffector_setColourAdjust", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setColourAdjust( void* _this, int index, ref ColorValue value );
		[DllImport( "OgreMain", EntryPoint = "OgreColourInterpolatorAffector_getTimeAdjust", CallingConvention = CallingConvention.Cdecl )]
		public extern static float getTimeAdjust( void* _this, int index );
		[DllImport( "OgreMain", EntryPoint = "OgreColourInterpolatorAffector_setTimeAdjust", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setTimeAdjust( void* _this, int index, float value );
	}

	/// <summary>
	/// PassType belongs to the managed CompositionPass class and is marshaled as its underlying
	/// integer, so each value must equal the native one.
	/// </summary>
	unsafe struct OgreCompositionPass
	{
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionPass_getType", CallingConvention = CallingConvention.Cdecl )]
		public extern static CompositionPass.PassType getType( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionPass_setType", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setType( void* _this, CompositionPass.PassType value );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionPass_getMaterialName", CallingConvention = CallingConvention.Cdecl )]
		public extern static IntPtr getMaterialName( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionPass_setMaterialName", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setMaterialName( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string value );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionPass_setInput", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setInput( void* _this, int id, [MarshalAs( UnmanagedType.LPWStr )] string input );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionPass_getIdentifier", CallingConvention = CallingConvention.Cdecl )]
		public extern static uint getIdentifier( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionPass_setIdentifier", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setIdentifier( void* _this, uint value );
	}

	/// <summary>
	/// Target pass entry points: input mode, output name, an initial-only flag and the list of
	/// passes it contains.
	/// </summary>
	unsafe struct OgreCompositionTargetPass
	{
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_getInputMode", CallingConvention = CallingConvention.Cdecl )]
		public extern static CompositionTargetPass.PassInputMode getInputMode( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_setInputMode", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setInputMode( void* _this, CompositionTargetPass.PassInputMode value );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_getOutputName", CallingConvention = CallingConvention.Cdecl )]
		public extern static IntPtr getOutputName( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_setOutputName", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setOutputName( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string value );
		/// <summary>
		/// One-byte bool return, matching the native flag size.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_getOnlyInitial", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public extern static bool getOnlyInitial( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_setOnlyInitial", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setOnlyInitial( void* _this, [MarshalAs( UnmanagedType.U1 )] bool value );
		/// <summary>
		/// The count bounds the index accepted by getPass, from zero to count minus one; no range
		/// check is made here.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_getNumPasses", CallingConvention = CallingConvention.Cdecl )]
		public extern static int getNumPasses( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_getPass", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* getPass( void* _this, int index );
		/// <summary>
		/// Returns a handle to a newly created pass, usable with the OgreCompositionPass functions.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_createPass", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* createPass( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_getMaterialScheme", CallingConvention = CallingConvention.Cdecl )]
		public extern static IntPtr getMaterialScheme( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_setMaterialScheme", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setMaterialScheme( void* _this, string value );
	}

	/// <summary>
	/// Technique entry points expose two indexed lists, texture definitions and target passes, each
	/// with a count, an indexed getter and a create call.
	/// </summary>
	unsafe struct OgreCompositionTechnique
	{
		/// <summary>
		/// The name is sent as a wide string, and the returned handle is used with the
		/// texture-definition functions below.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_createTextureDefinition", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* createTextureDefinition( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_createTargetPass", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* createTargetPass( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_getNumTextureDefinitions", CallingConvention = CallingConvention.Cdecl )]
		public extern static int getNumTextureDefinitions( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_getTextureDefinition", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* getTextureDefinition( void* _this, int index );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_getNumTargetPasses", CallingConvention = CallingConvention.Cdecl )]
		public extern static int getNumTargetPasses( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_getTargetPass", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* getTargetPass( void* _this, int index );
		/// <summary>
		/// The output target pass is reached directly rather than through the indexed list.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_getOutputTargetPass", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* getOutputTargetPass( void* _this );
	}

	//TextureDefinition
	unsafe struct OgreCompositionTechnique_TextureDefinition
	{
		/// <summary>
		/// Raw pointer return, read by the caller.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_TextureDefinition_getName", CallingConvention = CallingConvention.Cdecl )]
		public extern static IntPtr getName( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_TextureDefinition_setName", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setName( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string value );
		/// <summary>
		/// Width and height come back together through two out ints.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_TextureDefinition_getWidthAndHeight", CallingConvention = CallingConvention.Cdecl )]
		public extern static void getWidthAndHeight( void* _this, out int width, out int height );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_TextureDefinition_setWidthAndHeight", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setWidthAndHeight( void* _this, int width, int height );
		/// <summary>
		/// Gives the number of format entries, which the caller needs in order to size the buffer
		/// passed to getFormatListData.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_TextureDefinition_getFormatListCount", CallingConvention = CallingConvention.Cdecl )]
		public extern static int getFormatListCount( void* _this );
		/// <summary>
		/// No count is passed, so the buffer at list has to hold as many entries as
		/// getFormatListCount reported.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_TextureDefinition_getFormatListData", CallingConvention = CallingConvention.Cdecl )]
		public extern static void getFormatListData( void* _this, void* list );
		/// <summary>
		/// The caller supplies both the buffer and its entry count when replacing the list.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_TextureDefinition_setFormatList", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setFormatList( void* _this, void* list, int count );
	}

	/// <summary>
	/// Compositor instance entry points; listeners are native pointers added and removed by
	/// identity.
	/// </summary>
	unsafe struct OgreCompositorInstance
	{
		[DllImport( "OgreMain", EntryPoint = "OgreCompositorInstance_addListener", CallingConvention = CallingConvention.Cdecl )]
		public extern static void addListener( void* _this, void* listener );
		/// <summary>
		/// removeListener takes the same pointer given to addListener.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositorInstance_removeListener", CallingConvention = CallingConvention.Cdecl )]
		public extern static void removeListener( void* _this, void* listener );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositorInstance_getTechnique", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* getTechnique( void* _this );
	}

	/// <summary>
	/// Manager functions take the native root pointer instead of an object handle and locate
	/// compositors by wide-string name.
	/// </summary>
	unsafe struct OgreCompositorManager
	{
		[DllImport( "OgreMain", EntryPoint = "OgreCompositorManager_create", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* create( void* root, [MarshalAs( UnmanagedType.LPWStr )] string name );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositorManager_getByName", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* getByName( void* root, [MarshalAs( UnmanagedType.LPWStr )] string name );
		/// <summary>
		/// Attaches the named compositor to the viewport's chain at addPosition and returns a
		/// handle to the created instance.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositorManager_addCompositor", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* addCompositor( void* root, void* viewport, [MarshalAs( UnmanagedType.LPWStr )] string compositorName, int addPosition );
		/// <summary>
		/// Enables or disables a compositor already on the viewport's chain, identified by name;
		/// the flag is sent as one byte.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositorManager_setCompositorEnabled", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setCompositorEnabled( void* root, void* viewport, [MarshalAs( UnmanagedType.LPWStr )] string compositorName, [MarshalAs( UnmanagedType.U1 )] bool value );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositorManager_removeCompositor", CallingConvention = CallingConvention.Cdecl )]
		public extern static void removeCompositor( void* root, void* viewport, [MarshalAs( UnmanagedType.LPWStr )] string compositorName );
		/// <summary>
		/// Removes the whole chain from the viewport, not just a single compositor.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositorManager_removeCompositorChain", CallingConvention = CallingConvention.Cdecl )]
		public extern static void removeCompositorChain( void* root, void* viewport );

		/// <summary>
		/// Cdecl callback signature; each call converts the incoming wide string into a new managed
		/// string.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void getCompositorsDelegate( [MarshalAs( UnmanagedType.LPWStr )] string compositorName );
		/// <summary>
		/// The marshaler keeps the delegate alive only for the duration of this call, and the
		/// callback receives compositor names one at a time.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositorManager_getCompositors", CallingConvention = CallingConvention.Cdecl )]
		public extern static void getCompositors( void* root, getCompositorsDelegate callback );
	}

	/// <summary>
	/// Compositor-handle entry points. Delete releases the native object behind _this; it is the
	/// only function in this struct that frees anything.
	/// </summary>
	unsafe struct OgreCompositorPtr
	{
		[DllImport( "OgreMain", EntryPoint = "OgreCompositorPtr_Delete", CallingConvention = CallingConvention.Cdecl )]
		public extern static void Delete( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositorPtr_getName", CallingConvention = CallingConvention.Cdecl )]
		public extern static IntPtr getName( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositorPtr_getNumTechniques", CallingConvention = CallingConvention.Cdecl )]
		public extern static int getNumTechniques( void* _this );
		/// <summary>
		/// Techniques are indexed from zero up to getNumTechniques minus one, and the returned
		/// handle is used with OgreCompositionTechnique.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositorPtr_getTechnique", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* getTechnique( void* _this, int index );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositorPtr_createTechnique", CallingConvention = CallingConvention.Cdecl )]
		public extern static void* createTechnique( void* _this );

		/// <summary>
		/// Loads the compositor on the native side.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositorPtr_load", CallingConvention = CallingConvention.Cdecl )]
		public extern static void load( void* _this );
		/// <summary>
		/// Reports the supported techniques as a separate count from the total given by
		/// getNumTechniques.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositorPtr_getNumSupportedTechniques", CallingConvention = CallingConvention.Cdecl )]
		public extern static int getNumSupportedTechniques( void* _this );
	}
}
