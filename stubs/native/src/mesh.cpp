// Stand-in for the native renderer: the mesh manager's registry of meshes, meshes made in code and
// their submeshes, and the entities (mesh objects) made from them.
#include "world.h"

static Mesh* ME( void* holder ) { return ( (MeshHolder*)holder )->mesh.get(); }

/////////////////////////////////////////////////////////////////////////////////////////////////
// mesh manager

EXPORT void* OgreMeshManager_createManual( void* rootPointer, const char16_t* name )
{
	Root* root = (Root*)rootPointer;
	String16 key = Key( ToString16( name ) );
	if( root->meshes.count( key ) )
	{
		root->Log( u"A resource with the name " + ToString16( name ) + u" already exists.", 3 );
		return nullptr;
	}
	auto mesh = std::make_shared<Mesh>();
	mesh->root = root;
	mesh->name = ToString16( name );
	mesh->manual = true;
	root->meshes[ key ] = mesh;
	return new MeshHolder{ mesh };
}

EXPORT void OgreMeshManager_remove( void* rootPointer, void* holder )
{
	Root* root = (Root*)rootPointer;
	auto it = root->meshes.find( Key( ME( holder )->name ) );
	if( it != root->meshes.end() && it->second.get() == ME( holder ) )
		root->meshes.erase( it );
}

EXPORT BOOLRET OgreMeshManager_resourceExists( void* root, const char16_t* name )
{
	return RB( ( (Root*)root )->meshes.count( Key( ToString16( name ) ) ) != 0 );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// mesh

EXPORT void OgreMeshPtr_Delete( void* holder ) { delete (MeshHolder*)holder; }
EXPORT void* OgreMeshPtr_getName( void* holder ) { return OutString( ME( holder )->name ); }
EXPORT int OgreMeshPtr_getNumSubMeshes( void* holder ) { return (int)ME( holder )->subMeshes.size(); }

EXPORT void* OgreMeshPtr_getSubMesh( void* holder, int index )
{
	auto& subMeshes = ME( holder )->subMeshes;
	return index >= 0 && index < (int)subMeshes.size() ? subMeshes[ index ].get() : nullptr;
}

EXPORT void* OgreMeshPtr_createSubMesh( void* holder )
{
	SubMesh* subMesh = new SubMesh();
	subMesh->parent = ME( holder );
	ME( holder )->subMeshes.emplace_back( subMesh );
	return subMesh;
}

EXPORT void* OgreMeshPtr_getSubMeshName( void* holder, int index )
{
	auto& names = ME( holder )->subMeshNames;
	auto it = names.find( index );
	return OutString( it != names.end() ? it->second : String16() );
}

EXPORT void OgreMeshPtr_nameSubMesh( void* holder, const char16_t* name, int index )
{
	ME( holder )->subMeshNames[ index ] = ToString16( name );
}

EXPORT void* OgreMeshPtr_getSharedVertexData( void* holder ) { return ME( holder )->sharedVertexData; }

// The mesh takes the vertex data over.
EXPORT void OgreMeshPtr_setSharedVertexData( void* holder, void* vertexData )
{
	Mesh* mesh = ME( holder );
	if( mesh->sharedVertexData != (VertexData*)vertexData )
		delete mesh->sharedVertexData;
	mesh->sharedVertexData = (VertexData*)vertexData;
}

EXPORT void OgreMeshPtr_getBounds( void* holder, Vec3* minimum, Vec3* maximum )
{
	*minimum = ME( holder )->bounds.minimum;
	*maximum = ME( holder )->bounds.maximum;
}

EXPORT void OgreMeshPtr_setBoundsAndRadius( void* holder, const Vec3* minimum, const Vec3* maximum, float radius )
{
	Mesh* mesh = ME( holder );
	mesh->bounds = Box();
	mesh->bounds.Merge( *minimum );
	mesh->bounds.Merge( *maximum );
	mesh->boundingRadius = radius;
}

EXPORT float OgreMeshPtr_getBoundingSphereRadius( void* holder ) { return ME( holder )->boundingRadius; }
EXPORT void* OgreMeshPtr_getSkeletonName( void* holder ) { return OutString( ME( holder )->skeletonName ); }
EXPORT void OgreMeshPtr_setSkeletonName( void* holder, const char16_t* name ) { ME( holder )->skeletonName = ToString16( name ); }
EXPORT BOOLRET OgreMeshPtr_hasSkeleton( void* holder ) { return RB( !ME( holder )->skeletonName.empty() ); }
EXPORT int OgreMeshPtr_getVertexBufferUsage( void* holder ) { return ME( holder )->vertexBufferUsage; }
EXPORT int OgreMeshPtr_getIndexBufferUsage( void* holder ) { return ME( holder )->indexBufferUsage; }
EXPORT BOOLRET OgreMeshPtr_isEdgeListBuilt( void* holder ) { return RB( ME( holder )->edgeListBuilt ); }

/////////////////////////////////////////////////////////////////////////////////////////////////
// submesh

static SubMesh* S( void* p ) { return (SubMesh*)p; }

EXPORT void* OgreSubMesh_getMaterialName( void* subMesh ) { return OutString( S( subMesh )->materialName ); }
EXPORT void OgreSubMesh_setMaterialName( void* subMesh, const char16_t* name ) { S( subMesh )->materialName = ToString16( name ); }
EXPORT BOOLRET OgreSubMesh_getUseSharedVertices( void* subMesh ) { return RB( S( subMesh )->useSharedVertices ); }
EXPORT void OgreSubMesh_setUseSharedVertices( void* subMesh, B8 value ) { S( subMesh )->useSharedVertices = value != 0; }
EXPORT void* OgreSubMesh_getVertexData( void* subMesh ) { return S( subMesh )->vertexData; }
EXPORT void* OgreSubMesh_getIndexData( void* subMesh ) { return S( subMesh )->indexData; }

// The submesh takes the vertex data over.
EXPORT void OgreSubMesh_setVertexData( void* subMeshPointer, void* vertexData )
{
	SubMesh* subMesh = S( subMeshPointer );
	if( subMesh->vertexData != (VertexData*)vertexData )
		delete subMesh->vertexData;
	subMesh->vertexData = (VertexData*)vertexData;
}

// The submesh takes the index data over.
EXPORT void OgreSubMesh_setIndexData( void* subMeshPointer, void* indexData )
{
	SubMesh* subMesh = S( subMeshPointer );
	if( subMesh->indexData != (IndexData*)indexData )
		delete subMesh->indexData;
	subMesh->indexData = (IndexData*)indexData;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// entity

Box Entity::GetBoundingBox() const
{
	return customBounds ? localBounds : mesh->bounds;
}

float Entity::GetBoundingRadius() const
{
	return customBounds ? boundingRadius : mesh->boundingRadius;
}

// Each submesh is one batch of its triangles.
void Entity::CountRendered( unsigned int& triangles, unsigned int& batches ) const
{
	for( auto& subEntity : subEntities )
	{
		SubMesh* subMesh = subEntity->subMesh;
		VertexData* vertexData = subMesh->useSharedVertices ? mesh->sharedVertexData : subMesh->vertexData;
		if( subMesh->indexData && subMesh->indexData->indexBuffer )
			triangles += subMesh->indexData->indexCount / 3;
		else if( vertexData )
			triangles += vertexData->vertexCount / 3;
		batches++;
	}
}

bool Entity::HasPassWithEnabledLighting() const
{
	for( auto& subEntity : subEntities )
	{
		std::shared_ptr<Material> material = mesh->root->GetMaterial( subEntity->materialName );
		if( !material )
			continue;
		for( auto& technique : material->techniques )
			for( auto& pass : technique->passes )
				if( pass->lighting )
					return true;
	}
	return false;
}

// Each subentity is drawn with the passes of its material's best technique.
void Entity::AddPasses( std::vector<Pass*>& passes ) const
{
	for( auto& subEntity : subEntities )
	{
		std::shared_ptr<Material> material = mesh->root->GetMaterial( subEntity->materialName );
		Technique* technique = material ? BestTechnique( *material ) : nullptr;
		if( technique )
			for( auto& pass : technique->passes )
				passes.push_back( pass.get() );
	}
}

EXPORT void* MyOgreSceneManager_createEntity( void* sceneManagerPointer, const char16_t* meshName, void** error )
{
	SceneManager* sceneManager = (SceneManager*)sceneManagerPointer;
	Root* root = sceneManager->root;
	auto it = root->meshes.find( Key( ToString16( meshName ) ) );
	if( it == root->meshes.end() )
	{
		SetError( error, u"Cannot locate resource " + ToString16( meshName ) + u"." );
		return nullptr;
	}

	static unsigned int counter = 0;
	Entity* entity = new Entity();
	entity->creator = sceneManager;
	entity->name = u"Entity" + Utf8To16( std::to_string( counter++ ) );
	entity->mesh = it->second;
	for( auto& subMesh : entity->mesh->subMeshes )
	{
		SubEntity* subEntity = new SubEntity();
		subEntity->parent = entity;
		subEntity->subMesh = subMesh.get();
		subEntity->materialName = subMesh->materialName.empty() ? String16( u"BaseWhite" ) : subMesh->materialName;
		entity->subEntities.emplace_back( subEntity );
	}
	sceneManager->objects.push_back( entity );
	SetError( error, String16() );
	return static_cast<MovableObject*>( entity );
}

static Entity* E( void* p ) { return static_cast<Entity*>( (MovableObject*)p ); }

EXPORT void* OgreEntity_castToMovableObject( void* entity ) { return entity; }
EXPORT int OgreEntity_getNumSubEntities( void* entity ) { return (int)E( entity )->subEntities.size(); }

EXPORT void* OgreEntity_getSubEntity( void* entity, int index )
{
	auto& subEntities = E( entity )->subEntities;
	return index >= 0 && index < (int)subEntities.size() ? subEntities[ index ].get() : nullptr;
}

EXPORT void OgreEntity_setMaterialName( void* entity, const char16_t* name )
{
	for( auto& subEntity : E( entity )->subEntities )
		subEntity->materialName = ToString16( name );
}

EXPORT void OgreEntity_setCustomBoundsAndRadius( void* entityPointer, const Vec3* minimum, const Vec3* maximum, float radius )
{
	Entity* entity = E( entityPointer );
	entity->customBounds = true;
	entity->localBounds = Box();
	entity->localBounds.Merge( *minimum );
	entity->localBounds.Merge( *maximum );
	entity->boundingRadius = radius;
}

EXPORT void OgreEntity_setMeshLodBias( void* entity, float factor, int maximum, int minimum )
{
	E( entity )->meshLodFactor = factor;
	E( entity )->meshLodMax = maximum;
	E( entity )->meshLodMin = minimum;
}

// Meshes made in code have one level of detail.
EXPORT int OgreEntity_getMeshLodIndex( void* entity ) { return 0; }
EXPORT int OgreEntity_getNumManualLodLevels( void* entity ) { return 0; }
EXPORT void* OgreEntity_getManualLodLevel( void* entity, int index ) { return nullptr; }

/////////////////////////////////////////////////////////////////////////////////////////////////
// sub entity

static SubEntity* SE( void* p ) { return (SubEntity*)p; }

EXPORT void* OgreSubEntity_getMaterialName( void* subEntity ) { return OutString( SE( subEntity )->materialName ); }
EXPORT void OgreSubEntity_setMaterialName( void* subEntity, const char16_t* name ) { SE( subEntity )->materialName = ToString16( name ); }
EXPORT BOOLRET OgreSubEntity_getAllowFrustumGlobalClipPlanes( void* subEntity ) { return RB( SE( subEntity )->allowFrustumGlobalClipPlanes ); }
EXPORT void OgreSubEntity_setAllowFrustumGlobalClipPlanes( void* subEntity, B8 value ) { SE( subEntity )->allowFrustumGlobalClipPlanes = value != 0; }
EXPORT void OgreSubEntity_setCustomParameter( void* subEntity, int index, const Vec4* value ) { SE( subEntity )->customParameters[ index ] = *value; }

EXPORT void OgreSubEntity_setLightmap( void* subEntity, void* textureUnit, const Vec4* uvTransform )
{
	SE( subEntity )->lightmapTextureUnit = textureUnit;
	SE( subEntity )->lightmapUVTransform = *uvTransform;
}
