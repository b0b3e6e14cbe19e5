// Stand-in for the native renderer: skeletons and their bones, skeleton and mesh animations with
// their tracks and key frames, saving a skeleton to a file in the stand-in's own plain layout and
// loading it back, and the skeleton instances and animation states of entities, which pose the
// instance's bones from the enabled animations.
#include "world.h"

static Skeleton* SK( void* p ) { return (Skeleton*)p; }
static Bone* BO( void* p ) { return (Bone*)p; }

/////////////////////////////////////////////////////////////////////////////////////////////////
// key frames and tracks

KeyFrame* AnimationTrack::CreateKeyFrame( float time )
{
	auto at = std::upper_bound( keyFrames.begin(), keyFrames.end(), time,
		[]( float t, const std::unique_ptr<KeyFrame>& k ) { return t < k->time; } );
	return keyFrames.insert( at, std::unique_ptr<KeyFrame>( NewKeyFrame( time ) ) )->get();
}

KeyFrame* VertexAnimationTrack::NewKeyFrame( float time )
{
	if( animationType == 2 )
		return new VertexPoseKeyFrame( time );
	return new VertexMorphKeyFrame( time );
}

static bool Near( const Vec3& a, const Vec3& b ) { return ( a - b ).Length() < 1e-03f; }

static bool SameKey( const KeyFrame* a, const KeyFrame* b )
{
	if( auto ta = dynamic_cast<const TransformKeyFrame*>( a ) )
	{
		auto tb = static_cast<const TransformKeyFrame*>( b );
		float dot = ta->rotation.w * tb->rotation.w + ta->rotation.x * tb->rotation.x + ta->rotation.y * tb->rotation.y +
			ta->rotation.z * tb->rotation.z;
		return Near( ta->translate, tb->translate ) && Near( ta->scale, tb->scale ) && std::fabs( dot ) > 1 - 1e-06f;
	}
	if( auto ma = dynamic_cast<const VertexMorphKeyFrame*>( a ) )
		return ma->buffer == static_cast<const VertexMorphKeyFrame*>( b )->buffer;
	auto pa = static_cast<const VertexPoseKeyFrame*>( a ), pb = static_cast<const VertexPoseKeyFrame*>( b );
	if( pa->poseReferences.size() != pb->poseReferences.size() )
		return false;
	for( size_t i = 0; i < pa->poseReferences.size(); i++ )
		if( pa->poseReferences[ i ].poseIndex != pb->poseReferences[ i ].poseIndex ||
			pa->poseReferences[ i ].influence != pb->poseReferences[ i ].influence )
			return false;
	return true;
}

// Drops the middle key frames of runs of equal ones: runs of 5 for node tracks (two keys stay at each
// end), runs of 3 for vertex tracks.
static void Optimise( AnimationTrack* track )
{
	int run = dynamic_cast<NodeAnimationTrack*>( track ) ? 5 : 3;
	std::vector<size_t> remove;
	int duplicates = 0;
	size_t last = 0;
	for( size_t k = 0; k < track->keyFrames.size(); k++ )
	{
		if( k != 0 && SameKey( track->keyFrames[ k ].get(), track->keyFrames[ last ].get() ) )
		{
			if( ++duplicates == run - 1 )
			{
				remove.push_back( k - ( run - 1 ) / 2 );
				duplicates--;
			}
		}
		else
		{
			duplicates = 0;
			last = k;
		}
	}
	for( auto it = remove.rbegin(); it != remove.rend(); ++it )
		track->keyFrames.erase( track->keyFrames.begin() + *it );
}

static Quat Nlerp( float t, const Quat& p, const Quat& q )
{
	float dot = p.w * q.w + p.x * q.x + p.y * q.y + p.z * q.z;
	float s = dot < 0 ? -1.0f : 1.0f;
	return Quat{ p.w + t * ( s * q.w - p.w ), p.x + t * ( s * q.x - p.x ), p.y + t * ( s * q.y - p.y ),
		p.z + t * ( s * q.z - p.z ) }.Normalized();
}

// The track's transform at a time: between the key frames around it, past the last one towards the
// first one at the animation's end.
static TransformKeyFrame Sample( const NodeAnimationTrack* track, float time )
{
	float length = track->parent->length;
	if( time > length && length > 0 )
		time = std::fmod( time, length );
	auto& keys = track->keyFrames;
	auto i = std::lower_bound( keys.begin(), keys.end(), time,
		[]( const std::unique_ptr<KeyFrame>& k, float t ) { return k->time < t; } );
	const KeyFrame* second;
	float t2;
	if( i == keys.end() )
	{
		second = keys.front().get();
		t2 = length + second->time;
		--i;
	}
	else
	{
		second = i->get();
		t2 = second->time;
		if( i != keys.begin() && time < ( *i )->time )
			--i;
	}
	auto a = static_cast<const TransformKeyFrame*>( i->get() ), b = static_cast<const TransformKeyFrame*>( second );
	float t1 = a->time;
	float t = t1 == t2 ? 0 : ( time - t1 ) / ( t2 - t1 );
	TransformKeyFrame result( time );
	result.translate = a->translate + ( b->translate - a->translate ) * t;
	result.rotation = t == 0 ? a->rotation : Nlerp( t, a->rotation, b->rotation );
	result.scale = a->scale + ( b->scale - a->scale ) * t;
	return result;
}

static Animation* CloneAnimation( const Animation* source, const String16& name, const std::vector<int>& handleMap,
	Skeleton* target )
{
	Animation* animation = new Animation();
	animation->name = name;
	animation->length = source->length;
	for( auto& pair : source->nodeTracks )
	{
		int handle = handleMap.empty() ? pair.first : handleMap[ pair.first ];
		auto track = new NodeAnimationTrack( animation, handle );
		animation->nodeTracks[ handle ].reset( track );
		if( target && handle < (int)target->bones.size() )
			track->associatedNode = target->bones[ handle ].get();
		for( auto& key : pair.second->keyFrames )
			track->keyFrames.emplace_back( new TransformKeyFrame( *static_cast<TransformKeyFrame*>( key.get() ) ) );
	}
	return animation;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// bones

void Bone::Derived( Vec3& outPosition, Quat& outOrientation, Vec3& outScale ) const
{
	if( !parent )
	{
		outPosition = position;
		outOrientation = orientation;
		outScale = scale;
		return;
	}
	Vec3 parentPosition, parentScale;
	Quat parentOrientation;
	parent->Derived( parentPosition, parentOrientation, parentScale );
	outOrientation = parentOrientation * orientation;
	outScale = { parentScale.x * scale.x, parentScale.y * scale.y, parentScale.z * scale.z };
	outPosition = parentOrientation * Vec3{ parentScale.x * position.x, parentScale.y * position.y, parentScale.z * position.z } +
		parentPosition;
}

static Bone* CreateBone( Skeleton* skeleton, const String16& name )
{
	for( auto& bone : skeleton->bones )
	{
		if( bone->name == name )
		{
			skeleton->root->Log( u"A bone with the name " + name + u" already exists.", 3 );
			return nullptr;
		}
	}
	Bone* bone = new Bone();
	bone->skeleton = skeleton;
	bone->name = name;
	bone->handle = (uint16_t)skeleton->bones.size();
	skeleton->bones.emplace_back( bone );
	return bone;
}

static void AddChild( Bone* parent, Bone* child )
{
	if( child->parent )
	{
		auto& siblings = child->parent->children;
		siblings.erase( std::remove( siblings.begin(), siblings.end(), child ), siblings.end() );
	}
	child->parent = parent;
	parent->children.push_back( child );
}

EXPORT void* OgreBone_getName( void* bone ) { return OutString( BO( bone )->name ); }
EXPORT uint16_t OgreBone_getHandle( void* bone ) { return BO( bone )->handle; }
EXPORT void* OgreBone_getPosition( void* bone ) { return &BO( bone )->position; }
EXPORT void OgreBone_setPosition( void* bone, const Vec3* value ) { BO( bone )->position = *value; }
EXPORT void OgreBone_getOrientation( void* bone, Quat* result ) { *result = BO( bone )->orientation; }
EXPORT void OgreBone_setOrientation( void* bone, const Quat* value ) { BO( bone )->orientation = *value; }
EXPORT void* OgreBone_getScale( void* bone ) { return &BO( bone )->scale; }
EXPORT void OgreBone_setScale( void* bone, const Vec3* value ) { BO( bone )->scale = *value; }
EXPORT BOOLRET OgreBone_isManuallyControlled( void* bone ) { return RB( BO( bone )->manuallyControlled ); }
EXPORT void OgreBone_setManuallyControlled( void* bone, B8 value ) { BO( bone )->manuallyControlled = value != 0; }
EXPORT void* OgreBone_getParent( void* bone ) { return BO( bone )->parent; }
EXPORT void OgreBone_addChild( void* bone, void* child ) { AddChild( BO( bone ), BO( child ) ); }

EXPORT void* OgreBone_getDerivedPosition( void* bonePointer )
{
	Bone* bone = BO( bonePointer );
	Quat orientation;
	bone->Derived( bone->derivedPosition, orientation, bone->derivedScale );
	return &bone->derivedPosition;
}

EXPORT void OgreBone_getDerivedOrientation( void* bonePointer, Quat* result )
{
	Bone* bone = BO( bonePointer );
	bone->Derived( bone->derivedPosition, *result, bone->derivedScale );
}

EXPORT void* OgreBone_getDerivedScale( void* bonePointer )
{
	Bone* bone = BO( bonePointer );
	Quat orientation;
	bone->Derived( bone->derivedPosition, orientation, bone->derivedScale );
	return &bone->derivedScale;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// the skeleton file: the stand-in's own plain layout of what a skeleton holds

static const char SkeletonFileMagic[] = "StandInSkeleton 1\n";

struct SkeletonWriter
{
	std::vector<uint8_t> out;

	void Bytes( const void* data, size_t size ) { out.insert( out.end(), (const uint8_t*)data, (const uint8_t*)data + size ); }
	void Int( int32_t v ) { Bytes( &v, 4 ); }
	void Float( float v ) { Bytes( &v, 4 ); }
	void String( const String16& s ) { Int( (int32_t)s.size() ); Bytes( s.data(), s.size() * 2 ); }
};

struct SkeletonReader
{
	const std::vector<uint8_t>& in;
	size_t position = 0;
	bool failed = false;

	explicit SkeletonReader( const std::vector<uint8_t>& in ) : in( in ) {}

	void Bytes( void* data, size_t size )
	{
		if( failed || position + size > in.size() )
		{
			failed = true;
			memset( data, 0, size );
			return;
		}
		memcpy( data, in.data() + position, size );
		position += size;
	}
	int32_t Int() { int32_t v = 0; Bytes( &v, 4 ); return v; }
	float Float() { float v = 0; Bytes( &v, 4 ); return v; }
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
};

// Bones are written with their present transforms, which become the binding pose when read.
static std::vector<uint8_t> WriteSkeletonFile( Skeleton* skeleton )
{
	SkeletonWriter w;
	w.Bytes( SkeletonFileMagic, sizeof( SkeletonFileMagic ) - 1 );
	w.Int( skeleton->blendMode );
	w.Int( (int32_t)skeleton->bones.size() );
	for( auto& bone : skeleton->bones )
	{
		w.String( bone->name );
		w.Int( bone->parent ? bone->parent->handle : -1 );
		w.Bytes( &bone->position, sizeof( Vec3 ) );
		w.Bytes( &bone->orientation, sizeof( Quat ) );
		w.Bytes( &bone->scale, sizeof( Vec3 ) );
	}
	auto& animations = skeleton->Animations();
	w.Int( (int32_t)animations.size() );
	for( auto& animation : animations )
	{
		w.String( animation->name );
		w.Float( animation->length );
		w.Int( (int32_t)animation->nodeTracks.size() );
		for( auto& pair : animation->nodeTracks )
		{
			w.Int( pair.first );
			w.Int( (int32_t)pair.second->keyFrames.size() );
			for( auto& key : pair.second->keyFrames )
			{
				auto frame = static_cast<TransformKeyFrame*>( key.get() );
				w.Float( frame->time );
				w.Bytes( &frame->translate, sizeof( Vec3 ) );
				w.Bytes( &frame->rotation, sizeof( Quat ) );
				w.Bytes( &frame->scale, sizeof( Vec3 ) );
			}
		}
	}
	return w.out;
}

static void SetBindingPose( Skeleton* skeleton )
{
	for( auto& bone : skeleton->bones )
	{
		bone->initialPosition = bone->position;
		bone->initialOrientation = bone->orientation;
		bone->initialScale = bone->scale;
	}
}

// Fills the skeleton from a file's bytes; false if they are not a whole skeleton file.
static bool ReadSkeletonFile( Skeleton* skeleton, const std::vector<uint8_t>& data )
{
	size_t magicSize = sizeof( SkeletonFileMagic ) - 1;
	if( data.size() < magicSize || memcmp( data.data(), SkeletonFileMagic, magicSize ) != 0 )
		return false;
	SkeletonReader r( data );
	r.position = magicSize;
	Skeleton read;
	read.root = skeleton->root;
	read.blendMode = r.Int();
	int bones = r.Count( 48 );
	for( int i = 0; i < bones && !r.failed; i++ )
	{
		Bone* bone = new Bone();
		bone->skeleton = skeleton;
		bone->handle = (uint16_t)i;
		read.bones.emplace_back( bone );
		bone->name = r.String();
		int parent = r.Int();
		if( parent >= 0 && parent < i )
			AddChild( read.bones[ parent ].get(), bone );
		else if( parent != -1 )
			r.failed = true;
		r.Bytes( &bone->position, sizeof( Vec3 ) );
		r.Bytes( &bone->orientation, sizeof( Quat ) );
		r.Bytes( &bone->scale, sizeof( Vec3 ) );
	}
	int animations = r.Count( 12 );
	for( int i = 0; i < animations && !r.failed; i++ )
	{
		Animation* animation = new Animation();
		read.animations.emplace_back( animation );
		animation->name = r.String();
		animation->length = r.Float();
		int tracks = r.Count( 8 );
		for( int j = 0; j < tracks && !r.failed; j++ )
		{
			int handle = r.Int();
			if( handle < 0 || handle >= bones || animation->nodeTracks.count( handle ) )
			{
				r.failed = true;
				break;
			}
			auto track = new NodeAnimationTrack( animation, handle );
			animation->nodeTracks[ handle ].reset( track );
			track->associatedNode = read.bones[ handle ].get();
			int keys = r.Count( 44 );
			for( int k = 0; k < keys; k++ )
			{
				auto frame = static_cast<TransformKeyFrame*>( track->CreateKeyFrame( r.Float() ) );
				r.Bytes( &frame->translate, sizeof( Vec3 ) );
				r.Bytes( &frame->rotation, sizeof( Quat ) );
				r.Bytes( &frame->scale, sizeof( Vec3 ) );
			}
		}
	}
	if( r.failed || r.position != data.size() )
		return false;

	SetBindingPose( &read );
	skeleton->blendMode = read.blendMode;
	std::swap( skeleton->bones, read.bones );
	std::swap( skeleton->animations, read.animations );
	return true;
}

static bool SaveSkeleton( Skeleton* skeleton, const char16_t* fileName, void** error )
{
	return WriteFile( fileName, WriteSkeletonFile( skeleton ), error );
}

// The skeleton of that name, read from its file through the archive factories if it is not known yet.
static std::shared_ptr<Skeleton> LoadSkeleton( Root* root, const String16& name )
{
	auto it = root->skeletons.find( Key( name ) );
	if( it != root->skeletons.end() )
		return it->second;

	std::vector<uint8_t> data;
	if( !root->ReadResource( name, data ) )
	{
		root->Log( u"Cannot locate resource " + name + u".", 3 );
		return nullptr;
	}
	auto skeleton = std::make_shared<Skeleton>();
	skeleton->root = root;
	skeleton->name = name;
	skeleton->fileName = name;
	if( !ReadSkeletonFile( skeleton.get(), data ) )
	{
		root->Log( u"The file " + name + u" is not a skeleton file.", 3 );
		return nullptr;
	}
	root->skeletons[ Key( name ) ] = skeleton;
	return skeleton;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// skeleton manager

EXPORT void* OgreSkeletonManager_create( void* rootPointer, const char16_t* name )
{
	Root* root = (Root*)rootPointer;
	String16 key = Key( ToString16( name ) );
	if( root->skeletons.count( key ) )
	{
		root->Log( u"A resource with the name " + ToString16( name ) + u" already exists.", 3 );
		return nullptr;
	}
	auto skeleton = std::make_shared<Skeleton>();
	skeleton->root = root;
	skeleton->name = ToString16( name );
	root->skeletons[ key ] = skeleton;
	return new SkeletonHolder{ skeleton };
}

EXPORT void* OgreSkeletonManager_load( void* root, const char16_t* name )
{
	std::shared_ptr<Skeleton> skeleton = LoadSkeleton( (Root*)root, ToString16( name ) );
	return skeleton ? new SkeletonHolder{ skeleton } : nullptr;
}

EXPORT void OgreSkeletonManager_remove( void* rootPointer, void* holder )
{
	Root* root = (Root*)rootPointer;
	Skeleton* skeleton = ( (SkeletonHolder*)holder )->skeleton.get();
	auto it = root->skeletons.find( Key( skeleton->name ) );
	if( it != root->skeletons.end() && it->second.get() == skeleton )
		root->skeletons.erase( it );
}

EXPORT BOOLRET OgreSkeletonManager_resourceExists( void* root, const char16_t* name )
{
	return RB( ( (Root*)root )->skeletons.count( Key( ToString16( name ) ) ) != 0 );
}

EXPORT BOOLRET OgreSkeletonManager_saveToFile( void* root, void* holder, const char16_t* fileName, void** error )
{
	return RB( SaveSkeleton( ( (SkeletonHolder*)holder )->skeleton.get(), fileName, error ) );
}

EXPORT void OgreSkeletonPtr_Delete( void* holder ) { delete (SkeletonHolder*)holder; }
EXPORT void* OgreSkeletonPtr_get( void* holder ) { return ( (SkeletonHolder*)holder )->skeleton.get(); }

/////////////////////////////////////////////////////////////////////////////////////////////////
// skeleton

EXPORT void* OgreSkeleton_getName( void* skeleton ) { return OutString( SK( skeleton )->name ); }
EXPORT int OgreSkeleton_getNumBones( void* skeleton ) { return (int)SK( skeleton )->bones.size(); }

EXPORT void* OgreSkeleton_getBone( void* skeleton, int index )
{
	auto& bones = SK( skeleton )->bones;
	return index >= 0 && index < (int)bones.size() ? bones[ index ].get() : nullptr;
}

EXPORT void* OgreSkeleton_createBone( void* skeleton, const char16_t* name ) { return CreateBone( SK( skeleton ), ToString16( name ) ); }
EXPORT int OgreSkeleton_getBlendMode( void* skeleton ) { return SK( skeleton )->blendMode; }
EXPORT void OgreSkeleton_setBlendMode( void* skeleton, int mode ) { SK( skeleton )->blendMode = mode; }
EXPORT void OgreSkeleton_setBindingPose( void* skeleton ) { SetBindingPose( SK( skeleton ) ); }

// Bones go back to the binding pose; manually controlled ones only if asked.
static void Reset( Skeleton* skeleton, bool resetManualBones )
{
	for( auto& bone : skeleton->bones )
	{
		if( bone->manuallyControlled && !resetManualBones )
			continue;
		bone->position = bone->initialPosition;
		bone->orientation = bone->initialOrientation;
		bone->scale = bone->initialScale;
	}
}

EXPORT void OgreSkeleton_reset( void* skeleton, B8 resetManualBones ) { Reset( SK( skeleton ), resetManualBones != 0 ); }
EXPORT int OgreSkeleton_getNumAnimations( void* skeleton ) { return (int)SK( skeleton )->Animations().size(); }

EXPORT void* OgreSkeleton_getAnimation( void* skeleton, int index )
{
	auto& animations = SK( skeleton )->Animations();
	return index >= 0 && index < (int)animations.size() ? animations[ index ].get() : nullptr;
}

EXPORT void* OgreSkeleton_createAnimation( void* skeleton, const char16_t* name, float length )
{
	Animation* animation = new Animation();
	animation->name = ToString16( name );
	animation->length = length;
	SK( skeleton )->Animations().emplace_back( animation );
	return animation;
}

EXPORT void OgreSkeleton_removeAnimation( void* skeleton, const char16_t* name )
{
	auto& animations = SK( skeleton )->Animations();
	animations.erase( std::remove_if( animations.begin(), animations.end(),
		[&]( const std::unique_ptr<Animation>& a ) { return a->name == ToString16( name ); } ), animations.end() );
}

EXPORT BOOLRET OgreSkeleton_save( void* skeleton, const char16_t* fileName, void** error )
{
	return RB( SaveSkeleton( SK( skeleton ), fileName, error ) );
}

// A loaded skeleton reads its file again; a skeleton made in code keeps what it holds.
EXPORT BOOLRET OgreSkeleton_reload( void* skeletonPointer, void** error )
{
	Skeleton* skeleton = SK( skeletonPointer );
	SetError( error, String16() );
	if( skeleton->fileName.empty() )
		return RB( true );
	std::vector<uint8_t> data;
	if( !skeleton->root->ReadResource( skeleton->fileName, data ) )
	{
		SetError( error, u"Cannot locate resource " + skeleton->fileName + u"." );
		return RB( false );
	}
	if( !ReadSkeletonFile( skeleton, data ) )
	{
		SetError( error, u"The file " + skeleton->fileName + u" is not a skeleton file." );
		return RB( false );
	}
	return RB( true );
}

// Takes the source's animations over. Bones are matched by name; the source's bones this skeleton
// lacks are added, and matched bones must have matching parents.
EXPORT BOOLRET OgreSkeleton_mergeSkeletonAnimations( void* skeletonPointer, void* sourcePointer, void** error )
{
	Skeleton* skeleton = SK( skeletonPointer );
	Skeleton* source = SK( sourcePointer );
	SetError( error, String16() );

	//the handle in this skeleton of each source bone
	std::vector<int> handleMap;
	int added = 0;
	for( auto& bone : source->bones )
	{
		int handle = (int)skeleton->bones.size() + added;
		for( auto& own : skeleton->bones )
			if( own->name == bone->name )
				handle = own->handle;
		if( handle >= (int)skeleton->bones.size() )
			added++;
		handleMap.push_back( handle );
	}
	for( auto& bone : source->bones )
	{
		int handle = handleMap[ bone->handle ];
		if( handle >= (int)skeleton->bones.size() )
			continue;
		Bone* own = skeleton->bones[ handle ].get();
		if( ( bone->parent || own->parent ) &&
			( !bone->parent || !own->parent || handleMap[ bone->parent->handle ] != own->parent->handle ) )
		{
			SetError( error, u"Source skeleton incompatible with this skeleton: difference hierarchy between bone '" +
				bone->name + u"' and '" + own->name + u"'." );
			return RB( false );
		}
	}
	auto& animations = skeleton->Animations();
	for( auto& animation : source->Animations() )
	{
		for( auto& own : animations )
		{
			if( own->name == animation->name )
			{
				SetError( error, u"Animation '" + animation->name + u"' already exists in the skeleton." );
				return RB( false );
			}
		}
	}

	for( auto& bone : source->bones )
	{
		if( handleMap[ bone->handle ] < (int)skeleton->bones.size() )
			continue;
		Bone* own = CreateBone( skeleton, bone->name );
		own->position = own->initialPosition = bone->initialPosition;
		own->orientation = own->initialOrientation = bone->initialOrientation;
		own->scale = own->initialScale = bone->initialScale;
		if( bone->parent )
			AddChild( skeleton->bones[ handleMap[ bone->parent->handle ] ].get(), own );
	}
	for( auto& animation : source->Animations() )
		animations.emplace_back( CloneAnimation( animation.get(), animation->name, handleMap, skeleton ) );
	return RB( true );
}

EXPORT void* OgreSkeletonInstance_castToSkeleton( void* instance ) { return instance; }

/////////////////////////////////////////////////////////////////////////////////////////////////
// animation

static Animation* AN( void* p ) { return (Animation*)p; }

EXPORT void* OgreAnimation_createNodeTrack( void* animation, int handle )
{
	auto& track = AN( animation )->nodeTracks[ handle ];
	if( track )
		return nullptr;
	track.reset( new NodeAnimationTrack( AN( animation ), handle ) );
	return track.get();
}

EXPORT void OgreAnimation_destroyNodeTrack( void* animation, int handle ) { AN( animation )->nodeTracks.erase( handle ); }

EXPORT void OgreAnimation_getNodeTracks( void* animation, void ( *callback )( void* track ) )
{
	for( auto& pair : AN( animation )->nodeTracks )
		callback( pair.second.get() );
}

static void* CreateVertexTrack( Animation* animation, int handle, VertexData* targetData, int animationType )
{
	auto& track = animation->vertexTracks[ handle ];
	if( track )
		return nullptr;
	track.reset( new VertexAnimationTrack( animation, handle, animationType ) );
	track->targetData = targetData;
	return track.get();
}

EXPORT void* OgreAnimation_createVertexTrack( void* animation, int handle, int animationType )
{
	return CreateVertexTrack( AN( animation ), handle, nullptr, animationType );
}

EXPORT void* OgreAnimation_createVertexTrack2( void* animation, int handle, void* targetData, int animationType )
{
	return CreateVertexTrack( AN( animation ), handle, (VertexData*)targetData, animationType );
}

EXPORT void OgreAnimation_destroyVertexTrack( void* animation, int handle ) { AN( animation )->vertexTracks.erase( handle ); }

EXPORT void OgreAnimation_getVertexTracks( void* animation, void ( *callback )( void* track ) )
{
	for( auto& pair : AN( animation )->vertexTracks )
		callback( pair.second.get() );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// tracks and key frames

static AnimationTrack* TR( void* p ) { return (AnimationTrack*)p; }
static NodeAnimationTrack* NT( void* p ) { return (NodeAnimationTrack*)p; }
static VertexAnimationTrack* VT( void* p ) { return (VertexAnimationTrack*)p; }

EXPORT int OgreAnimationTrack_getHandle( void* track ) { return TR( track )->handle; }
EXPORT uint16_t OgreAnimationTrack_getNumKeyFrames( void* track ) { return (uint16_t)TR( track )->keyFrames.size(); }
EXPORT void OgreAnimationTrack_optimise( void* track ) { Optimise( TR( track ) ); }

EXPORT void* OgreNodeAnimationTrack_castToAnimationTrack( void* track ) { return static_cast<AnimationTrack*>( NT( track ) ); }
EXPORT void* OgreNodeAnimationTrack_getAssociatedNode( void* track ) { return NT( track )->associatedNode; }
EXPORT void OgreNodeAnimationTrack_setAssociatedNode( void* track, void* bone ) { NT( track )->associatedNode = BO( bone ); }
EXPORT void* OgreNodeAnimationTrack_createNodeKeyFrame( void* track, float time )
{
	return static_cast<TransformKeyFrame*>( NT( track )->CreateKeyFrame( time ) );
}

EXPORT void* OgreVertexAnimationTrack_castToAnimationTrack( void* track ) { return static_cast<AnimationTrack*>( VT( track ) ); }
EXPORT int OgreVertexAnimationTrack_getAnimationType( void* track ) { return VT( track )->animationType; }

// Morph key frames are made on morph tracks only, pose key frames on pose tracks only.
EXPORT void* OgreVertexAnimationTrack_createVertexMorphKeyFrame( void* track, float time )
{
	return VT( track )->animationType == 1 ? static_cast<VertexMorphKeyFrame*>( VT( track )->CreateKeyFrame( time ) ) : nullptr;
}

EXPORT void* OgreVertexAnimationTrack_createVertexPoseKeyFrame( void* track, float time )
{
	return VT( track )->animationType == 2 ? static_cast<VertexPoseKeyFrame*>( VT( track )->CreateKeyFrame( time ) ) : nullptr;
}

EXPORT void* OgreVertexAnimationTrack_getKeyFrame( void* track, uint16_t index )
{
	auto& keys = VT( track )->keyFrames;
	return index < keys.size() ? keys[ index ].get() : nullptr;
}

EXPORT float OgreKeyFrame_getTime( void* key ) { return ( (KeyFrame*)key )->time; }

static TransformKeyFrame* TK( void* p ) { return (TransformKeyFrame*)p; }

EXPORT void* OgreTransformKeyFrame_castToKeyFrame( void* key ) { return static_cast<KeyFrame*>( TK( key ) ); }
EXPORT void* OgreTransformKeyFrame_getTranslate( void* key ) { return &TK( key )->translate; }
EXPORT void OgreTransformKeyFrame_setTranslate( void* key, const Vec3* value ) { TK( key )->translate = *value; }
EXPORT void* OgreTransformKeyFrame_getRotation( void* key ) { return &TK( key )->rotation; }
EXPORT void OgreTransformKeyFrame_setRotation( void* key, const Quat* value ) { TK( key )->rotation = *value; }
EXPORT void* OgreTransformKeyFrame_getScale( void* key ) { return &TK( key )->scale; }
EXPORT void OgreTransformKeyFrame_setScale( void* key, const Vec3* value ) { TK( key )->scale = *value; }

static VertexMorphKeyFrame* MK( void* p ) { return (VertexMorphKeyFrame*)p; }

EXPORT void* OgreVertexMorphKeyFrame_castToKeyFrame( void* key ) { return static_cast<KeyFrame*>( MK( key ) ); }
EXPORT void OgreVertexMorphKeyFrame_setVertexBuffer( void* key, void* holder ) { MK( key )->buffer = holder ? ( (HardwareBufferHolder*)holder )->buffer : nullptr; }
EXPORT void* OgreVertexMorphKeyFrame_getVertexBuffer( void* key ) { return new HardwareBufferHolder{ MK( key )->buffer }; }

static VertexPoseKeyFrame* PK( void* p ) { return (VertexPoseKeyFrame*)p; }

EXPORT void* OgreVertexPoseKeyFrame_castToKeyFrame( void* key ) { return static_cast<KeyFrame*>( PK( key ) ); }

EXPORT void OgreVertexPoseKeyFrame_addPoseReference( void* key, int poseIndex, float influence )
{
	PK( key )->poseReferences.push_back( { poseIndex, influence } );
}

EXPORT void OgreVertexPoseKeyFrame_updatePoseReference( void* key, int poseIndex, float influence )
{
	for( auto& reference : PK( key )->poseReferences )
	{
		if( reference.poseIndex == poseIndex )
		{
			reference.influence = influence;
			return;
		}
	}
	PK( key )->poseReferences.push_back( { poseIndex, influence } );
}

EXPORT void OgreVertexPoseKeyFrame_removePoseReference( void* key, int poseIndex )
{
	auto& references = PK( key )->poseReferences;
	references.erase( std::remove_if( references.begin(), references.end(),
		[&]( const VertexPoseKeyFrame::PoseReference& r ) { return r.poseIndex == poseIndex; } ), references.end() );
}

EXPORT void OgreVertexPoseKeyFrame_removeAllPoseReferences( void* key ) { PK( key )->poseReferences.clear(); }

/////////////////////////////////////////////////////////////////////////////////////////////////
// animation states

static AnimationState* ST( void* p ) { return (AnimationState*)p; }

// Looping wraps the time into the length; else it stays within 0 and the length.
static void SetTimePosition( AnimationState* state, float time )
{
	state->timePosition = time;
	if( state->loop )
	{
		if( state->length > 0 )
		{
			state->timePosition = std::fmod( time, state->length );
			if( state->timePosition < 0 )
				state->timePosition += state->length;
		}
	}
	else
		state->timePosition = std::min( std::max( time, 0.0f ), state->length );
}

EXPORT void* OgreAnimationState_getAnimationName( void* state ) { return OutString( ST( state )->animationName ); }
EXPORT float OgreAnimationState_getLength( void* state ) { return ST( state )->length; }
EXPORT BOOLRET OgreAnimationState_getEnabled( void* state ) { return RB( ST( state )->enabled ); }
EXPORT void OgreAnimationState_setEnabled( void* state, B8 value ) { ST( state )->enabled = value != 0; }
EXPORT BOOLRET OgreAnimationState_getLoop( void* state ) { return RB( ST( state )->loop ); }
EXPORT void OgreAnimationState_setLoop( void* state, B8 value ) { ST( state )->loop = value != 0; }
EXPORT float OgreAnimationState_getTimePosition( void* state ) { return ST( state )->timePosition; }
EXPORT void OgreAnimationState_setTimePosition( void* state, float value ) { SetTimePosition( ST( state ), value ); }
EXPORT float OgreAnimationState_getWeight( void* state ) { return ST( state )->weight; }
EXPORT void OgreAnimationState_setWeight( void* state, float value ) { ST( state )->weight = value; }
EXPORT BOOLRET OgreAnimationState_hasEnded( void* state ) { return RB( ST( state )->timePosition >= ST( state )->length && !ST( state )->loop ); }
EXPORT void OgreAnimationState_addTime( void* state, float offset ) { SetTimePosition( ST( state ), ST( state )->timePosition + offset ); }

// A mask made again keeps the one there is.
EXPORT void OgreAnimationState_createBlendMask( void* state, int count, float initialWeight )
{
	if( ST( state )->hasBlendMask )
		return;
	ST( state )->hasBlendMask = true;
	ST( state )->blendMask.assign( std::max( count, 0 ), initialWeight >= 0 ? initialWeight : 0 );
}

EXPORT void OgreAnimationState_destroyBlendMask( void* state )
{
	ST( state )->hasBlendMask = false;
	ST( state )->blendMask.clear();
}

EXPORT BOOLRET OgreAnimationState_hasBlendMask( void* state ) { return RB( ST( state )->hasBlendMask ); }

EXPORT void OgreAnimationState_setBlendMaskEntry( void* state, int boneIndex, float weight )
{
	auto& mask = ST( state )->blendMask;
	if( boneIndex >= 0 && boneIndex < (int)mask.size() )
		mask[ boneIndex ] = weight;
}

EXPORT float OgreAnimationState_getBlendMaskEntry( void* state, int boneIndex )
{
	auto& mask = ST( state )->blendMask;
	return boneIndex >= 0 && boneIndex < (int)mask.size() ? mask[ boneIndex ] : 0;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// entities: skeleton instance and animation states

static Entity* E( void* p ) { return static_cast<Entity*>( (MovableObject*)p ); }

static void AddState( AnimationStateSet* set, const Animation* animation )
{
	for( auto& state : set->states )
		if( state->animationName == animation->name )
			return;
	AnimationState* state = new AnimationState();
	state->animationName = animation->name;
	state->length = animation->length;
	set->states.emplace_back( state );
}

// The entity's skeleton instance, a copy of the bones of its mesh's skeleton, and one state for each
// animation of the skeleton and of the mesh.
static void InitialiseAnimation( Entity* entity )
{
	if( entity->animationInitialised )
		return;
	entity->animationInitialised = true;
	entity->animationStates = std::make_shared<AnimationStateSet>();
	Mesh* mesh = entity->mesh.get();
	if( !mesh->skeletonName.empty() )
	{
		std::shared_ptr<Skeleton> master = LoadSkeleton( mesh->root, mesh->skeletonName );
		if( master )
		{
			auto instance = std::make_shared<Skeleton>();
			instance->root = master->root;
			instance->name = master->name;
			instance->blendMode = master->blendMode;
			instance->master = master;
			for( auto& bone : master->bones )
			{
				Bone* copy = new Bone( *bone );
				copy->skeleton = instance.get();
				copy->parent = nullptr;
				copy->children.clear();
				instance->bones.emplace_back( copy );
			}
			for( auto& bone : master->bones )
				if( bone->parent )
					AddChild( instance->bones[ bone->parent->handle ].get(), instance->bones[ bone->handle ].get() );
			entity->skeletonInstance = instance;
			for( auto& animation : master->animations )
				AddState( entity->animationStates.get(), animation.get() );
		}
	}
	for( auto& animation : mesh->animations )
		AddState( entity->animationStates.get(), animation.get() );
}

// Poses the skeleton instance: bones start from the binding pose (manually controlled ones stay), and
// each enabled state's animation adds its transforms by the state's weight, the bone's blend mask
// entry, and, blending by average, the weights shared out when they add up to more than 1.
static void UpdateAnimation( Entity* entity )
{
	InitialiseAnimation( entity );
	Skeleton* skeleton = entity->skeletonInstance.get();
	if( !skeleton )
		return;
	Reset( skeleton, false );
	auto& states = entity->animationStates->states;
	float totalWeight = 0;
	for( auto& state : states )
		if( state->enabled )
			totalWeight += state->weight;
	float weightFactor = skeleton->blendMode == 0 && totalWeight > 1 ? 1 / totalWeight : 1;
	for( auto& state : states )
	{
		if( !state->enabled )
			continue;
		for( auto& animation : skeleton->Animations() )
		{
			if( animation->name != state->animationName )
				continue;
			for( auto& pair : animation->nodeTracks )
			{
				NodeAnimationTrack* track = pair.second.get();
				if( track->keyFrames.empty() || pair.first >= (int)skeleton->bones.size() )
					continue;
				Bone* bone = skeleton->bones[ pair.first ].get();
				float weight = state->weight * weightFactor;
				if( state->hasBlendMask )
					weight *= bone->handle < state->blendMask.size() ? state->blendMask[ bone->handle ] : 0;
				if( weight == 0 )
					continue;
				TransformKeyFrame key = Sample( track, state->timePosition );
				bone->position = bone->position + key.translate * weight;
				bone->orientation = bone->orientation * Nlerp( weight, Quat::Identity(), key.rotation );
				Vec3 scale = key.scale;
				if( weight != 1 )
					scale = Vec3{ 1, 1, 1 } + ( scale - Vec3{ 1, 1, 1 } ) * weight;
				bone->scale = { bone->scale.x * scale.x, bone->scale.y * scale.y, bone->scale.z * scale.z };
			}
		}
	}
	SkinEntity( entity );
}

void Entity::UpdateForRendering()
{
	UpdateAnimation( this );
}

EXPORT void* OgreEntity_getSkeleton( void* entity )
{
	InitialiseAnimation( E( entity ) );
	return E( entity )->skeletonInstance.get();
}

EXPORT void OgreEntity_getAnimationStates( void* entityPointer, void ( *callback )( void* state ) )
{
	Entity* entity = E( entityPointer );
	InitialiseAnimation( entity );
	for( auto& state : entity->animationStates->states )
		callback( state.get() );
}

EXPORT void OgreEntity_updateAnimation( void* entity, B8 forceFullUpdate ) { UpdateAnimation( E( entity ) ); }

// The entity takes over the other's skeleton instance and animation states; both must have the same
// skeleton.
EXPORT void OgreEntity_shareSkeletonInstanceWith( void* entityPointer, void* otherPointer )
{
	Entity* entity = E( entityPointer );
	Entity* other = E( otherPointer );
	InitialiseAnimation( entity );
	InitialiseAnimation( other );
	if( !entity->skeletonInstance )
	{
		entity->mesh->root->Log( u"This entity has no skeleton.", 3 );
		return;
	}
	if( !other->skeletonInstance || other->skeletonInstance->master != entity->skeletonInstance->master )
	{
		entity->mesh->root->Log( u"The supplied entity has a different skeleton.", 3 );
		return;
	}
	entity->skeletonInstance = other->skeletonInstance;
	entity->animationStates = other->animationStates;
	entity->sharedSkeletonEntity = other;
}
