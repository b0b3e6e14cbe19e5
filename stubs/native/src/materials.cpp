// Stand-in for the native renderer: the material manager, materials, their techniques and passes,
// as far as materials made in code use them (the debug geometry's materials).
#include "world.h"

// A MaterialPtr handle: managed code deletes each one it is given.
struct MaterialHolder
{
	std::shared_ptr<Material> material;
};

static Material* M( void* holder ) { return ( (MaterialHolder*)holder )->material.get(); }
static Technique* T( void* p ) { return (Technique*)p; }
static Pass* P( void* p ) { return (Pass*)p; }

/////////////////////////////////////////////////////////////////////////////////////////////////
// material manager

// A new material of the name, with one technique of one pass, as Ogre makes it; NULL if the name
// is taken.
EXPORT void* OgreMaterialManager_create( void* rootPointer, const char16_t* name )
{
	Root* root = (Root*)rootPointer;
	if( root->GetMaterial( ToString16( name ) ) )
		return nullptr;
	auto material = std::make_shared<Material>();
	material->name = ToString16( name );
	material->manual = true;
	material->techniques.emplace_back( new Technique() );
	material->techniques[ 0 ]->passes.emplace_back( new Pass() );
	root->materials[ material->name ] = material;
	return new MaterialHolder{ material };
}

// The stand-in keeps nothing loaded.
EXPORT void OgreMaterialManager_unload( void* root, const char16_t* name )
{
}

EXPORT void OgreMaterialManager_remove( void* root, const char16_t* name )
{
	( (Root*)root )->materials.erase( ToString16( name ) );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// material

EXPORT void OgreMaterialPtr_Delete( void* holder ) { delete (MaterialHolder*)holder; }
EXPORT void* OgreMaterialPtr_getName( void* holder ) { return OutString( M( holder )->name ); }
EXPORT BOOLRET OgreMaterialPtr_getReceiveShadows( void* holder ) { return RB( M( holder )->receiveShadows ); }
EXPORT void OgreMaterialPtr_setReceiveShadows( void* holder, B8 value ) { M( holder )->receiveShadows = value != 0; }
EXPORT int OgreMaterialPtr_getNumTechniques( void* holder ) { return (int)M( holder )->techniques.size(); }

EXPORT void* OgreMaterialPtr_getTechnique( void* holder, int index )
{
	auto& techniques = M( holder )->techniques;
	return index >= 0 && index < (int)techniques.size() ? techniques[ index ].get() : nullptr;
}

EXPORT void* OgreMaterialPtr_createTechnique( void* holder )
{
	auto& techniques = M( holder )->techniques;
	techniques.emplace_back( new Technique() );
	return techniques.back().get();
}

EXPORT void OgreMaterialPtr_removeAllTechniques( void* holder )
{
	M( holder )->techniques.clear();
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// technique

EXPORT int OgreTechnique_getNumPasses( void* technique ) { return (int)T( technique )->passes.size(); }

EXPORT void* OgreTechnique_getPass( void* technique, int index )
{
	auto& passes = T( technique )->passes;
	return index >= 0 && index < (int)passes.size() ? passes[ index ].get() : nullptr;
}

EXPORT void* OgreTechnique_createPass( void* technique )
{
	auto& passes = T( technique )->passes;
	passes.emplace_back( new Pass() );
	return passes.back().get();
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// pass

EXPORT BOOLRET OgrePass_getLightingEnabled( void* pass ) { return RB( P( pass )->lighting ); }
EXPORT void OgrePass_setLightingEnabled( void* pass, B8 enabled ) { P( pass )->lighting = enabled != 0; }
EXPORT int OgrePass_getSourceBlendFactor( void* pass ) { return P( pass )->sourceBlendFactor; }
EXPORT int OgrePass_getDestBlendFactor( void* pass ) { return P( pass )->destBlendFactor; }

EXPORT void OgrePass_setSceneBlending( void* pass, int sourceFactor, int destFactor )
{
	P( pass )->sourceBlendFactor = sourceFactor;
	P( pass )->destBlendFactor = destFactor;
}

EXPORT BOOLRET OgrePass_getDepthCheckEnabled( void* pass ) { return RB( P( pass )->depthCheck ); }
EXPORT void OgrePass_setDepthCheckEnabled( void* pass, B8 enabled ) { P( pass )->depthCheck = enabled != 0; }
EXPORT BOOLRET OgrePass_getDepthWriteEnabled( void* pass ) { return RB( P( pass )->depthWrite ); }
EXPORT void OgrePass_setDepthWriteEnabled( void* pass, B8 enabled ) { P( pass )->depthWrite = enabled != 0; }
EXPORT int OgrePass_getCullingMode( void* pass ) { return P( pass )->cullingMode; }
EXPORT void OgrePass_setCullingMode( void* pass, int mode ) { P( pass )->cullingMode = mode; }
EXPORT int OgrePass_getPolygonMode( void* pass ) { return P( pass )->polygonMode; }
EXPORT void OgrePass_setPolygonMode( void* pass, int mode ) { P( pass )->polygonMode = mode; }
EXPORT BOOLRET OgrePass_getSpecialRendering( void* pass ) { return RB( P( pass )->specialRendering ); }
EXPORT void OgrePass_setSpecialRendering( void* pass, B8 value ) { P( pass )->specialRendering = value != 0; }

EXPORT void OgrePass_setFog( void* passPointer, B8 overrideScene, int mode, const Colour* colour, float density, float start, float end )
{
	Pass* pass = P( passPointer );
	pass->fogOverride = overrideScene != 0;
	pass->fogMode = mode;
	pass->fogColour = *colour;
	pass->fogDensity = density;
	pass->fogStart = start;
	pass->fogEnd = end;
}
