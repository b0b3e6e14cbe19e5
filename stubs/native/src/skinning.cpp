// Stand-in for the native renderer: software skinning of entities. Each time an entity's skeleton
// instance is posed, the positions and normals of its mesh's vertices are moved by the bones they
// are assigned to, by their weights, into vertex data of the entity's own; that is the vertex data
// the entity and its subentities bind. Vertices with no bone assignment stay where they are.
#include "world.h"

// A bone's binding pose in skeleton space.
static Mat4 BindingTransform( const Bone* bone )
{
	Mat4 local = Mat4::FromTransform( bone->initialPosition, bone->initialScale, bone->initialOrientation );
	return bone->parent ? BindingTransform( bone->parent ) * local : local;
}

// The move of each bone from its binding pose to its current pose, by handle.
static std::vector<Mat4> BoneOffsets( const Skeleton* skeleton )
{
	std::vector<Mat4> offsets;
	for( auto& bone : skeleton->bones )
	{
		Vec3 position, scale;
		Quat orientation;
		bone->Derived( position, orientation, scale );
		offsets.push_back( Mat4::FromTransform( position, scale, orientation ) * BindingTransform( bone.get() ).Inverse() );
	}
	return offsets;
}

static const int VET_FLOAT3 = 2;
static const int VES_POSITION = 1, VES_NORMAL = 4;

// The bytes of a float3 element of a vertex, or NULL.
static float* ElementOf( const VertexData* data, int semantic, int vertex )
{
	for( auto& element : data->declaration->elements )
	{
		if( element.semantic != semantic || element.type != VET_FLOAT3 )
			continue;
		auto found = data->binding.bindings.find( element.source );
		if( found == data->binding.bindings.end() || !found->second )
			return nullptr;
		HardwareBuffer* buffer = found->second.get();
		int vertexSize = buffer->vertexSize ? buffer->vertexSize : data->declaration->VertexSize( element.source );
		size_t offset = (size_t)( data->vertexStart + vertex ) * vertexSize + element.offset;
		return offset + 3 * sizeof( float ) <= buffer->data.size() ? (float*)( buffer->data.data() + offset ) : nullptr;
	}
	return nullptr;
}

static void Skin( const VertexData* source, const std::map<int, BoneAssignment>& assignments,
	const std::vector<Mat4>& offsets, std::unique_ptr<VertexData>& target )
{
	if( !source )
		return;
	if( !target )
		target.reset( source->Clone( true ) );
	for( int v = 0; v < source->vertexCount; v++ )
	{
		auto found = assignments.find( v );
		if( found == assignments.end() )
			continue;
		const BoneAssignment& assignment = found->second;
		float* position = ElementOf( source, VES_POSITION, v );
		float* normal = ElementOf( source, VES_NORMAL, v );
		Vec3 p = position ? Vec3{ position[ 0 ], position[ 1 ], position[ 2 ] } : Vec3{ 0, 0, 0 };
		Vec3 n = normal ? Vec3{ normal[ 0 ], normal[ 1 ], normal[ 2 ] } : Vec3{ 0, 0, 0 };
		Vec3 skinnedPosition = { 0, 0, 0 }, skinnedNormal = { 0, 0, 0 };
		for( int i = 0; i < assignment.count; i++ )
		{
			int bone = assignment.items[ i ].bone;
			if( bone < 0 || bone >= (int)offsets.size() )
				continue;
			float weight = assignment.items[ i ].weight;
			const Mat4& offset = offsets[ bone ];
			skinnedPosition = skinnedPosition + offset.TransformPoint( p ) * weight;
			skinnedNormal = skinnedNormal + ( offset.TransformPoint( n ) - offset.TransformPoint( { 0, 0, 0 } ) ) * weight;
		}
		if( float* out = ElementOf( target.get(), VES_POSITION, v ) )
			memcpy( out, &skinnedPosition, sizeof( Vec3 ) );
		if( float* out = ElementOf( target.get(), VES_NORMAL, v ) )
		{
			Vec3 unit = skinnedNormal.Normalized();
			memcpy( out, &unit, sizeof( Vec3 ) );
		}
	}
}

void SkinEntity( Entity* entity )
{
	Skeleton* skeleton = entity->skeletonInstance.get();
	if( !skeleton )
		return;
	std::vector<Mat4> offsets = BoneOffsets( skeleton );
	Mesh* mesh = entity->mesh.get();
	Skin( mesh->sharedVertexData, mesh->sharedBoneAssignments, offsets, entity->skinnedSharedVertexData );
	for( auto& subEntity : entity->subEntities )
	{
		if( !subEntity->subMesh->useSharedVertices )
			Skin( subEntity->subMesh->vertexData, subEntity->subMesh->boneAssignments, offsets, subEntity->skinnedVertexData );
	}
}

// The skinned vertices once the entity has been posed, else the mesh's own.
static VertexData* SharedVertexDataForBinding( Entity* entity )
{
	if( entity->skinnedSharedVertexData )
		return entity->skinnedSharedVertexData.get();
	return entity->mesh->sharedVertexData;
}

EXPORT void* OgreEntity_getVertexDataForBinding( void* entity )
{
	return SharedVertexDataForBinding( static_cast<Entity*>( (MovableObject*)entity ) );
}

EXPORT void* OgreSubEntity_getVertexDataForBinding( void* subEntityPointer )
{
	SubEntity* subEntity = (SubEntity*)subEntityPointer;
	if( subEntity->subMesh->useSharedVertices )
		return SharedVertexDataForBinding( subEntity->parent );
	if( subEntity->skinnedVertexData )
		return subEntity->skinnedVertexData.get();
	return subEntity->subMesh->vertexData;
}
