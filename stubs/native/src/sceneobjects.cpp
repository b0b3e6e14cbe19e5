// Stand-in for the native renderer: the scene's other objects (billboard sets and their billboards,
// billboard chains and ribbon trails, dummy movable objects, static mesh renderables) and the
// scene manager's shadow settings. The objects keep what managed code sets, give bounds from what
// they hold and count the triangles they would draw when they are queued.
#include "world.h"

/////////////////////////////////////////////////////////////////////////////////////////////////
// billboards

struct Billboard
{
	Vec3 position;
	Colour colour;
	float rotation = 0;
	bool ownDimensions = false;
	Vec2 dimensions = { 0, 0 };
	int texcoordIndex = 0;
	bool useTexcoordRect = false;
	RectF texcoordRect = { 0, 0, 1, 1 };
};

struct BillboardSet : MovableObject
{
	int poolSize;
	std::vector<std::unique_ptr<Billboard>> billboards;
	bool sorting = false;
	int origin = 4; //center
	int rotationType = 1; //texture coordinates
	Vec2 defaultSize = { 100, 100 };
	String16 materialName = u"BaseWhite";
	std::map<int, Vec4> customParameters;
	bool cullIndividually = false;
	int billboardType = 0; //point
	Vec3 commonDirection = { 0, 0, 1 };
	Vec3 commonUpVector = { 0, 1, 0 };
	bool accurateFacing = false;

	explicit BillboardSet( int poolSize ) : MovableObject( MovableObject::Other ), poolSize( poolSize ) {}

	// The box about the billboards' centres, grown by the largest billboard size on each side.
	void UpdateBounds()
	{
		localBounds = Box();
		float adjust = 0;
		for( auto& billboard : billboards )
		{
			localBounds.Merge( billboard->position );
			Vec2 size = billboard->ownDimensions ? billboard->dimensions : defaultSize;
			adjust = std::max( adjust, std::max( size.x, size.y ) );
		}
		if( localBounds.isNull )
		{
			boundingRadius = 0;
			return;
		}
		Vec3 grow = { adjust, adjust, adjust };
		localBounds.minimum = localBounds.minimum - grow;
		localBounds.maximum = localBounds.maximum + grow;
		boundingRadius = std::max( localBounds.minimum.Length(), localBounds.maximum.Length() );
	}

	void CountRendered( unsigned int& triangles, unsigned int& batches ) const override
	{
		if( billboards.empty() )
			return;
		triangles += 2 * (unsigned int)billboards.size();
		batches += 1;
	}
};

static BillboardSet* BS( void* p ) { return static_cast<BillboardSet*>( (MovableObject*)p ); }
static Billboard* BB( void* p ) { return (Billboard*)p; }

EXPORT void* MyOgreSceneManager_createBillboardSet( void* sceneManagerPointer, int poolSize )
{
	SceneManager* sceneManager = (SceneManager*)sceneManagerPointer;
	BillboardSet* set = new BillboardSet( poolSize );
	set->creator = sceneManager;
	sceneManager->objects.push_back( set );
	return static_cast<MovableObject*>( set );
}

static void DestroySceneObject( void* sceneManagerPointer, void* objectPointer )
{
	auto& objects = ( (SceneManager*)sceneManagerPointer )->objects;
	MovableObject* object = (MovableObject*)objectPointer;
	auto it = std::find( objects.begin(), objects.end(), object );
	if( it == objects.end() )
		return;
	objects.erase( it );
	delete object;
}

EXPORT void MyOgreSceneManager_destroyBillboardSet( void* sceneManager, void* set )
{
	DestroySceneObject( sceneManager, set );
}

EXPORT void* OgreBillboardSet_castToMovableObject( void* set ) { return set; }

// The pool grows as billboards are added beyond it.
EXPORT void* OgreBillboardSet_createBillboard( void* set, const Vec3* position, const Colour* colour )
{
	Billboard* billboard = new Billboard();
	billboard->position = *position;
	billboard->colour = *colour;
	BS( set )->billboards.emplace_back( billboard );
	if( (int)BS( set )->billboards.size() > BS( set )->poolSize )
		BS( set )->poolSize = (int)BS( set )->billboards.size();
	return billboard;
}

EXPORT void OgreBillboardSet_updateBounds( void* set ) { BS( set )->UpdateBounds(); }
EXPORT BOOLRET OgreBillboardSet_getSortingEnabled( void* set ) { return RB( BS( set )->sorting ); }
EXPORT void OgreBillboardSet_setSortingEnabled( void* set, B8 value ) { BS( set )->sorting = value != 0; }
EXPORT int OgreBillboardSet_getBillboardOrigin( void* set ) { return BS( set )->origin; }
EXPORT void OgreBillboardSet_setBillboardOrigin( void* set, int value ) { BS( set )->origin = value; }
EXPORT int OgreBillboardSet_getBillboardRotationType( void* set ) { return BS( set )->rotationType; }
EXPORT void OgreBillboardSet_setBillboardRotationType( void* set, int value ) { BS( set )->rotationType = value; }
EXPORT void OgreBillboardSet_getDefaultSize( void* set, Vec2* value ) { *value = BS( set )->defaultSize; }
EXPORT void OgreBillboardSet_setDefaultSize( void* set, const Vec2* value ) { BS( set )->defaultSize = *value; }
EXPORT void* OgreBillboardSet_getMaterialName( void* set ) { return OutString( BS( set )->materialName ); }
EXPORT void OgreBillboardSet_setMaterialName( void* set, const char16_t* name ) { BS( set )->materialName = ToString16( name ); }
EXPORT void OgreBillboardSet_setCustomParameter( void* set, int index, const Vec4* value ) { BS( set )->customParameters[ index ] = *value; }
EXPORT BOOLRET OgreBillboardSet_getCullIndividually( void* set ) { return RB( BS( set )->cullIndividually ); }
EXPORT void OgreBillboardSet_setCullIndividually( void* set, B8 value ) { BS( set )->cullIndividually = value != 0; }
EXPORT int OgreBillboardSet_getBillboardType( void* set ) { return BS( set )->billboardType; }
EXPORT void OgreBillboardSet_setBillboardType( void* set, int value ) { BS( set )->billboardType = value; }
EXPORT void* OgreBillboardSet_getCommonDirection( void* set ) { return &BS( set )->commonDirection; }
EXPORT void OgreBillboardSet_setCommonDirection( void* set, const Vec3* value ) { BS( set )->commonDirection = *value; }
EXPORT void* OgreBillboardSet_getCommonUpVector( void* set ) { return &BS( set )->commonUpVector; }
EXPORT void OgreBillboardSet_setCommonUpVector( void* set, const Vec3* value ) { BS( set )->commonUpVector = *value; }
EXPORT BOOLRET OgreBillboardSet_getUseAccurateFacing( void* set ) { return RB( BS( set )->accurateFacing ); }
EXPORT void OgreBillboardSet_setUseAccurateFacing( void* set, B8 value ) { BS( set )->accurateFacing = value != 0; }

EXPORT float OgreBillboard_getRotation( void* billboard ) { return BB( billboard )->rotation; }
EXPORT void OgreBillboard_setRotation( void* billboard, float value ) { BB( billboard )->rotation = value; }
EXPORT void* OgreBillboard_getPosition( void* billboard ) { return &BB( billboard )->position; }
EXPORT void OgreBillboard_setPosition( void* billboard, const Vec3* value ) { BB( billboard )->position = *value; }
EXPORT void* OgreBillboard_getColour( void* billboard ) { return &BB( billboard )->colour; }
EXPORT void OgreBillboard_setColour( void* billboard, const Colour* value ) { BB( billboard )->colour = *value; }
EXPORT int OgreBillboard_getTexcoordIndex( void* billboard ) { return BB( billboard )->texcoordIndex; }
EXPORT BOOLRET OgreBillboard_hasOwnDimensions( void* billboard ) { return RB( BB( billboard )->ownDimensions ); }
EXPORT void OgreBillboard_getOwnDimensions( void* billboard, Vec2* value ) { *value = BB( billboard )->dimensions; }
EXPORT void OgreBillboard_resetDimensions( void* billboard ) { BB( billboard )->ownDimensions = false; }
EXPORT BOOLRET OgreBillboard_isUseTexcoordRect( void* billboard ) { return RB( BB( billboard )->useTexcoordRect ); }
EXPORT void* OgreBillboard_getTexcoordRect( void* billboard ) { return &BB( billboard )->texcoordRect; }

EXPORT void OgreBillboard_setDimensions( void* billboard, const Vec2* value )
{
	BB( billboard )->dimensions = *value;
	BB( billboard )->ownDimensions = true;
}

// A billboard uses either an index into the set's texture coordinates or a rectangle of its own.
EXPORT void OgreBillboard_setTexcoordIndex( void* billboard, int value )
{
	BB( billboard )->texcoordIndex = value;
	BB( billboard )->useTexcoordRect = false;
}

EXPORT void OgreBillboard_setTexcoordRect( void* billboard, const RectF* value )
{
	BB( billboard )->texcoordRect = *value;
	BB( billboard )->useTexcoordRect = true;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// billboard chains and ribbon trails

struct BillboardChain : MovableObject
{
	int maxChainElements = 20;
	int numberOfChains = 1;
	bool useTextureCoords = true;
	bool useVertexColours = true;
	int textureCoordDirection = 0; //U
	struct { float minimum, maximum; } otherTextureCoordRange = { 0, 1 };
	bool dynamic = true;
	String16 materialName = u"BaseWhite";

	BillboardChain() : MovableObject( MovableObject::Other ) {}
	virtual void SetNumberOfChains( int count ) { numberOfChains = std::max( count, 0 ); }
};

// A trail follows scene nodes: each time it is drawn or its bounds are read, the tracked nodes'
// positions that moved are added as chain elements, up to the chain's length.
struct RibbonTrail : BillboardChain
{
	float trailLength = 100;
	std::vector<SceneNode*> nodes;
	struct ChainSettings
	{
		Colour initialColour = { 1, 1, 1, 1 };
		float initialWidth = 10;
		Colour colourChange = { 0, 0, 0, 0 };
		float widthChange = 0;
	};
	std::vector<ChainSettings> chains = std::vector<ChainSettings>( 1 );
	mutable std::vector<std::vector<Vec3>> elements = std::vector<std::vector<Vec3>>( 1 );

	~RibbonTrail();

	void SetNumberOfChains( int count ) override
	{
		BillboardChain::SetNumberOfChains( count );
		chains.resize( numberOfChains );
		elements.resize( numberOfChains );
	}

	void Follow() const
	{
		for( size_t n = 0; n < nodes.size() && n < elements.size(); n++ )
		{
			std::vector<Vec3>& chain = elements[ n ];
			Vec3 position = nodes[ n ]->position;
			if( !chain.empty() && ( chain.back() - position ).Length() < 1e-06f )
				continue;
			chain.push_back( position );
			//drop the oldest elements beyond the element count or the trail's length
			float length = 0;
			size_t keep = 1;
			for( size_t i = chain.size() - 1; i > 0 && (int)keep < maxChainElements; i-- )
			{
				length += ( chain[ i ] - chain[ i - 1 ] ).Length();
				if( length > trailLength )
					break;
				keep++;
			}
			chain.erase( chain.begin(), chain.end() - keep );
		}
	}

	Box GetBoundingBox() const override
	{
		Follow();
		Box box;
		float width = 0;
		for( size_t n = 0; n < elements.size(); n++ )
		{
			for( const Vec3& position : elements[ n ] )
				box.Merge( position );
			width = std::max( width, chains[ n ].initialWidth );
		}
		if( !box.isNull )
		{
			Vec3 grow = { width * 0.5f, width * 0.5f, width * 0.5f };
			box.minimum = box.minimum - grow;
			box.maximum = box.maximum + grow;
		}
		return box;
	}

	float GetBoundingRadius() const override
	{
		Box box = GetBoundingBox();
		return box.isNull ? 0 : std::max( box.minimum.Length(), box.maximum.Length() );
	}

	void CountRendered( unsigned int& triangles, unsigned int& batches ) const override
	{
		Follow();
		unsigned int count = 0;
		for( const std::vector<Vec3>& chain : elements )
			if( chain.size() > 1 )
				count += 2 * (unsigned int)( chain.size() - 1 );
		if( count == 0 )
			return;
		triangles += count;
		batches += 1;
	}
};

static std::set<RibbonTrail*> ribbonTrails;

RibbonTrail::~RibbonTrail()
{
	ribbonTrails.erase( this );
}

// A destroyed scene node leaves the trails that follow it.
void ForgetTrailNode( SceneNode* node )
{
	for( RibbonTrail* trail : ribbonTrails )
	{
		auto it = std::find( trail->nodes.begin(), trail->nodes.end(), node );
		if( it != trail->nodes.end() )
		{
			trail->elements[ it - trail->nodes.begin() ].clear();
			trail->nodes.erase( it );
		}
	}
}

static BillboardChain* BC( void* p ) { return static_cast<BillboardChain*>( (MovableObject*)p ); }
static RibbonTrail* RT( void* p ) { return static_cast<RibbonTrail*>( (MovableObject*)p ); }

EXPORT void* MyOgreSceneManager_createRibbonTrail( void* sceneManagerPointer )
{
	SceneManager* sceneManager = (SceneManager*)sceneManagerPointer;
	RibbonTrail* trail = new RibbonTrail();
	trail->creator = sceneManager;
	sceneManager->objects.push_back( trail );
	ribbonTrails.insert( trail );
	return static_cast<MovableObject*>( trail );
}

EXPORT void MyOgreSceneManager_destroyRibbonTrail( void* sceneManager, void* trail )
{
	DestroySceneObject( sceneManager, trail );
}

EXPORT void* OgreRibbonTrail_castToBillboardChain( void* trail ) { return trail; }
EXPORT float OgreRibbonTrail_getTrailLength( void* trail ) { return RT( trail )->trailLength; }
EXPORT void OgreRibbonTrail_setTrailLength( void* trail, float value ) { RT( trail )->trailLength = value; }

// Each tracked node draws its own chain; a node beyond the chain count is not followed.
EXPORT void OgreRibbonTrail_addNode( void* trailPointer, void* node )
{
	RibbonTrail* trail = RT( trailPointer );
	if( std::find( trail->nodes.begin(), trail->nodes.end(), (SceneNode*)node ) != trail->nodes.end() )
		return;
	trail->nodes.push_back( (SceneNode*)node );
	if( trail->nodes.size() <= trail->elements.size() )
		trail->elements[ trail->nodes.size() - 1 ].clear();
}

EXPORT void OgreRibbonTrail_removeNode( void* trailPointer, void* node )
{
	RibbonTrail* trail = RT( trailPointer );
	auto it = std::find( trail->nodes.begin(), trail->nodes.end(), (SceneNode*)node );
	if( it == trail->nodes.end() )
		return;
	size_t index = it - trail->nodes.begin();
	trail->nodes.erase( it );
	if( index < trail->elements.size() )
	{
		trail->elements.erase( trail->elements.begin() + index );
		trail->elements.emplace_back();
	}
}

static RibbonTrail::ChainSettings* Chain( void* trail, int index )
{
	auto& chains = RT( trail )->chains;
	return index >= 0 && index < (int)chains.size() ? &chains[ index ] : nullptr;
}

EXPORT void OgreRibbonTrail_getInitialColour( void* trail, int index, Colour* value ) { if( Chain( trail, index ) ) *value = Chain( trail, index )->initialColour; }
EXPORT void OgreRibbonTrail_setInitialColour( void* trail, int index, const Colour* value ) { if( Chain( trail, index ) ) Chain( trail, index )->initialColour = *value; }
EXPORT float OgreRibbonTrail_getInitialWidth( void* trail, int index ) { return Chain( trail, index ) ? Chain( trail, index )->initialWidth : 0; }
EXPORT void OgreRibbonTrail_setInitialWidth( void* trail, int index, float value ) { if( Chain( trail, index ) ) Chain( trail, index )->initialWidth = value; }
EXPORT void OgreRibbonTrail_getColourChange( void* trail, int index, Colour* value ) { if( Chain( trail, index ) ) *value = Chain( trail, index )->colourChange; }
EXPORT void OgreRibbonTrail_setColourChange( void* trail, int index, const Colour* value ) { if( Chain( trail, index ) ) Chain( trail, index )->colourChange = *value; }
EXPORT float OgreRibbonTrail_getWidthChange( void* trail, int index ) { return Chain( trail, index ) ? Chain( trail, index )->widthChange : 0; }
EXPORT void OgreRibbonTrail_setWidthChange( void* trail, int index, float value ) { if( Chain( trail, index ) ) Chain( trail, index )->widthChange = value; }

EXPORT void* OgreBillboardChain_castToMovableObject( void* chain ) { return chain; }
EXPORT int OgreBillboardChain_getMaxChainElements( void* chain ) { return BC( chain )->maxChainElements; }
EXPORT void OgreBillboardChain_setMaxChainElements( void* chain, int value ) { BC( chain )->maxChainElements = value; }
EXPORT int OgreBillboardChain_getNumberOfChains( void* chain ) { return BC( chain )->numberOfChains; }
EXPORT void OgreBillboardChain_setNumberOfChains( void* chain, int value ) { BC( chain )->SetNumberOfChains( value ); }
EXPORT int OgreBillboardChain_getTextureCoordDirection( void* chain ) { return BC( chain )->textureCoordDirection; }
EXPORT void OgreBillboardChain_setTextureCoordDirection( void* chain, int value ) { BC( chain )->textureCoordDirection = value; }
EXPORT BOOLRET OgreBillboardChain_getUseTextureCoords( void* chain ) { return RB( BC( chain )->useTextureCoords ); }
EXPORT void OgreBillboardChain_setUseTextureCoords( void* chain, B8 value ) { BC( chain )->useTextureCoords = value != 0; }
EXPORT void* OgreBillboardChain_getOtherTextureCoordRange( void* chain ) { return &BC( chain )->otherTextureCoordRange; }
EXPORT void OgreBillboardChain_setOtherTextureCoordRange( void* chain, const float* range )
{
	BC( chain )->otherTextureCoordRange = { range[ 0 ], range[ 1 ] };
}
EXPORT BOOLRET OgreBillboardChain_getUseVertexColours( void* chain ) { return RB( BC( chain )->useVertexColours ); }
EXPORT void OgreBillboardChain_setUseVertexColours( void* chain, B8 value ) { BC( chain )->useVertexColours = value != 0; }
EXPORT BOOLRET OgreBillboardChain_getDynamic( void* chain ) { return RB( BC( chain )->dynamic ); }
EXPORT void OgreBillboardChain_setDynamic( void* chain, B8 value ) { BC( chain )->dynamic = value != 0; }
EXPORT void* OgreBillboardChain_getMaterialName( void* chain ) { return OutString( BC( chain )->materialName ); }
EXPORT void OgreBillboardChain_setMaterialName( void* chain, const char16_t* name ) { BC( chain )->materialName = ToString16( name ); }

/////////////////////////////////////////////////////////////////////////////////////////////////
// dummy movable object: a movable object that draws nothing and belongs to no scene manager

EXPORT void* OgreDummyMovableObject_New( void* root )
{
	return new MovableObject( MovableObject::Dummy );
}

EXPORT void OgreDummyMovableObject_Delete( void* object ) { delete (MovableObject*)object; }
EXPORT void* OgreDummyMovableObject_castToMovableObject( void* object ) { return object; }

/////////////////////////////////////////////////////////////////////////////////////////////////
// static mesh renderables

struct StaticMeshRenderable
{
	Root* root;
	Vec3 position;
	Quat rotation;
	Mat4 transform;
	VertexData* vertexData = nullptr;
	IndexData* indexData = nullptr;
	void* material = nullptr;
	void* forceTechnique = nullptr;
	std::map<int, Vec4> customParameters;
	int operationType = 4; //triangle list
	bool castShadows = true;
	bool useStaticLighting = false;
	void* lightmap = nullptr;
	Vec4 lightmapScaleOffset = { 1, 1, 0, 0 };
	Box bounds;
	Vec3 center = { 0, 0, 0 };
	int renderQueueGroup = 50;
	bool visible = true;
	void* edgeList = nullptr;
	bool edgeListBuilt = false;
	std::vector<void*> affectingLights;

	unsigned int Triangles() const
	{
		int count = indexData ? indexData->indexCount : vertexData ? vertexData->vertexCount : 0;
		switch( operationType )
		{
		case 4: return count / 3;
		case 5:
		case 6: return count > 2 ? count - 2 : 0;
		default: return 0;
		}
	}
};

static StaticMeshRenderable* SM( void* p ) { return (StaticMeshRenderable*)p; }

EXPORT void* StaticMeshObjectRenderable_New( void* root, const Vec3* position, const Quat* rotation, const Mat4* transform )
{
	StaticMeshRenderable* renderable = new StaticMeshRenderable();
	renderable->root = (Root*)root;
	renderable->position = *position;
	renderable->rotation = *rotation;
	renderable->transform = *transform;
	return renderable;
}

EXPORT void StaticMeshObjectRenderable_Delete( void* renderable ) { delete SM( renderable ); }

EXPORT void StaticMeshObjectRenderable_SetVertexIndexData( void* renderable, void* vertexData, void* indexData )
{
	SM( renderable )->vertexData = (VertexData*)vertexData;
	SM( renderable )->indexData = (IndexData*)indexData;
	SM( renderable )->edgeListBuilt = false;
}

// Queues the renderable for the camera being rendered.
EXPORT void StaticMeshObjectRenderable_addToCurrentRenderQueue( void* renderablePointer, B8 cameraUnderWater, void* irradianceInfo )
{
	StaticMeshRenderable* renderable = SM( renderablePointer );
	Viewport* viewport = renderable->root->currentViewport;
	if( !renderable->visible || !viewport || !viewport->camera || !viewport->camera->creator )
		return;
	QueuedRenderable queued;
	queued.group = renderable->renderQueueGroup;
	queued.triangles = renderable->Triangles();
	queued.batches = queued.triangles ? 1 : 0;
	//drawn with the passes of its forced technique, else of its material's best one
	Technique* technique = (Technique*)renderable->forceTechnique;
	if( !technique && renderable->material )
		technique = BestTechnique( *( (MaterialHolder*)renderable->material )->material );
	if( technique )
		for( auto& pass : technique->passes )
			queued.passes.push_back( pass.get() );
	queued.position = renderable->position;
	viewport->camera->creator->Queue( queued );
}

EXPORT void StaticMeshObjectRenderable_SetMaterial( void* renderable, void* material ) { SM( renderable )->material = material; }
EXPORT void StaticMeshObjectRenderable_ResetMaterial( void* renderable ) { SM( renderable )->material = nullptr; }
EXPORT void StaticMeshObjectRenderable_SetForceTechnique( void* renderable, void* technique ) { SM( renderable )->forceTechnique = technique; }
EXPORT void StaticMeshObjectRenderable_SetCustomParameter( void* renderable, int index, const Vec4* value ) { SM( renderable )->customParameters[ index ] = *value; }
EXPORT int StaticMeshObjectRenderable_GetRenderOperationType( void* renderable ) { return SM( renderable )->operationType; }
EXPORT void StaticMeshObjectRenderable_SetRenderOperationType( void* renderable, int value ) { SM( renderable )->operationType = value; }
EXPORT void StaticMeshObjectRenderable_SetCastShadows( void* renderable, B8 value ) { SM( renderable )->castShadows = value != 0; }
EXPORT void StaticMeshObjectRenderable_SetUseStaticLighting( void* renderable, B8 value ) { SM( renderable )->useStaticLighting = value != 0; }
EXPORT void StaticMeshObjectRenderable_SetRenderQueueGroup( void* renderable, int group ) { SM( renderable )->renderQueueGroup = group; }
EXPORT void StaticMeshObjectRenderable_SetVisible( void* renderable, B8 value ) { SM( renderable )->visible = value != 0; }
EXPORT void StaticMeshObjectRenderable_SetEdgeList( void* renderable, void* edgeList ) { SM( renderable )->edgeList = edgeList; }

EXPORT void StaticMeshObjectRenderable_SetLightmap( void* renderable, void* texture, const Vec4* scaleOffset )
{
	SM( renderable )->lightmap = texture;
	SM( renderable )->lightmapScaleOffset = *scaleOffset;
}

EXPORT void StaticMeshObjectRenderable_SetBoundsAndCenter( void* renderable, const Vec3* minimum, const Vec3* maximum, const Vec3* center )
{
	Box box;
	box.Merge( *minimum );
	box.Merge( *maximum );
	SM( renderable )->bounds = box;
	SM( renderable )->center = *center;
}

// The edge list is built from the geometry, which needs both vertices and indices.
EXPORT void StaticMeshObjectRenderable_PreCalculateEdgeList( void* renderable )
{
	SM( renderable )->edgeListBuilt = SM( renderable )->vertexData && SM( renderable )->indexData;
}

EXPORT void StaticMeshObjectRenderable_SetAffectingLights( void* renderable, void** lights, int count )
{
	SM( renderable )->affectingLights.assign( lights, lights + ( lights ? count : 0 ) );
}

EXPORT void StaticMeshObjectRenderable_RemoveLightFromIrrandianceVolumeLists( void* renderable, void* light )
{
	auto& lights = SM( renderable )->affectingLights;
	lights.erase( std::remove( lights.begin(), lights.end(), light ), lights.end() );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// shadow settings

struct ShadowSettings
{
	std::map<int, String16> stencilShadowsMaterials, casterMaterials;
	std::map<std::pair<int, int>, Vec2> lightBias;
	struct
	{
		int directionalFormat, directionalSize, directionalCount, splitCount;
		std::vector<float> splitDistances;
		int spotFormat, spotSize, spotCount, pointFormat, pointSize, pointCount;
	} textures = { 26, 512, 1, 1, {}, 26, 512, 1, 26, 256, 1 }; //until set, those the managed scene manager starts with
	bool texturesCreated = false;
};

static std::map<SceneManager*, ShadowSettings> shadowSettings;

EXPORT void MyOgreSceneManager_setShadowTechnique( void* sceneManager, int technique ) { ( (SceneManager*)sceneManager )->shadowTechnique = technique; }
EXPORT void* MyOgreSceneManager_getShadowColour( void* sceneManager ) { return &( (SceneManager*)sceneManager )->shadowColour; }
EXPORT void MyOgreSceneManager_setShadowColour( void* sceneManager, const Colour* value ) { ( (SceneManager*)sceneManager )->shadowColour = *value; }
EXPORT float MyOgreSceneManager_getShadowFarDistance( void* sceneManager ) { return ( (SceneManager*)sceneManager )->shadowFarDistance; }
EXPORT void MyOgreSceneManager_setShadowFarDistance( void* sceneManager, float value ) { ( (SceneManager*)sceneManager )->shadowFarDistance = value; }
EXPORT void MyOgreSceneManager_setShadowTextureFadeStart( void* sceneManager, float value ) { ( (SceneManager*)sceneManager )->shadowTextureFadeStart = value; }
EXPORT BOOLRET MyOgreSceneManager_getShadowCasterRenderBackFaces( void* sceneManager ) { return RB( ( (SceneManager*)sceneManager )->shadowCasterRenderBackFaces ); }
EXPORT void MyOgreSceneManager_setShadowCasterRenderBackFaces( void* sceneManager, B8 value ) { ( (SceneManager*)sceneManager )->shadowCasterRenderBackFaces = value != 0; }
EXPORT BOOLRET MyOgreSceneManager_getShadowTextureSelfShadow( void* sceneManager ) { return RB( ( (SceneManager*)sceneManager )->shadowTextureSelfShadow ); }
EXPORT void MyOgreSceneManager_setShadowTextureSelfShadow( void* sceneManager, B8 value ) { ( (SceneManager*)sceneManager )->shadowTextureSelfShadow = value != 0; }
EXPORT void MyOgreSceneManager_setDrawShadowDebugging( void* sceneManager, B8 value ) { ( (SceneManager*)sceneManager )->drawShadowDebugging = value != 0; }

EXPORT void MyOgreSceneManager_setShadowTextureCasterMaterial( void* sceneManager, int lightType, const char16_t* name )
{
	shadowSettings[ (SceneManager*)sceneManager ].casterMaterials[ lightType ] = ToString16( name );
}

EXPORT void MyOgreSceneManager_setStencilShadowsMaterial( void* sceneManager, int lightType, const char16_t* name )
{
	shadowSettings[ (SceneManager*)sceneManager ].stencilShadowsMaterials[ lightType ] = ToString16( name );
}

EXPORT void MyOgreSceneManager_setShadowLightBias( void* sceneManager, int lightType, int index, float constant, float slope )
{
	shadowSettings[ (SceneManager*)sceneManager ].lightBias[ { lightType, index } ] = { constant, slope };
}

EXPORT void MyOgreSceneManager_setShadowTextureSettings( void* sceneManager, int directionalFormat, int directionalSize,
	int directionalCount, int splitCount, const float* splitDistances, int splitDistanceCount, int spotFormat, int spotSize,
	int spotCount, int pointFormat, int pointSize, int pointCount )
{
	ShadowSettings& settings = shadowSettings[ (SceneManager*)sceneManager ];
	settings.textures = { directionalFormat, directionalSize, directionalCount, splitCount,
		std::vector<float>( splitDistances, splitDistances + ( splitDistances ? splitDistanceCount : 0 ) ),
		spotFormat, spotSize, spotCount, pointFormat, pointSize, pointCount };
	settings.texturesCreated = false;
}

// The shadow textures are made when shadows are first rendered; nothing is drawn, so there are none.
EXPORT void MyOgreSceneManager_destroyShadowTextures( void* sceneManager )
{
	shadowSettings[ (SceneManager*)sceneManager ].texturesCreated = false;
}

EXPORT void MyOgreSceneManager_destroyAdditionalMRTs( void* sceneManager )
{
}

void GetShadowTextureCounts( SceneManager* sceneManager, int lightType, int& maxCount, int& splitCount )
{
	auto& textures = shadowSettings[ sceneManager ].textures;
	maxCount = lightType == 0 ? textures.pointCount : lightType == 1 ? textures.directionalCount : textures.spotCount;
	splitCount = textures.splitCount;
}

EXPORT void MyOgreSceneManager_findShadowCastersForLight_addMovableObject( void* sceneManagerPointer, void* object )
{
	SceneManager* sceneManager = (SceneManager*)sceneManagerPointer;
	sceneManager->shadowCasters[ sceneManager->shadowCasterLight ].push_back( object );
}

EXPORT void MyOgreSceneManager_findShadowCastersForLight_addStaticMeshObject( void* sceneManagerPointer, void* renderable )
{
	SceneManager* sceneManager = (SceneManager*)sceneManagerPointer;
	sceneManager->shadowCasters[ sceneManager->shadowCasterLight ].push_back( renderable );
}
