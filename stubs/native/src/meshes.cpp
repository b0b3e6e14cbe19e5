// Stand-in for the native renderer: meshes made in code and read from files. Plane meshes, saving a
// mesh to a file in the stand-in's own plain layout and loading it back, LOD levels, tangents, edge
// lists, poses, mesh animations and bone assignments.
#include "world.h"

static Mesh* ME( void* holder ) { return ( (MeshHolder*)holder )->mesh.get(); }

/////////////////////////////////////////////////////////////////////////////////////////////////
// reading and writing vertex and index data

enum { SemanticPosition = 1, SemanticNormal = 4, SemanticTexCoords = 7, SemanticTangent = 9 };
enum { TypeFloat1 = 0, TypeFloat2 = 1, TypeFloat3 = 2, TypeFloat4 = 3 };

static const VertexElement* FindElement( const VertexData* data, int semantic, int index )
{
	for( const VertexElement& e : data->declaration->elements )
		if( e.semantic == semantic && e.index == index )
			return &e;
	return nullptr;
}

// The float components of an element of each vertex, or false if the element or its buffer is missing.
static bool ReadFloats( const VertexData* data, int semantic, int index, int components, std::vector<float>& out )
{
	const VertexElement* e = FindElement( data, semantic, index );
	if( !e || e->type < TypeFloat1 || e->type > TypeFloat4 )
		return false;
	auto it = data->binding.bindings.find( e->source );
	if( it == data->binding.bindings.end() )
		return false;
	const HardwareBuffer* buffer = it->second.get();
	int have = e->type - TypeFloat1 + 1;
	out.assign( (size_t)data->vertexCount * components, 0.0f );
	for( int v = 0; v < data->vertexCount; v++ )
	{
		size_t offset = (size_t)( data->vertexStart + v ) * buffer->vertexSize + e->offset;
		if( offset + have * sizeof( float ) > buffer->data.size() )
			return false;
		memcpy( &out[ (size_t)v * components ], buffer->data.data() + offset, std::min( have, components ) * sizeof( float ) );
	}
	return true;
}

static std::vector<Vec3> ReadVec3( const VertexData* data, int semantic, int index = 0 )
{
	std::vector<float> floats;
	std::vector<Vec3> result;
	if( !ReadFloats( data, semantic, index, 3, floats ) )
		return result;
	for( size_t i = 0; i < floats.size(); i += 3 )
		result.push_back( { floats[ i ], floats[ i + 1 ], floats[ i + 2 ] } );
	return result;
}

static std::vector<int> ReadIndices( const IndexData* data )
{
	std::vector<int> result;
	if( !data || !data->indexBuffer )
		return result;
	const HardwareBuffer* buffer = data->indexBuffer.get();
	int size = IndexSize( buffer->indexType );
	for( int i = 0; i < data->indexCount; i++ )
	{
		size_t offset = (size_t)( data->indexStart + i ) * size;
		if( offset + size > buffer->data.size() )
			break;
		if( size == 2 )
		{
			uint16_t value;
			memcpy( &value, buffer->data.data() + offset, 2 );
			result.push_back( value );
		}
		else
		{
			uint32_t value;
			memcpy( &value, buffer->data.data() + offset, 4 );
			result.push_back( (int)value );
		}
	}
	return result;
}

static HardwareBufferPtr NewVertexBuffer( int vertexSize, int numVertices, int usage )
{
	auto buffer = std::make_shared<HardwareBuffer>();
	buffer->kind = HardwareBuffer::Vertex;
	buffer->usage = usage;
	buffer->shadowBuffer = true;
	buffer->vertexSize = vertexSize;
	buffer->numVertices = numVertices;
	buffer->data.resize( (size_t)vertexSize * numVertices );
	return buffer;
}

// Index data holding the indices in a 16-bit buffer where they fit, else a 32-bit one.
static IndexData* NewIndexData( const std::vector<int>& indices, int usage )
{
	int maxIndex = 0;
	for( int i : indices )
		maxIndex = std::max( maxIndex, i );
	auto buffer = std::make_shared<HardwareBuffer>();
	buffer->kind = HardwareBuffer::Index;
	buffer->usage = usage;
	buffer->shadowBuffer = true;
	buffer->indexType = maxIndex < 65536 ? 0 : 1;
	buffer->numIndexes = (int)indices.size();
	buffer->data.resize( (size_t)IndexSize( buffer->indexType ) * indices.size() );
	for( size_t i = 0; i < indices.size(); i++ )
	{
		if( buffer->indexType == 0 )
		{
			uint16_t value = (uint16_t)indices[ i ];
			memcpy( buffer->data.data() + i * 2, &value, 2 );
		}
		else
		{
			uint32_t value = (uint32_t)indices[ i ];
			memcpy( buffer->data.data() + i * 4, &value, 4 );
		}
	}
	IndexData* data = new IndexData();
	data->indexBuffer = buffer;
	data->indexCount = (int)indices.size();
	return data;
}

// The vertex data a submesh draws from.
static VertexData* UsedVertexData( Mesh* mesh, SubMesh* subMesh )
{
	return subMesh->useSharedVertices ? mesh->sharedVertexData : subMesh->vertexData;
}

static size_t MeshMemorySize( const Mesh* mesh )
{
	std::set<const HardwareBuffer*> buffers;
	auto addVertexData = [&]( const VertexData* data )
	{
		if( data )
			for( auto& pair : data->binding.bindings )
				buffers.insert( pair.second.get() );
	};
	addVertexData( mesh->sharedVertexData );
	for( auto& subMesh : mesh->subMeshes )
	{
		addVertexData( subMesh->vertexData );
		if( subMesh->indexData && subMesh->indexData->indexBuffer )
			buffers.insert( subMesh->indexData->indexBuffer.get() );
		for( auto& lod : subMesh->lodFaceList )
			if( lod->indexBuffer )
				buffers.insert( lod->indexBuffer.get() );
	}
	size_t size = sizeof( Mesh );
	for( const HardwareBuffer* buffer : buffers )
		size += buffer->data.size();
	return size;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// planes

struct PlaneParameters
{
	Plane plane;
	float width, height;
	int xSegments, ySegments;
	bool normals;
	int numTexCoordSets;
	float uTile, vTile;
	Vec3 upVector;
	//curved illusion planes
	bool curved = false;
	float curvature = 0;
	Quat orientation = Quat::Identity();
	int ySegmentsToKeep = -1;
};

// Fills a mesh with one submesh over a grid of (xSegments + 1) x (kept y segments + 1) vertices on
// the plane, two triangles a cell facing along the plane's normal.
static void BuildPlane( Mesh* mesh, PlaneParameters p )
{
	if( p.ySegmentsToKeep < 0 || p.ySegmentsToKeep > p.ySegments )
		p.ySegmentsToKeep = p.ySegments;
	Vec3 zAxis = p.plane.normal.Normalized();
	Vec3 xAxis = p.upVector.Cross( zAxis ).Normalized();
	Vec3 yAxis = zAxis.Cross( xAxis );
	Vec3 origin = p.plane.normal * -p.plane.d;

	VertexData* data = new VertexData();
	int offset = 0;
	data->declaration->elements.push_back( { 0, offset, TypeFloat3, SemanticPosition, 0 } );
	offset += 12;
	if( p.normals )
	{
		data->declaration->elements.push_back( { 0, offset, TypeFloat3, SemanticNormal, 0 } );
		offset += 12;
	}
	for( int i = 0; i < p.numTexCoordSets; i++ )
	{
		data->declaration->elements.push_back( { 0, offset, TypeFloat2, SemanticTexCoords, i } );
		offset += 8;
	}
	int columns = p.xSegments + 1, rows = p.ySegmentsToKeep + 1;
	data->vertexCount = columns * rows;
	HardwareBufferPtr buffer = NewVertexBuffer( offset, data->vertexCount, mesh->vertexBufferUsage );
	data->binding.bindings[ 0 ] = buffer;

	//the curved plane's texture coordinates are where the view from a point under the plane's
	//centre meets a sphere around that point, whose radius grows as the curvature falls
	const float sphereRadius = 100.0f - p.curvature, cameraPosition = sphereRadius - 5.0f;
	Quat inverseOrientation = p.orientation.Inverse();

	float* out = (float*)buffer->data.data();
	Box bounds;
	float radius = 0;
	float halfWidth = p.width / 2, halfHeight = p.height / 2;
	for( int y = p.ySegments - p.ySegmentsToKeep; y <= p.ySegments; y++ )
	{
		for( int x = 0; x <= p.xSegments; x++ )
		{
			float localX = x * p.width / p.xSegments - halfWidth, localY = y * p.height / p.ySegments - halfHeight;
			Vec3 position = origin + xAxis * localX + yAxis * localY;
			bounds.Merge( position );
			radius = std::max( radius, position.Length() );
			*out++ = position.x;
			*out++ = position.y;
			*out++ = position.z;
			if( p.normals )
			{
				*out++ = zAxis.x;
				*out++ = zAxis.y;
				*out++ = zAxis.z;
			}
			float u = x * p.uTile / p.xSegments, v = 1.0f - y * p.vTile / p.ySegments;
			if( p.curved )
			{
				Vec3 direction = ( inverseOrientation * Vec3{ localX, -p.plane.d, -localY } ).Normalized();
				float distance = std::sqrt( cameraPosition * cameraPosition * ( direction.y * direction.y - 1.0f ) +
					sphereRadius * sphereRadius ) - cameraPosition * direction.y;
				u = direction.x * distance * 0.01f * p.uTile;
				v = 1.0f - direction.z * distance * 0.01f * p.vTile;
			}
			for( int i = 0; i < p.numTexCoordSets; i++ )
			{
				*out++ = u;
				*out++ = v;
			}
		}
	}

	std::vector<int> indices;
	for( int y = 0; y < rows - 1; y++ )
	{
		for( int x = 0; x < columns - 1; x++ )
		{
			int bottom = y * columns + x, top = ( y + 1 ) * columns + x;
			indices.insert( indices.end(), { top, bottom, top + 1 } );
			indices.insert( indices.end(), { top + 1, bottom, bottom + 1 } );
		}
	}

	delete mesh->sharedVertexData;
	mesh->sharedVertexData = data;
	SubMesh* subMesh = new SubMesh();
	subMesh->parent = mesh;
	subMesh->useSharedVertices = true;
	delete subMesh->indexData;
	subMesh->indexData = NewIndexData( indices, mesh->indexBufferUsage );
	mesh->subMeshes.emplace_back( subMesh );
	mesh->bounds = bounds;
	mesh->boundingRadius = radius;
}

static void* CreatePlaneMesh( Root* root, const char16_t* name, const PlaneParameters& parameters )
{
	String16 key = Key( ToString16( name ) );
	if( root->meshes.count( key ) || parameters.xSegments <= 0 || parameters.ySegments <= 0 )
	{
		root->Log( u"Cannot create the plane " + ToString16( name ) + u".", 3 );
		return nullptr;
	}
	auto mesh = std::make_shared<Mesh>();
	mesh->root = root;
	mesh->name = ToString16( name );
	mesh->manual = true;
	BuildPlane( mesh.get(), parameters );
	root->meshes[ key ] = mesh;
	return new MeshHolder{ mesh };
}

EXPORT void* OgreMeshManager_createPlane( void* root, const char16_t* name, const Plane* plane, float width, float height,
	int xSegments, int ySegments, B8 normals, int numTexCoordSets, float uTile, float vTile, const Vec3* upVector )
{
	PlaneParameters p = { *plane, width, height, xSegments, ySegments, normals != 0, numTexCoordSets, uTile, vTile, *upVector };
	return CreatePlaneMesh( (Root*)root, name, p );
}

EXPORT void* OgreMeshManager_createCurvedIllusionPlane( void* root, const char16_t* name, const Plane* plane, float width,
	float height, float curvature, int xSegments, int ySegments, B8 normals, int numTexCoordSets, float uTile, float vTile,
	const Vec3* upVector, const Quat* orientation, int ySegmentsToKeep )
{
	PlaneParameters p = { *plane, width, height, xSegments, ySegments, normals != 0, numTexCoordSets, uTile, vTile, *upVector };
	p.curved = true;
	p.curvature = curvature;
	p.orientation = *orientation;
	p.ySegmentsToKeep = ySegmentsToKeep;
	return CreatePlaneMesh( (Root*)root, name, p );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// the mesh file: the stand-in's own plain layout of what a mesh holds

static const char MeshFileMagic[] = "StandInMesh 1\n";

struct MeshWriter
{
	std::vector<uint8_t> out;

	void Bytes( const void* data, size_t size ) { out.insert( out.end(), (const uint8_t*)data, (const uint8_t*)data + size ); }
	void Int( int32_t v ) { Bytes( &v, 4 ); }
	void Float( float v ) { Bytes( &v, 4 ); }
	void Vector( const Vec3& v ) { Bytes( &v, sizeof( Vec3 ) ); }
	void String( const String16& s ) { Int( (int32_t)s.size() ); Bytes( s.data(), s.size() * 2 ); }

	void Buffer( const HardwareBuffer& b )
	{
		Int( b.kind );
		Int( b.usage );
		Int( b.shadowBuffer );
		Int( b.vertexSize );
		Int( b.numVertices );
		Int( b.indexType );
		Int( b.numIndexes );
		Int( (int32_t)b.data.size() );
		Bytes( b.data.data(), b.data.size() );
	}

	void Vertices( const VertexData* data )
	{
		Int( data != nullptr );
		if( !data )
			return;
		Int( data->vertexStart );
		Int( data->vertexCount );
		Int( (int32_t)data->declaration->elements.size() );
		for( const VertexElement& e : data->declaration->elements )
		{
			Int( e.source );
			Int( e.offset );
			Int( e.type );
			Int( e.semantic );
			Int( e.index );
		}
		Int( (int32_t)data->binding.bindings.size() );
		for( auto& pair : data->binding.bindings )
		{
			Int( pair.first );
			Buffer( *pair.second );
		}
	}

	void Indices( const IndexData* data )
	{
		Int( data != nullptr );
		if( !data )
			return;
		Int( data->indexStart );
		Int( data->indexCount );
		Int( data->indexBuffer != nullptr );
		if( data->indexBuffer )
			Buffer( *data->indexBuffer );
	}

	void BoneAssignments( const std::map<int, BoneAssignment>& assignments )
	{
		Int( (int32_t)assignments.size() );
		for( auto& pair : assignments )
		{
			Int( pair.first );
			Int( pair.second.count );
			for( int i = 0; i < pair.second.count; i++ )
			{
				Int( pair.second.items[ i ].bone );
				Float( pair.second.items[ i ].weight );
			}
		}
	}
};

struct MeshReader
{
	const std::vector<uint8_t>& in;
	size_t position = 0;
	bool failed = false;

	explicit MeshReader( const std::vector<uint8_t>& in ) : in( in ) {}

	bool Bytes( void* data, size_t size )
	{
		if( failed || position + size > in.size() )
		{
			failed = true;
			if( size )
				memset( data, 0, size );
			return false;
		}
		memcpy( data, in.data() + position, size );
		position += size;
		return true;
	}
	int32_t Int() { int32_t v = 0; Bytes( &v, 4 ); return v; }
	float Float() { float v = 0; Bytes( &v, 4 ); return v; }
	Vec3 Vector() { Vec3 v = { 0, 0, 0 }; Bytes( &v, sizeof( Vec3 ) ); return v; }
	//a count of items each at least itemSize bytes long, or 0 and failed if the file is shorter
	int Count( size_t itemSize )
	{
		int32_t count = Int();
		if( count < 0 || (size_t)count * itemSize > in.size() - std::min( position, in.size() ) )
		{
			failed = true;
			return 0;
		}
		return count;
	}
	String16 String()
	{
		int count = Count( 2 );
		String16 s( count, u'\0' );
		Bytes( &s[ 0 ], (size_t)count * 2 );
		return s;
	}

	HardwareBufferPtr Buffer()
	{
		auto b = std::make_shared<HardwareBuffer>();
		b->kind = Int() == HardwareBuffer::Index ? HardwareBuffer::Index : HardwareBuffer::Vertex;
		b->usage = Int();
		b->shadowBuffer = Int() != 0;
		b->vertexSize = Int();
		b->numVertices = Int();
		b->indexType = Int();
		b->numIndexes = Int();
		b->data.resize( Count( 1 ) );
		Bytes( b->data.data(), b->data.size() );
		return b;
	}

	VertexData* Vertices()
	{
		if( !Int() )
			return nullptr;
		VertexData* data = new VertexData();
		data->vertexStart = Int();
		data->vertexCount = Int();
		int elements = Count( 20 );
		for( int i = 0; i < elements; i++ )
		{
			VertexElement e;
			e.source = Int();
			e.offset = Int();
			e.type = Int();
			e.semantic = Int();
			e.index = Int();
			data->declaration->elements.push_back( e );
		}
		int bindings = Count( 36 );
		for( int i = 0; i < bindings; i++ )
		{
			int index = Int();
			data->binding.bindings[ index ] = Buffer();
		}
		return data;
	}

	IndexData* Indices()
	{
		if( !Int() )
			return nullptr;
		IndexData* data = new IndexData();
		data->indexStart = Int();
		data->indexCount = Int();
		if( Int() )
			data->indexBuffer = Buffer();
		return data;
	}

	void BoneAssignments( std::map<int, BoneAssignment>& assignments )
	{
		int count = Count( 8 );
		for( int i = 0; i < count; i++ )
		{
			int vertex = Int();
			BoneAssignment& a = assignments[ vertex ];
			a.count = std::min( std::max( Int(), 0 ), 4 );
			for( int j = 0; j < a.count; j++ )
			{
				a.items[ j ].bone = Int();
				a.items[ j ].weight = Float();
			}
		}
	}
};

// The vertex data's place in the mesh: 0 the shared vertices, else the submesh index + 1; -1 none of them.
static int VertexDataIndex( const Mesh* mesh, const VertexData* data )
{
	if( !data )
		return -1;
	if( data == mesh->sharedVertexData )
		return 0;
	for( size_t i = 0; i < mesh->subMeshes.size(); i++ )
		if( data == mesh->subMeshes[ i ]->vertexData )
			return (int)i + 1;
	return -1;
}

static std::vector<uint8_t> WriteMeshFile( const Mesh* mesh )
{
	MeshWriter w;
	w.Bytes( MeshFileMagic, sizeof( MeshFileMagic ) - 1 );
	w.Int( mesh->bounds.isNull );
	w.Vector( mesh->bounds.minimum );
	w.Vector( mesh->bounds.maximum );
	w.Float( mesh->boundingRadius );
	w.String( mesh->skeletonName );
	w.Int( mesh->vertexBufferUsage );
	w.Int( mesh->indexBufferUsage );
	w.Vertices( mesh->sharedVertexData );
	w.BoneAssignments( mesh->sharedBoneAssignments );
	w.Int( (int32_t)mesh->subMeshes.size() );
	for( size_t i = 0; i < mesh->subMeshes.size(); i++ )
	{
		const SubMesh* subMesh = mesh->subMeshes[ i ].get();
		auto name = mesh->subMeshNames.find( (int)i );
		w.String( name != mesh->subMeshNames.end() ? name->second : String16() );
		w.String( subMesh->materialName );
		w.Int( subMesh->useSharedVertices );
		w.Vertices( subMesh->vertexData );
		w.Indices( subMesh->indexData );
		w.BoneAssignments( subMesh->boneAssignments );
		w.Int( (int32_t)subMesh->lodFaceList.size() );
		for( auto& lod : subMesh->lodFaceList )
			w.Indices( lod.get() );
	}
	w.Int( mesh->lodManual );
	w.Int( (int32_t)mesh->lodLevels.size() );
	for( auto& level : mesh->lodLevels )
	{
		w.Float( level.fromDepth );
		w.String( level.manualName );
	}
	w.Int( (int32_t)mesh->poses.size() );
	for( auto& pose : mesh->poses )
	{
		w.Int( pose->target );
		w.String( pose->name );
		w.Int( (int32_t)pose->offsets.size() );
		for( auto& pair : pose->offsets )
		{
			w.Int( pair.first );
			w.Vector( pair.second );
		}
	}
	w.Int( (int32_t)mesh->animations.size() );
	for( auto& animation : mesh->animations )
	{
		w.String( animation->name );
		w.Float( animation->length );
		w.Int( (int32_t)animation->vertexTracks.size() );
		for( auto& pair : animation->vertexTracks )
		{
			const VertexAnimationTrack* track = pair.second.get();
			w.Int( track->handle );
			w.Int( track->animationType );
			w.Int( VertexDataIndex( mesh, track->targetData ) );
			w.Int( (int32_t)track->keyFrames.size() );
			for( auto& key : track->keyFrames )
			{
				w.Float( key->time );
				if( track->animationType == 2 )
				{
					auto& references = static_cast<const VertexPoseKeyFrame*>( key.get() )->poseReferences;
					w.Int( (int32_t)references.size() );
					for( auto& reference : references )
					{
						w.Int( reference.poseIndex );
						w.Float( reference.influence );
					}
				}
				else
				{
					const HardwareBufferPtr& buffer = static_cast<const VertexMorphKeyFrame*>( key.get() )->buffer;
					w.Int( buffer != nullptr );
					if( buffer )
						w.Buffer( *buffer );
				}
			}
		}
	}
	return w.out;
}

// Fills the mesh from a file's bytes; false if they are not a whole mesh file.
static bool ReadMeshFile( Mesh* mesh, const std::vector<uint8_t>& data )
{
	size_t magicSize = sizeof( MeshFileMagic ) - 1;
	if( data.size() < magicSize || memcmp( data.data(), MeshFileMagic, magicSize ) != 0 )
		return false;
	MeshReader r( data );
	r.position = magicSize;
	auto result = std::make_shared<Mesh>();
	Mesh* m = result.get();
	m->bounds.isNull = r.Int() != 0;
	m->bounds.minimum = r.Vector();
	m->bounds.maximum = r.Vector();
	m->boundingRadius = r.Float();
	m->skeletonName = r.String();
	m->vertexBufferUsage = r.Int();
	m->indexBufferUsage = r.Int();
	m->sharedVertexData = r.Vertices();
	r.BoneAssignments( m->sharedBoneAssignments );
	int subMeshes = r.Count( 24 );
	for( int i = 0; i < subMeshes && !r.failed; i++ )
	{
		SubMesh* subMesh = new SubMesh();
		subMesh->parent = mesh;
		m->subMeshes.emplace_back( subMesh );
		String16 name = r.String();
		if( !name.empty() )
			m->subMeshNames[ i ] = name;
		subMesh->materialName = r.String();
		subMesh->useSharedVertices = r.Int() != 0;
		subMesh->vertexData = r.Vertices();
		delete subMesh->indexData;
		subMesh->indexData = r.Indices();
		if( !subMesh->indexData )
			subMesh->indexData = new IndexData();
		r.BoneAssignments( subMesh->boneAssignments );
		int lods = r.Count( 4 );
		for( int j = 0; j < lods; j++ )
		{
			IndexData* lod = r.Indices();
			subMesh->lodFaceList.emplace_back( lod ? lod : new IndexData() );
		}
	}
	m->lodManual = r.Int() != 0;
	int levels = r.Count( 8 );
	for( int i = 0; i < levels; i++ )
	{
		float fromDepth = r.Float();
		m->lodLevels.push_back( { fromDepth, r.String() } );
	}
	int poses = r.Count( 12 );
	for( int i = 0; i < poses; i++ )
	{
		Pose* pose = new Pose();
		m->poses.emplace_back( pose );
		pose->target = r.Int();
		pose->name = r.String();
		int offsets = r.Count( 16 );
		for( int j = 0; j < offsets; j++ )
		{
			int index = r.Int();
			pose->offsets[ index ] = r.Vector();
		}
	}
	int animations = r.Count( 12 );
	for( int i = 0; i < animations; i++ )
	{
		Animation* animation = new Animation();
		animation->name = r.String();
		animation->length = r.Float();
		m->animations.emplace_back( animation );
		int tracks = r.Count( 16 );
		for( int j = 0; j < tracks; j++ )
		{
			int handle = r.Int();
			VertexAnimationTrack* track = new VertexAnimationTrack( animation, handle, r.Int() );
			animation->vertexTracks[ handle ].reset( track );
			int target = r.Int();
			if( target == 0 )
				track->targetData = m->sharedVertexData;
			else if( target > 0 && target <= (int)m->subMeshes.size() )
				track->targetData = m->subMeshes[ target - 1 ]->vertexData;
			int keys = r.Count( 8 );
			for( int k = 0; k < keys; k++ )
			{
				KeyFrame* key = track->CreateKeyFrame( r.Float() );
				if( track->animationType == 2 )
				{
					int references = r.Count( 8 );
					for( int n = 0; n < references; n++ )
					{
						int poseIndex = r.Int();
						static_cast<VertexPoseKeyFrame*>( key )->poseReferences.push_back( { poseIndex, r.Float() } );
					}
				}
				else if( r.Int() )
					static_cast<VertexMorphKeyFrame*>( key )->buffer = r.Buffer();
			}
		}
	}
	if( r.failed || r.position != data.size() )
		return false;

	//the mesh keeps its handle: its parts are swapped for the file's
	std::swap( mesh->subMeshes, m->subMeshes );
	std::swap( mesh->subMeshNames, m->subMeshNames );
	std::swap( mesh->sharedVertexData, m->sharedVertexData );
	mesh->bounds = m->bounds;
	mesh->boundingRadius = m->boundingRadius;
	mesh->skeletonName = m->skeletonName;
	mesh->vertexBufferUsage = m->vertexBufferUsage;
	mesh->indexBufferUsage = m->indexBufferUsage;
	std::swap( mesh->sharedBoneAssignments, m->sharedBoneAssignments );
	mesh->lodManual = m->lodManual;
	std::swap( mesh->lodLevels, m->lodLevels );
	std::swap( mesh->poses, m->poses );
	std::swap( mesh->animations, m->animations );
	mesh->edgeLists.clear();
	mesh->edgeListBuilt = false;
	return true;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// mesh manager

// The mesh of that name, read from its file through the archive factories if it is not known yet.
EXPORT void* OgreMeshManager_load( void* rootPointer, const char16_t* name )
{
	Root* root = (Root*)rootPointer;
	String16 key = Key( ToString16( name ) );
	auto it = root->meshes.find( key );
	if( it != root->meshes.end() )
		return new MeshHolder{ it->second };

	std::vector<uint8_t> data;
	if( !root->ReadResource( ToString16( name ), data ) )
	{
		root->Log( u"Cannot locate resource " + ToString16( name ) + u".", 3 );
		return nullptr;
	}
	auto mesh = std::make_shared<Mesh>();
	mesh->root = root;
	mesh->name = ToString16( name );
	mesh->fileName = ToString16( name );
	if( !ReadMeshFile( mesh.get(), data ) )
	{
		root->Log( u"The file " + ToString16( name ) + u" is not a mesh file.", 3 );
		return nullptr;
	}
	root->meshes[ key ] = mesh;
	return new MeshHolder{ mesh };
}

EXPORT BOOLRET OgreMeshManager_saveToFile( void* root, void* holder, const char16_t* fileName, void** error )
{
	return RB( WriteFile( fileName, WriteMeshFile( ME( holder ) ), error ) );
}

// The number of meshes and the bytes they hold.
EXPORT void OgreMeshManager_getStatistics( void* rootPointer, uint32_t* count, uint32_t* size )
{
	Root* root = (Root*)rootPointer;
	*count = (uint32_t)root->meshes.size();
	size_t total = 0;
	for( auto& pair : root->meshes )
		total += MeshMemorySize( pair.second.get() );
	*size = (uint32_t)total;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// mesh: reload, clear

// A loaded mesh reads its file again; a mesh made in code keeps what it holds.
EXPORT BOOLRET OgreMeshPtr_reload( void* holder, void** error )
{
	Mesh* mesh = ME( holder );
	SetError( error, String16() );
	if( mesh->fileName.empty() )
		return RB( true );
	std::vector<uint8_t> data;
	if( !mesh->root->ReadResource( mesh->fileName, data ) )
	{
		SetError( error, u"Cannot locate resource " + mesh->fileName + u"." );
		return RB( false );
	}
	if( !ReadMeshFile( mesh, data ) )
	{
		SetError( error, u"The file " + mesh->fileName + u" is not a mesh file." );
		return RB( false );
	}
	return RB( true );
}

// The stand-in draws no shadow volumes, so their vertex buffers need no preparing.
EXPORT void OgreMeshPtr_prepareForShadowVolume( void* holder ) { }

/////////////////////////////////////////////////////////////////////////////////////////////////
// tangents

// Adds (or overwrites) per vertex tangents computed from the positions and the texture coordinates
// of the triangles that use each vertex data; with storeParityInW a fourth component holds the
// handedness of the texture space (-1 where the binormal points against normal x tangent).
EXPORT void OgreMeshPtr_buildTangentVectors( void* holder, int targetSemantic, int sourceTexCoordSet, int index,
	B8 splitMirrored, B8 splitRotated, B8 storeParityInW )
{
	Mesh* mesh = ME( holder );
	std::map<VertexData*, std::vector<int>> triangles;
	for( auto& subMesh : mesh->subMeshes )
	{
		VertexData* data = UsedVertexData( mesh, subMesh.get() );
		if( !data )
			continue;
		std::vector<int> indices = ReadIndices( subMesh->indexData );
		auto& list = triangles[ data ];
		list.insert( list.end(), indices.begin(), indices.end() - indices.size() % 3 );
	}

	for( auto& pair : triangles )
	{
		VertexData* data = pair.first;
		std::vector<Vec3> positions = ReadVec3( data, SemanticPosition );
		std::vector<Vec3> normals = ReadVec3( data, SemanticNormal );
		std::vector<float> uv;
		if( positions.empty() || !ReadFloats( data, SemanticTexCoords, sourceTexCoordSet, 2, uv ) )
		{
			mesh->root->Log( u"Mesh " + mesh->name + u": building tangents needs positions and texture coordinates.", 3 );
			continue;
		}
		int count = data->vertexCount;
		std::vector<Vec3> tangents( count, Vec3{ 0, 0, 0 } ), binormals( count, Vec3{ 0, 0, 0 } );
		const std::vector<int>& indices = pair.second;
		for( size_t i = 0; i + 2 < indices.size(); i += 3 )
		{
			int a = indices[ i ], b = indices[ i + 1 ], c = indices[ i + 2 ];
			if( a < 0 || b < 0 || c < 0 || a >= count || b >= count || c >= count )
				continue;
			Vec3 e1 = positions[ b ] - positions[ a ], e2 = positions[ c ] - positions[ a ];
			float du1 = uv[ b * 2 ] - uv[ a * 2 ], dv1 = uv[ b * 2 + 1 ] - uv[ a * 2 + 1 ];
			float du2 = uv[ c * 2 ] - uv[ a * 2 ], dv2 = uv[ c * 2 + 1 ] - uv[ a * 2 + 1 ];
			float det = du1 * dv2 - du2 * dv1;
			if( std::fabs( det ) < 1e-12f )
				continue;
			float r = 1.0f / det;
			Vec3 t = ( e1 * dv2 - e2 * dv1 ) * r;
			Vec3 bn = ( e2 * du1 - e1 * du2 ) * r;
			for( int v : { a, b, c } )
			{
				tangents[ v ] = tangents[ v ] + t;
				binormals[ v ] = binormals[ v ] + bn;
			}
		}

		int components = storeParityInW ? 4 : 3;
		const VertexElement* target = FindElement( data, targetSemantic, index );
		HardwareBufferPtr buffer;
		int offset = 0, stride = 0;
		if( target && target->type - TypeFloat1 + 1 >= components && data->binding.bindings.count( target->source ) )
		{
			buffer = data->binding.bindings[ target->source ];
			offset = target->offset;
			stride = buffer->vertexSize;
		}
		else
		{
			if( target )
			{
				auto& elements = data->declaration->elements;
				elements.erase( elements.begin() + ( target - elements.data() ) );
			}
			int source = 0;
			for( auto& binding : data->binding.bindings )
				source = std::max( source, binding.first + 1 );
			stride = components * 4;
			buffer = NewVertexBuffer( stride, data->vertexStart + count, mesh->vertexBufferUsage );
			data->binding.bindings[ source ] = buffer;
			data->declaration->elements.push_back( { source, 0, storeParityInW ? TypeFloat4 : TypeFloat3, targetSemantic, index } );
		}
		for( int v = 0; v < count; v++ )
		{
			Vec3 t = tangents[ v ];
			if( v < (int)normals.size() )
				t = t - normals[ v ] * normals[ v ].Dot( t );
			t = t.Normalized();
			float value[ 4 ] = { t.x, t.y, t.z, 1 };
			if( v < (int)normals.size() && normals[ v ].Cross( t ).Dot( binormals[ v ] ) < 0 )
				value[ 3 ] = -1;
			memcpy( buffer->data.data() + (size_t)( data->vertexStart + v ) * stride + offset, value, components * 4 );
		}
	}
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// edge list

// Each vertex data's edges: pairs of vertices (by position) with the triangles on either side.
EXPORT void OgreMeshPtr_buildEdgeList( void* holder )
{
	Mesh* mesh = ME( holder );
	mesh->edgeLists.clear();
	std::map<VertexData*, int> lists;
	for( size_t s = 0; s < mesh->subMeshes.size(); s++ )
	{
		SubMesh* subMesh = mesh->subMeshes[ s ].get();
		VertexData* data = UsedVertexData( mesh, subMesh );
		if( !data )
			continue;
		if( !lists.count( data ) )
		{
			lists[ data ] = (int)mesh->edgeLists.size();
			mesh->edgeLists.emplace_back();
			mesh->edgeLists.back().vertexDataIndex = subMesh->useSharedVertices ? 0 : (int)s + 1;
		}
		std::vector<int> indices = ReadIndices( subMesh->indexData );
		auto& triangles = mesh->edgeLists[ lists[ data ] ].triangles;
		triangles.insert( triangles.end(), indices.begin(), indices.end() - indices.size() % 3 );
	}
	for( EdgeListData& list : mesh->edgeLists )
	{
		std::map<std::pair<int, int>, size_t> edgeOf;
		for( int t = 0; t < (int)list.triangles.size() / 3; t++ )
		{
			for( int k = 0; k < 3; k++ )
			{
				int v0 = list.triangles[ t * 3 + k ], v1 = list.triangles[ t * 3 + ( k + 1 ) % 3 ];
				auto it = edgeOf.find( { v1, v0 } );
				if( it != edgeOf.end() && list.edges[ it->second ].triangle1 == -1 )
					list.edges[ it->second ].triangle1 = t;
				else
				{
					edgeOf[ { v0, v1 } ] = list.edges.size();
					list.edges.push_back( { v0, v1, t, -1 } );
				}
			}
		}
	}
	mesh->edgeListBuilt = true;
}

EXPORT void OgreMeshPtr_freeEdgeList( void* holder )
{
	ME( holder )->edgeLists.clear();
	ME( holder )->edgeListBuilt = false;
}

// The built edge lists (kept by the mesh), or NULL.
EXPORT void* OgreMeshPtr_getEdgeListData( void* holder )
{
	Mesh* mesh = ME( holder );
	return mesh->edgeListBuilt ? &mesh->edgeLists : nullptr;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// levels of detail

EXPORT BOOLRET OgreMeshPtr_isLodManual( void* holder ) { return RB( ME( holder )->lodManual ); }
EXPORT int OgreMeshPtr_getNumLodLevels( void* holder ) { return (int)ME( holder )->lodLevels.size() + 1; }

EXPORT float OgreMeshPtr_getLodLevel_getUserValue( void* holder, int index )
{
	auto& levels = ME( holder )->lodLevels;
	return index > 0 && index <= (int)levels.size() ? levels[ index - 1 ].fromDepth : 0;
}

EXPORT void* OgreMeshPtr_getLodLevel_manualName( void* holder, int index )
{
	auto& levels = ME( holder )->lodLevels;
	return OutString( index > 0 && index <= (int)levels.size() ? levels[ index - 1 ].manualName : String16() );
}

EXPORT void OgreMeshPtr_removeLodLevels( void* holder )
{
	Mesh* mesh = ME( holder );
	mesh->lodLevels.clear();
	mesh->lodManual = false;
	for( auto& subMesh : mesh->subMeshes )
		subMesh->lodFaceList.clear();
}

// A level that shows another mesh from the given depth on; levels stay ordered by depth.
EXPORT void OgreMeshPtr_createManualLodLevel( void* holder, float fromDepth, const char16_t* meshName )
{
	Mesh* mesh = ME( holder );
	if( !mesh->lodManual )
		OgreMeshPtr_removeLodLevels( holder );
	mesh->lodManual = true;
	auto& levels = mesh->lodLevels;
	auto at = std::find_if( levels.begin(), levels.end(), [&]( const Mesh::LodLevel& l ) { return l.fromDepth > fromDepth; } );
	levels.insert( at, { fromDepth, ToString16( meshName ) } );
}

// The triangles left when vertices are collapsed into their neighbours along the shortest edges
// until no more than targetVertices are used.
static std::vector<int> ReduceTriangles( const std::vector<Vec3>& positions, std::vector<int> triangles, int targetVertices )
{
	int count = (int)positions.size();
	std::vector<int> remap( count );
	for( int i = 0; i < count; i++ )
		remap[ i ] = i;
	auto used = [&]()
	{
		std::set<int> vertices( triangles.begin(), triangles.end() );
		return (int)vertices.size();
	};
	int usedCount = used();
	while( usedCount > targetVertices && !triangles.empty() )
	{
		struct Edge { float length; int from, to; };
		std::vector<Edge> edges;
		for( size_t t = 0; t < triangles.size(); t += 3 )
			for( int k = 0; k < 3; k++ )
			{
				int a = triangles[ t + k ], b = triangles[ t + ( k + 1 ) % 3 ];
				edges.push_back( { ( positions[ a ] - positions[ b ] ).Length(), b, a } );
			}
		std::sort( edges.begin(), edges.end(), []( const Edge& x, const Edge& y ) { return x.length < y.length; } );
		//one pass collapses edges whose ends no other collapse of the pass has touched
		std::vector<bool> touched( count, false );
		int collapsed = 0;
		for( const Edge& e : edges )
		{
			if( usedCount - collapsed <= targetVertices )
				break;
			if( touched[ e.from ] || touched[ e.to ] || e.from == e.to )
				continue;
			touched[ e.from ] = touched[ e.to ] = true;
			remap[ e.from ] = e.to;
			collapsed++;
		}
		if( !collapsed )
			break;
		std::vector<int> next;
		for( size_t t = 0; t < triangles.size(); t += 3 )
		{
			int a = remap[ triangles[ t ] ], b = remap[ triangles[ t + 1 ] ], c = remap[ triangles[ t + 2 ] ];
			if( a != b && b != c && a != c )
				next.insert( next.end(), { a, b, c } );
		}
		triangles.swap( next );
		for( int i = 0; i < count; i++ )
			remap[ i ] = i;
		usedCount = used();
	}
	return triangles;
}

// Generated levels: each level uses fewer vertices than the one before (a constant number fewer, or a
// proportion of them fewer) and keeps its own index data in each submesh's LOD face list.
EXPORT void OgreMeshPtr_generateLodLevels( void* holder, const float* distances, int distanceCount, int reductionMethod,
	float reductionValue )
{
	Mesh* mesh = ME( holder );
	OgreMeshPtr_removeLodLevels( holder );
	for( int i = 0; i < distanceCount; i++ )
		mesh->lodLevels.push_back( { distances[ i ], String16() } );
	for( auto& subMesh : mesh->subMeshes )
	{
		VertexData* data = UsedVertexData( mesh, subMesh.get() );
		std::vector<int> triangles = ReadIndices( subMesh->indexData );
		triangles.resize( triangles.size() - triangles.size() % 3 );
		std::vector<Vec3> positions = data ? ReadVec3( data, SemanticPosition ) : std::vector<Vec3>();
		bool valid = !positions.empty();
		for( int index : triangles )
			valid = valid && index >= 0 && index < (int)positions.size();
		float vertices = (float)std::set<int>( triangles.begin(), triangles.end() ).size();
		for( int level = 0; level < distanceCount; level++ )
		{
			if( reductionMethod == 0 )
				vertices -= reductionValue;
			else
				vertices *= 1.0f - reductionValue;
			if( valid )
				triangles = ReduceTriangles( positions, triangles, std::max( 3, (int)vertices ) );
			subMesh->lodFaceList.emplace_back( NewIndexData( triangles, mesh->indexBufferUsage ) );
		}
	}
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// submesh: LOD face lists and bone assignments

EXPORT int OgreSubMesh_getLodFaceList_size( void* subMesh ) { return (int)( (SubMesh*)subMesh )->lodFaceList.size(); }

EXPORT void* OgreSubMesh_getLodFaceList_item( void* subMesh, int index )
{
	auto& list = ( (SubMesh*)subMesh )->lodFaceList;
	return index >= 0 && index < (int)list.size() ? list[ index ].get() : nullptr;
}

// Up to four bones a vertex; a fifth replaces the lightest when it weighs more.
static void AddBoneAssignment( std::map<int, BoneAssignment>& assignments, int vertex, int bone, float weight )
{
	auto it = assignments.find( vertex );
	if( it == assignments.end() )
		it = assignments.insert( { vertex, BoneAssignment{ 0 } } ).first;
	BoneAssignment& a = it->second;
	if( a.count < 4 )
	{
		a.items[ a.count++ ] = { bone, weight };
		return;
	}
	int lightest = 0;
	for( int i = 1; i < 4; i++ )
		if( a.items[ i ].weight < a.items[ lightest ].weight )
			lightest = i;
	if( weight > a.items[ lightest ].weight )
		a.items[ lightest ] = { bone, weight };
}

// A fresh malloc'ed block (managed code frees it) of one record a vertex of the vertex data.
static void GetBoneAssignments( const std::map<int, BoneAssignment>& assignments, const VertexData* data, void** block, int* count )
{
	int vertices = data ? data->vertexCount : 0;
	for( auto& pair : assignments )
		vertices = std::max( vertices, pair.first + 1 );
	BoneAssignment* result = (BoneAssignment*)malloc( std::max( vertices, 1 ) * sizeof( BoneAssignment ) );
	memset( result, 0, std::max( vertices, 1 ) * sizeof( BoneAssignment ) );
	for( auto& pair : assignments )
		result[ pair.first ] = pair.second;
	*block = result;
	*count = vertices;
}

EXPORT void OgreSubMesh_addBoneAssignment( void* subMesh, int vertexIndex, int boneIndex, float weight )
{
	AddBoneAssignment( ( (SubMesh*)subMesh )->boneAssignments, vertexIndex, boneIndex, weight );
}

EXPORT void OgreSubMesh_clearBoneAssignments( void* subMesh ) { ( (SubMesh*)subMesh )->boneAssignments.clear(); }

EXPORT void OgreSubMesh_getBoneAssignments( void* subMeshPointer, void** block, int* count )
{
	SubMesh* subMesh = (SubMesh*)subMeshPointer;
	GetBoneAssignments( subMesh->boneAssignments, UsedVertexData( subMesh->parent, subMesh ), block, count );
}

EXPORT void OgreMeshPtr_getSharedDataBoneAssignments( void* holder, void** block, int* count )
{
	Mesh* mesh = ME( holder );
	GetBoneAssignments( mesh->sharedBoneAssignments, mesh->sharedVertexData, block, count );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// poses

EXPORT void* OgreMeshPtr_createPose( void* holder, uint16_t target, const char16_t* name )
{
	Pose* pose = new Pose();
	pose->target = target;
	pose->name = ToString16( name );
	ME( holder )->poses.emplace_back( pose );
	return pose;
}

EXPORT uint32_t OgreMeshPtr_getPoseCount( void* holder ) { return (uint32_t)ME( holder )->poses.size(); }

EXPORT void* OgreMeshPtr_getPose( void* holder, uint16_t index )
{
	auto& poses = ME( holder )->poses;
	return index < poses.size() ? poses[ index ].get() : nullptr;
}

EXPORT void* OgrePose_getName( void* pose ) { return OutString( ( (Pose*)pose )->name ); }
EXPORT void OgrePose_addVertex( void* pose, uint32_t index, const Vec3* offset ) { ( (Pose*)pose )->offsets[ (int)index ] = *offset; }
EXPORT int OgrePose_getVertexOffsetsIndicesCount( void* pose ) { return (int)( (Pose*)pose )->offsets.size(); }

EXPORT void OgrePose_getVertexOffsetsIndices( void* pose, int* indices )
{
	for( auto& pair : ( (Pose*)pose )->offsets )
		*indices++ = pair.first;
}

// The offset of the vertex, zero for a vertex the pose does not move.
EXPORT void OgrePose_getVertexOffset( void* pose, int index, Vec3* result )
{
	auto& offsets = ( (Pose*)pose )->offsets;
	auto it = offsets.find( index );
	*result = it != offsets.end() ? it->second : Vec3{ 0, 0, 0 };
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// mesh animations

EXPORT void* OgreMeshPtr_createAnimation( void* holder, const char16_t* name, float length )
{
	Animation* animation = new Animation();
	animation->name = ToString16( name );
	animation->length = length;
	ME( holder )->animations.emplace_back( animation );
	return animation;
}

EXPORT int OgreMeshPtr_getNumAnimations( void* holder ) { return (int)ME( holder )->animations.size(); }

EXPORT void* OgreMeshPtr_getAnimation( void* holder, int index )
{
	auto& animations = ME( holder )->animations;
	return index >= 0 && index < (int)animations.size() ? animations[ index ].get() : nullptr;
}

EXPORT void OgreMeshPtr_removeAnimation( void* holder, const char16_t* name )
{
	auto& animations = ME( holder )->animations;
	animations.erase( std::remove_if( animations.begin(), animations.end(),
		[&]( const std::unique_ptr<Animation>& a ) { return a->name == ToString16( name ); } ), animations.end() );
}

EXPORT void* OgreAnimation_getName( void* animation ) { return OutString( ( (Animation*)animation )->name ); }
EXPORT float OgreAnimation_getLength( void* animation ) { return ( (Animation*)animation )->length; }

/////////////////////////////////////////////////////////////////////////////////////////////////
// vertex data and index data housekeeping

// Renumbers the bound buffers 0, 1, ... in order, and the declaration's sources with them.
EXPORT void OgreVertexData_closeGapsInBindings( void* vertexData )
{
	VertexData* data = (VertexData*)vertexData;
	std::map<int, int> renumber;
	std::map<int, HardwareBufferPtr> bindings;
	for( auto& pair : data->binding.bindings )
	{
		int source = (int)renumber.size();
		renumber[ pair.first ] = source;
		bindings[ source ] = pair.second;
	}
	data->binding.bindings.swap( bindings );
	for( VertexElement& e : data->declaration->elements )
		if( renumber.count( e.source ) )
			e.source = renumber[ e.source ];
}

// Unbinds the buffers no element of the declaration reads.
EXPORT void OgreVertexData_removeUnusedBuffers( void* vertexData )
{
	VertexData* data = (VertexData*)vertexData;
	std::set<int> used;
	for( const VertexElement& e : data->declaration->elements )
		used.insert( e.source );
	for( auto it = data->binding.bindings.begin(); it != data->binding.bindings.end(); )
		it = used.count( it->first ) ? std::next( it ) : data->binding.bindings.erase( it );
}

// Buffers stay laid out as they are: the stand-in has no animation that prefers another layout.
EXPORT void OgreVertexData_reorganizeBuffers( void* vertexData, B8 skeletalAnimation, B8 vertexAnimation ) { }

// Triangles keep their order: the stand-in has no vertex cache to order them for.
EXPORT void OgreIndexData_optimiseVertexCacheTriList( void* indexData ) { }

// A colour packed in 32 bits: ARGB for ColorARGB, ABGR for ColorABGR and Color (the GL order).
EXPORT uint32_t OgreVertexElement_convertColourValue( const Colour* colour, int type )
{
	auto channel = []( float v ) { return (uint32_t)( std::min( std::max( v, 0.0f ), 1.0f ) * 255.0f + 0.5f ); };
	uint32_t r = channel( colour->r ), g = channel( colour->g ), b = channel( colour->b ), a = channel( colour->a );
	if( type == 10 )
		return ( a << 24 ) | ( r << 16 ) | ( g << 8 ) | b;
	return ( a << 24 ) | ( b << 16 ) | ( g << 8 ) | r;
}
