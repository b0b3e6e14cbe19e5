// Stand-in for the native renderer: what the root's texture, material and GPU program managers do
// when the renderer starts.
#include "world.h"

EXPORT void OgreTextureManager_setDefaultNumMipmaps( void* root, int count )
{
	( (Root*)root )->defaultNumMipmaps = count;
}

EXPORT void OgreMaterialManager_setDefaultTextureFiltering( void* root, int filtering )
{
	( (Root*)root )->defaultTextureFiltering = filtering;
}

EXPORT int OgreMaterialManager_getDefaultAnisotropy( void* root ) { return ( (Root*)root )->defaultAnisotropy; }
EXPORT void OgreMaterialManager_setDefaultAnisotropy( void* root, int value ) { ( (Root*)root )->defaultAnisotropy = value; }

// The shader cache hooks, called when a high-level program is compiled.
EXPORT void OgreHighLevelGpuProgramManager_setCallbackDelegates( void* root, void* getCompiled, void* addCompiled )
{
	( (Root*)root )->gpuProgramCallbacks = { getCompiled, addCompiled };
}

// The program syntaxes of the loaded render system.
EXPORT void OgreGpuProgramManager_getSupportedSyntax( void* rootPointer, void ( *callback )( const char16_t* syntax ) )
{
	Root* root = (Root*)rootPointer;
	static const char16_t* const gl[] = { u"arbvp1", u"arbfp1", u"vp30", u"vp40", u"fp30", u"fp40", u"glsl" };
	static const char16_t* const direct3D[] = { u"vs_1_1", u"vs_2_0", u"vs_2_a", u"vs_3_0", u"ps_1_1", u"ps_1_2",
		u"ps_1_3", u"ps_1_4", u"ps_2_0", u"ps_2_a", u"ps_2_b", u"ps_3_0", u"hlsl" };
	std::string name = root->RenderSystemName();
	if( name.find( "OpenGL" ) != std::string::npos )
		for( const char16_t* syntax : gl )
			callback( syntax );
	else if( name.find( "Direct3D" ) != std::string::npos )
		for( const char16_t* syntax : direct3D )
			callback( syntax );
}
