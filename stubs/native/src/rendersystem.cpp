// Stand-in for the native renderer: the render system of the root. It draws nothing; it reports
// the capabilities of the loaded render system plugin, keeps its settings and calls its listeners.
#include "world.h"

static int forcedVendor = 0;
static bool forcedDepthTexture24 = false;

EXPORT void* MyOgreRenderSystemListener_New( void* eventOccurred, void* renderTargetPreUpdate )
{
	RenderSystemListener* listener = new RenderSystemListener();
	listener->eventOccurred = ( decltype( listener->eventOccurred ) )eventOccurred;
	listener->renderTargetPreUpdate = ( decltype( listener->renderTargetPreUpdate ) )renderTargetPreUpdate;
	return listener;
}

EXPORT void MyOgreRenderSystemListener_Delete( void* listener )
{
	delete (RenderSystemListener*)listener;
}

EXPORT void OgreRenderSystem_addListener( void* root, void* listener )
{
	( (Root*)root )->renderSystemListeners.push_back( (RenderSystemListener*)listener );
}

EXPORT void OgreRenderSystem_removeListener( void* root, void* listener )
{
	auto& listeners = ( (Root*)root )->renderSystemListeners;
	listeners.erase( std::remove( listeners.begin(), listeners.end(), (RenderSystemListener*)listener ), listeners.end() );
}

EXPORT void* OgreRenderSystem_getName( void* root )
{
	return OutString( Utf8To16( ( (Root*)root )->RenderSystemName() ) );
}

EXPORT void* OgreRenderSystem_getGPUDescription( void* root )
{
	return OutString( u"Stand-in renderer (draws nothing)" );
}

// The description names no known GPU, so the code name is unknown.
EXPORT int OgreRenderSystem_getGPUCodeName( void* root, const char* description )
{
	return 0;
}

EXPORT void* OgreRenderSystem_getCapabilities( void* rootPointer )
{
	Root* root = (Root*)rootPointer;
	RenderSystemCapabilities& c = root->capabilities;
	bool direct3D = root->RenderSystemName().find( "Direct3D" ) != std::string::npos;

	//world matrices, texture units, stencil bits, vertex blend matrices, vertex program float/int/bool
	//constants, fragment program float/int/bool constants, multiple render targets
	int ints[ 11 ] = { 1, 16, 8, 0, 256, 16, 16, 224, 16, 16, 4 };
	memcpy( c.ints, ints, sizeof( ints ) );
	c.floatValue = 64; //max point size
	c.ints[ 11 ] = 0; //unexposed count
	c.ints[ 12 ] = 512; //max vertex program instructions
	c.ints[ 13 ] = 512; //max fragment program instructions
	c.ints[ 14 ] = 8192; //max texture size
	c.vendor = forcedVendor;
	//the two unexposed flags, then: auto mipmap, blending, anisotropy, dot3, cube mapping, hardware
	//stencil, vbo, vertex program, fragment program, texture compression, DXT, VTC, scissor test,
	//two sided stencil, stencil wrap, hardware occlusion, user clip planes, UByte4, infinite far
	//plane, render to texture, float textures, non power of 2, 3D textures, point sprites, point
	//parameters, vertex texture fetch, mipmap LOD bias, MRT different bit depths, alpha to
	//coverage, fetch4, hardware instancing, 3Dc, INTZ
	bool bools[ 35 ] = { false, false, true, true, true, true, true, true, true, true, true, true, true,
		false, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true,
		true, true, false, direct3D, false, false };
	memcpy( c.bools, bools, sizeof( bools ) );
	return &c;
}

EXPORT void OgreRenderSystemCapabilities_getData( void* capabilities,
	int* i0, int* i1, int* i2, int* i3, int* i4, int* i5, int* i6, int* i7, int* i8, int* i9, int* i10,
	float* f0, bool* b0, int* i11, bool* b1, int* i12, int* i13, int* i14, int* vendor,
	bool* b2, bool* b3, bool* b4, bool* b5, bool* b6, bool* b7, bool* b8, bool* b9, bool* b10, bool* b11,
	bool* b12, bool* b13, bool* b14, bool* b15, bool* b16, bool* b17, bool* b18, bool* b19, bool* b20,
	bool* b21, bool* b22, bool* b23, bool* b24, bool* b25, bool* b26, bool* b27, bool* b28, bool* b29,
	bool* b30, bool* b31, bool* b32, bool* b33, bool* b34 )
{
	RenderSystemCapabilities& c = *(RenderSystemCapabilities*)capabilities;
	int* ints[] = { i0, i1, i2, i3, i4, i5, i6, i7, i8, i9, i10 };
	for( int n = 0; n < 11; n++ )
		*ints[ n ] = c.ints[ n ];
	*f0 = c.floatValue;
	*b0 = c.bools[ 0 ];
	*i11 = c.ints[ 11 ];
	*b1 = c.bools[ 1 ];
	*i12 = c.ints[ 12 ];
	*i13 = c.ints[ 13 ];
	*i14 = c.ints[ 14 ];
	*vendor = c.vendor;
	bool* bools[] = { b2, b3, b4, b5, b6, b7, b8, b9, b10, b11, b12, b13, b14, b15, b16, b17, b18, b19, b20,
		b21, b22, b23, b24, b25, b26, b27, b28, b29, b30, b31, b32, b33, b34 };
	for( int n = 0; n < 33; n++ )
		*bools[ n ] = c.bools[ n + 2 ];
}

// Packs a colour as the render system's vertex colour: ABGR for OpenGL, ARGB for Direct3D.
EXPORT void OgreRenderSystem_convertColourValue( void* rootPointer, const Colour* colour, uint32_t* result )
{
	Root* root = (Root*)rootPointer;
	auto channel = []( float v ) { return (uint32_t)( std::min( std::max( v, 0.0f ), 1.0f ) * 255.0f + 0.5f ); };
	uint32_t r = channel( colour->r ), g = channel( colour->g ), b = channel( colour->b ), a = channel( colour->a );
	if( root->RenderSystemName().find( "Direct3D" ) != std::string::npos )
		*result = ( a << 24 ) | ( r << 16 ) | ( g << 8 ) | b;
	else
		*result = ( a << 24 ) | ( b << 16 ) | ( g << 8 ) | r;
}

EXPORT int OgreRenderSystem_getMaxPixelShaders( void* root ) { return ( (Root*)root )->maxPixelShaders; }
EXPORT void OgreRenderSystem_setMaxPixelShaders( void* root, int value ) { ( (Root*)root )->maxPixelShaders = value; }
EXPORT int OgreRenderSystem_getMaxVertexShaders( void* root ) { return ( (Root*)root )->maxVertexShaders; }
EXPORT void OgreRenderSystem_setMaxVertexShaders( void* root, int value ) { ( (Root*)root )->maxVertexShaders = value; }
EXPORT BOOLRET OgreRenderSystem_getDirect3DFPUPreserve( void* root ) { return RB( ( (Root*)root )->direct3DFPUPreserve ); }
EXPORT void OgreRenderSystem_setDirect3DFPUPreserve( void* root, B8 value ) { ( (Root*)root )->direct3DFPUPreserve = value != 0; }
EXPORT BOOLRET OgreRenderSystem_getAllowHardwareInstancing( void* root ) { return RB( ( (Root*)root )->allowHardwareInstancing ); }
EXPORT void OgreRenderSystem_setAllowHardwareInstancing( void* root, B8 value ) { ( (Root*)root )->allowHardwareInstancing = value != 0; }
EXPORT int OgreRenderSystem_getHardwareInstancingMaxObjectCountInBatch( void* root ) { return ( (Root*)root )->hardwareInstancingMaxObjectCountInBatch; }
EXPORT void OgreRenderSystem_setHardwareInstancingMaxObjectCountInBatch( void* root, int value ) { ( (Root*)root )->hardwareInstancingMaxObjectCountInBatch = value; }
EXPORT int OgreRenderSystem_getHardwareInstancingMaxObjectVertexCount( void* root ) { return ( (Root*)root )->hardwareInstancingMaxObjectVertexCount; }
EXPORT void OgreRenderSystem_setHardwareInstancingMaxObjectVertexCount( void* root, int value ) { ( (Root*)root )->hardwareInstancingMaxObjectVertexCount = value; }

EXPORT void OgreRenderSystem_setAdditionalMRTFormats( void* root, int count, const int* formats )
{
	( (Root*)root )->additionalMRTFormats.assign( formats, formats + count );
}

// The viewport being rendered, or NULL between frames.
EXPORT void* OgreRenderSystem_getViewport( void* root )
{
	return ( (Root*)root )->currentViewport;
}

// Nothing is drawn: clearing and unbinding have no buffers or programs to act on.
EXPORT void OgreRenderSystem_clearFrameBuffer( void* root, int buffers, const Colour* colour, float depth, uint16_t stencil ) { }
EXPORT void OgreRenderSystem_unbindGpuPrograms( void* root ) { }

EXPORT void OgreRenderSystem_setScissorTest( void* rootPointer, B8 enabled, int left, int top, int right, int bottom )
{
	Root* root = (Root*)rootPointer;
	root->scissorTest = enabled != 0;
	int rect[ 4 ] = { left, top, right, bottom };
	memcpy( root->scissorRect, rect, sizeof( rect ) );
}

// No render system knows a custom method of this stand-in.
EXPORT BOOLRET OgreRenderSystem_callCustomMethod( void* root, const char16_t* message, void* parameter )
{
	return RB( false );
}

EXPORT void OgreRenderSystem_forceSetInitParametersForShaderCacheCompiler( int vendor, B8 depthTexture24 )
{
	forcedVendor = vendor;
	forcedDepthTexture24 = depthTexture24 != 0;
}
