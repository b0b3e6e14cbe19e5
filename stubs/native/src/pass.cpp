// Stand-in for the native renderer: the passes of material techniques and their texture unit
// states. Each keeps what is set, so that the getters give it back.
#include "world.h"

static Pass* P( void* pass ) { return (Pass*)pass; }

/////////////////////////////////////////////////////////////////////////////////////////////////
// texture units

EXPORT int OgrePass_getNumTextureUnitStates( void* pass ) { return (int)P( pass )->textureUnitStates.size(); }

EXPORT void* OgrePass_getTextureUnitState( void* pass, int index )
{
	auto& units = P( pass )->textureUnitStates;
	return index >= 0 && index < (int)units.size() ? units[ index ].get() : nullptr;
}

EXPORT void* OgrePass_createTextureUnitState( void* pass, const char16_t* textureName, int texCoordSet )
{
	TextureUnitState* unit = P( pass )->AddTextureUnitState();
	unit->textureName = ToString16( textureName );
	unit->textureCoordSet = texCoordSet;
	return unit;
}

EXPORT void OgrePass_removeTextureUnitState( void* pass, int index )
{
	auto& units = P( pass )->textureUnitStates;
	if( index >= 0 && index < (int)units.size() )
		units.erase( units.begin() + index );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// programs

void SetPassProgram( Pass& pass, std::shared_ptr<GpuProgramUsage>& usage, const String16& name, bool resetParams,
	const char16_t* typeName )
{
	if( name.empty() )
	{
		usage = nullptr;
		return;
	}
	auto it = pass.root->gpuPrograms.find( name );
	if( it == pass.root->gpuPrograms.end() )
	{
		pass.root->Log( String16( u"Unable to locate " ) + typeName + u" program called " + name + u".", 3 );
		usage = nullptr;
		return;
	}
	bool sameProgram = usage && usage->program == it->second;
	if( !usage )
		usage = std::make_shared<GpuProgramUsage>();
	usage->program = it->second;
	if( resetParams || !sameProgram || !usage->parameters )
		usage->parameters = it->second->CreateParameters();
}

static void* Parameters( const std::shared_ptr<GpuProgramUsage>& usage )
{
	return usage ? new GpuProgramParametersHolder{ usage->parameters } : nullptr;
}

static void* ProgramName( const std::shared_ptr<GpuProgramUsage>& usage )
{
	return OutString( usage ? usage->program->name : String16() );
}

EXPORT BOOLRET OgrePass_hasVertexProgram( void* pass ) { return RB( P( pass )->vertexProgram != nullptr ); }
EXPORT BOOLRET OgrePass_hasFragmentProgram( void* pass ) { return RB( P( pass )->fragmentProgram != nullptr ); }
EXPORT void* OgrePass_getVertexProgramParameters( void* pass ) { return Parameters( P( pass )->vertexProgram ); }
EXPORT void* OgrePass_getFragmentProgramParameters( void* pass ) { return Parameters( P( pass )->fragmentProgram ); }
EXPORT void* OgrePass_getVertexProgramName( void* pass ) { return ProgramName( P( pass )->vertexProgram ); }
EXPORT void* OgrePass_getFragmentProgramName( void* pass ) { return ProgramName( P( pass )->fragmentProgram ); }

EXPORT void OgrePass_setVertexProgram( void* pass, const char16_t* name, B8 resetParams )
{
	SetPassProgram( *P( pass ), P( pass )->vertexProgram, ToString16( name ), resetParams != 0, u"vertex" );
}

EXPORT void OgrePass_setFragmentProgram( void* pass, const char16_t* name, B8 resetParams )
{
	SetPassProgram( *P( pass ), P( pass )->fragmentProgram, ToString16( name ), resetParams != 0, u"fragment" );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// colours, blending, depth, lighting, fog

EXPORT void* OgrePass_getAmbient( void* pass ) { return &P( pass )->ambient; }
EXPORT void OgrePass_setAmbient( void* pass, const Colour* value ) { P( pass )->ambient = *value; }
EXPORT void* OgrePass_getDiffuse( void* pass ) { return &P( pass )->diffuse; }
EXPORT void OgrePass_setDiffuse( void* pass, const Colour* value ) { P( pass )->diffuse = *value; }
EXPORT void* OgrePass_getSpecular( void* pass ) { return &P( pass )->specular; }
EXPORT void OgrePass_setSpecular( void* pass, const Colour* value ) { P( pass )->specular = *value; }
EXPORT void* OgrePass_getSelfIllumination( void* pass ) { return &P( pass )->selfIllumination; }
EXPORT void OgrePass_setSelfIllumination( void* pass, const Colour* value ) { P( pass )->selfIllumination = *value; }
EXPORT float OgrePass_getShininess( void* pass ) { return P( pass )->shininess; }
EXPORT void OgrePass_setShininess( void* pass, float value ) { P( pass )->shininess = value; }

EXPORT int OgrePass_getSourceBlendFactor( void* pass ) { return P( pass )->sourceBlendFactor; }
EXPORT int OgrePass_getDestBlendFactor( void* pass ) { return P( pass )->destBlendFactor; }

EXPORT void OgrePass_setSceneBlending( void* pass, int sourceFactor, int destFactor )
{
	P( pass )->sourceBlendFactor = sourceFactor;
	P( pass )->destBlendFactor = destFactor;
}

EXPORT BOOLRET OgrePass_getDepthCheckEnabled( void* pass ) { return RB( P( pass )->depthCheck ); }
EXPORT void OgrePass_setDepthCheckEnabled( void* pass, B8 value ) { P( pass )->depthCheck = value != 0; }
EXPORT BOOLRET OgrePass_getDepthWriteEnabled( void* pass ) { return RB( P( pass )->depthWrite ); }
EXPORT void OgrePass_setDepthWriteEnabled( void* pass, B8 value ) { P( pass )->depthWrite = value != 0; }

EXPORT BOOLRET OgrePass_getIteratePerLight( void* pass ) { return RB( P( pass )->iteratePerLight ); }
EXPORT BOOLRET OgrePass_getRunOnlyForOneLightType( void* pass ) { return RB( P( pass )->runOnlyForOneLightType ); }
EXPORT int OgrePass_getOnlyLightType( void* pass ) { return P( pass )->onlyLightType; }

EXPORT void OgrePass_setIteratePerLight( void* pass, B8 enabled, B8 onlyForOneLightType, int lightType )
{
	P( pass )->iteratePerLight = enabled != 0;
	P( pass )->runOnlyForOneLightType = onlyForOneLightType != 0;
	P( pass )->onlyLightType = lightType;
}

EXPORT BOOLRET OgrePass_getLightingEnabled( void* pass ) { return RB( P( pass )->lighting ); }
EXPORT void OgrePass_setLightingEnabled( void* pass, B8 value ) { P( pass )->lighting = value != 0; }

EXPORT void OgrePass_setFog( void* pass, B8 overrideScene, int mode, const Colour* colour, float density, float start, float end )
{
	Pass* p = P( pass );
	p->fogOverride = overrideScene != 0;
	p->fogMode = mode;
	p->fogColour = *colour;
	p->fogDensity = density;
	p->fogStart = start;
	p->fogEnd = end;
}

EXPORT BOOLRET OgrePass_getFogOverride( void* pass ) { return RB( P( pass )->fogOverride ); }
EXPORT int OgrePass_getFogMode( void* pass ) { return P( pass )->fogMode; }
EXPORT void* OgrePass_getFogColour( void* pass ) { return &P( pass )->fogColour; }
EXPORT float OgrePass_getFogStart( void* pass ) { return P( pass )->fogStart; }
EXPORT float OgrePass_getFogEnd( void* pass ) { return P( pass )->fogEnd; }
EXPORT float OgrePass_getFogDensity( void* pass ) { return P( pass )->fogDensity; }

EXPORT int OgrePass_getRenderObjectPassEventCounter( void* pass ) { return P( pass )->renderObjectPassEventCounter; }
EXPORT void OgrePass_setRenderObjectPassEventCounter( void* pass, int counter ) { P( pass )->renderObjectPassEventCounter = counter; }

EXPORT int OgrePass_getCullingMode( void* pass ) { return P( pass )->cullingMode; }
EXPORT void OgrePass_setCullingMode( void* pass, int mode ) { P( pass )->cullingMode = mode; }
EXPORT int OgrePass_getAlphaRejectFunction( void* pass ) { return P( pass )->alphaRejectFunction; }
EXPORT void OgrePass_setAlphaRejectFunction( void* pass, int function ) { P( pass )->alphaRejectFunction = function; }
EXPORT uint8_t OgrePass_getAlphaRejectValue( void* pass ) { return P( pass )->alphaRejectValue; }
EXPORT void OgrePass_setAlphaRejectValue( void* pass, uint8_t value ) { P( pass )->alphaRejectValue = value; }
EXPORT BOOLRET OgrePass_isAlphaToCoverageEnabled( void* pass ) { return RB( P( pass )->alphaToCoverage ); }
EXPORT void OgrePass_setAlphaToCoverageEnabled( void* pass, B8 value ) { P( pass )->alphaToCoverage = value != 0; }
EXPORT int OgrePass_getPolygonMode( void* pass ) { return P( pass )->polygonMode; }
EXPORT void OgrePass_setPolygonMode( void* pass, int mode ) { P( pass )->polygonMode = mode; }

/////////////////////////////////////////////////////////////////////////////////////////////////
// special rendering (the passes the managed side renders itself, light by light)

EXPORT BOOLRET OgrePass_getSpecialRendering( void* pass ) { return RB( P( pass )->specialRendering ); }
EXPORT void OgrePass_setSpecialRendering( void* pass, B8 value ) { P( pass )->specialRendering = value != 0; }
EXPORT int OgrePass_getSpecialRenderingLightType( void* pass ) { return P( pass )->specialRenderingLightType; }
EXPORT void OgrePass_setSpecialRenderingLightType( void* pass, int value ) { P( pass )->specialRenderingLightType = value; }
EXPORT int OgrePass_getSpecialRenderingMaxLightCount( void* pass ) { return P( pass )->specialRenderingMaxLightCount; }
EXPORT void OgrePass_setSpecialRenderingMaxLightCount( void* pass, int value ) { P( pass )->specialRenderingMaxLightCount = value; }
EXPORT BOOLRET OgrePass_getSpecialRenderingIteratePerLight( void* pass ) { return RB( P( pass )->specialRenderingIteratePerLight ); }
EXPORT void OgrePass_setSpecialRenderingIteratePerLight( void* pass, B8 value ) { P( pass )->specialRenderingIteratePerLight = value != 0; }
EXPORT int OgrePass_getSpecialRenderingSkipLightCount( void* pass ) { return P( pass )->specialRenderingSkipLightCount; }
EXPORT void OgrePass_setSpecialRenderingSkipLightCount( void* pass, int value ) { P( pass )->specialRenderingSkipLightCount = value; }

EXPORT BOOLRET OgrePass_getSpecialRenderingAllowOnlyExistsSpecificLigths( void* pass )
{
	return RB( P( pass )->specialRenderingAllowOnlyExistsSpecificLights );
}

EXPORT void OgrePass_setSpecialRenderingAllowOnlyExistsSpecificLigths( void* pass, B8 value )
{
	P( pass )->specialRenderingAllowOnlyExistsSpecificLights = value != 0;
}

EXPORT BOOLRET OgrePass_getSpecialRenderingAllowOnlyNotExistsSpecificLights( void* pass )
{
	return RB( P( pass )->specialRenderingAllowOnlyNotExistsSpecificLights );
}

EXPORT void OgrePass_setSpecialRenderingAllowOnlyNotExistsSpecificLights( void* pass, B8 value )
{
	P( pass )->specialRenderingAllowOnlyNotExistsSpecificLights = value != 0;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// the rest

EXPORT BOOLRET OgrePass_isCustomGpuParameterInitialized( void* pass, int index ) { return RB( P( pass )->customGpuParameters.count( index ) != 0 ); }
EXPORT void OgrePass_setCustomGpuParameter( void* pass, int index, const Vec4* value ) { P( pass )->customGpuParameters[ index ] = *value; }

EXPORT float OgrePass_getDepthBiasConstant( void* pass ) { return P( pass )->depthBiasConstant; }
EXPORT float OgrePass_getDepthBiasSlopeScale( void* pass ) { return P( pass )->depthBiasSlopeScale; }

EXPORT void OgrePass_setDepthBias( void* pass, float constant, float slopeScale )
{
	P( pass )->depthBiasConstant = constant;
	P( pass )->depthBiasSlopeScale = slopeScale;
}

EXPORT BOOLRET OgrePass_getNormaliseNormals( void* pass ) { return RB( P( pass )->normaliseNormals ); }
EXPORT void OgrePass_setNormaliseNormals( void* pass, B8 value ) { P( pass )->normaliseNormals = value != 0; }
EXPORT BOOLRET OgrePass_getSupportHardwareInstancing( void* pass ) { return RB( P( pass )->supportHardwareInstancing ); }
EXPORT void OgrePass_setSupportHardwareInstancing( void* pass, B8 value ) { P( pass )->supportHardwareInstancing = value != 0; }
EXPORT BOOLRET OgrePass_getColourWriteEnabled( void* pass ) { return RB( P( pass )->colourWrite ); }
EXPORT void OgrePass_setColourWriteEnabled( void* pass, B8 value ) { P( pass )->colourWrite = value != 0; }
EXPORT int OgrePass_getIlluminationStage( void* pass ) { return P( pass )->illuminationStage; }
EXPORT void OgrePass_setIlluminationStage( void* pass, int stage ) { P( pass )->illuminationStage = stage; }

/////////////////////////////////////////////////////////////////////////////////////////////////
// texture unit state

static TextureUnitState* U( void* unit ) { return (TextureUnitState*)unit; }

EXPORT void* OgreTextureUnitState_getTextureName( void* unit ) { return OutString( U( unit )->textureName ); }

// The last argument tells whether the pass is being rendered; the stand-in renders nothing.
EXPORT void OgreTextureUnitState_setTextureName( void* unit, const char16_t* name, int type, B8 passBeingRendered )
{
	U( unit )->textureName = ToString16( name );
	U( unit )->textureType = type;
	U( unit )->animationFrames.clear();
}

EXPORT void OgreTextureUnitState_setCubicTextureName( void* unit, const char16_t* name, B8 forUVW, B8 passBeingRendered )
{
	OgreTextureUnitState_setTextureName( unit, name, 4, passBeingRendered );
}

EXPORT int OgreTextureUnitState_getNumMipmaps( void* unit ) { return U( unit )->numMipmaps; }
EXPORT void OgreTextureUnitState_setNumMipmaps( void* unit, int value ) { U( unit )->numMipmaps = value; }
EXPORT BOOLRET OgreTextureUnitState_getIsAlpha( void* unit ) { return RB( U( unit )->isAlpha ); }
EXPORT void OgreTextureUnitState_setIsAlpha( void* unit, B8 value ) { U( unit )->isAlpha = value != 0; }

EXPORT void OgreTextureUnitState_setTextureAddressingMode( void* unit, int mode )
{
	std::fill( U( unit )->addressingMode, U( unit )->addressingMode + 3, mode );
}

EXPORT void* OgreTextureUnitState_getTextureBorderColour( void* unit ) { return &U( unit )->borderColour; }
EXPORT void OgreTextureUnitState_setTextureBorderColour( void* unit, const Colour* colour ) { U( unit )->borderColour = *colour; }

EXPORT void OgreTextureUnitState_setProjectiveTexturing( void* unit, B8 enabled, void* frustum )
{
	U( unit )->projectiveTexturing = enabled != 0;
	U( unit )->projectionFrustum = enabled ? frustum : nullptr;
}

EXPORT void OgreTextureUnitState_setColourOperation( void* unit, int operation ) { U( unit )->colourOperation = operation; }

EXPORT void OgreTextureUnitState_setColourOperationEx( void* unit, int operation, int source1, int source2, const Colour* argument1,
	const Colour* argument2, float manualBlend )
{
	U( unit )->colourOperation = operation;
}

EXPORT void OgreTextureUnitState_setAlphaOperation( void* unit, int operation, int source1, int source2, float argument1,
	float argument2, float manualBlend )
{
	U( unit )->alphaOperation = operation;
}

EXPORT void OgreTextureUnitState_setColourOpMultipassFallback( void* unit, int sourceFactor, int destFactor )
{
	U( unit )->colourOpMultipassFallback[ 0 ] = sourceFactor;
	U( unit )->colourOpMultipassFallback[ 1 ] = destFactor;
}

EXPORT void OgreTextureUnitState_setTextureFiltering( void* unit, int minFilter, int magFilter, int mipFilter )
{
	U( unit )->filtering[ 0 ] = minFilter;
	U( unit )->filtering[ 1 ] = magFilter;
	U( unit )->filtering[ 2 ] = mipFilter;
}

EXPORT int OgreTextureUnitState_getTextureCoordSet( void* unit ) { return U( unit )->textureCoordSet; }
EXPORT void OgreTextureUnitState_setTextureCoordSet( void* unit, int value ) { U( unit )->textureCoordSet = value; }
EXPORT void* OgreTextureUnitState_getTextureNameAlias( void* unit ) { return OutString( U( unit )->textureNameAlias ); }
EXPORT void OgreTextureUnitState_setTextureNameAlias( void* unit, const char* alias ) { U( unit )->textureNameAlias = Utf8To16( ToString8( alias ) ); }

EXPORT void OgreTextureUnitState_setScrollAnimation( void* unit, const Vec2* speed ) { U( unit )->scrollAnimation = *speed; }
EXPORT void OgreTextureUnitState_setRotateAnimation( void* unit, float speed ) { U( unit )->rotateAnimation = speed; }
EXPORT void OgreTextureUnitState_getTextureScroll( void* unit, Vec2* scroll ) { *scroll = U( unit )->scroll; }
EXPORT void OgreTextureUnitState_setTextureScroll( void* unit, const Vec2* scroll ) { U( unit )->scroll = *scroll; }
EXPORT float OgreTextureUnitState_getTextureRotate( void* unit ) { return U( unit )->rotate; }
EXPORT void OgreTextureUnitState_setTextureRotate( void* unit, float angle ) { U( unit )->rotate = angle; }
EXPORT void OgreTextureUnitState_getTextureScale( void* unit, Vec2* scale ) { *scale = U( unit )->scale; }
EXPORT void OgreTextureUnitState_setTextureScale( void* unit, const Vec2* scale ) { U( unit )->scale = *scale; }

EXPORT int OgreTextureUnitState_getContentType( void* unit ) { return U( unit )->contentType; }
EXPORT void OgreTextureUnitState_setContentType( void* unit, int type ) { U( unit )->contentType = type; }
EXPORT BOOLRET OgreTextureUnitState_getFetch4( void* unit ) { return RB( U( unit )->fetch4 ); }
EXPORT void OgreTextureUnitState_setFetch4( void* unit, B8 value ) { U( unit )->fetch4 = value != 0; }
EXPORT int OgreTextureUnitState_getAdditionalMRTIndex( void* unit ) { return U( unit )->additionalMRTIndex; }
EXPORT void OgreTextureUnitState_setAdditionalMRTIndex( void* unit, int index ) { U( unit )->additionalMRTIndex = index; }
