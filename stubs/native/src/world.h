// Stand-in for the native renderer: the objects behind the root, the render targets, the scene
// and the geometry, shared by the stand-in's entry points.
#pragma once
#include "common.h"
#include <algorithm>
#include <cmath>
#include <map>
#include <memory>
#include <set>
#include <vector>

// A bool result goes back as 0 or 1 in the whole register, which reads right for both the
// one-byte and the four-byte managed bool.
typedef int32_t BOOLRET;
inline BOOLRET RB( bool v ) { return v ? 1 : 0; }
// A bool argument is read from its low byte only.
typedef uint8_t B8;

inline std::string ToString8( const char* s ) { return s ? std::string( s ) : std::string(); }
// Resource names (meshes, skeletons) are looked up without regard to case, as managed code lower-cases them.
inline String16 Key( const String16& name )
{
	String16 key = name;
	for( char16_t& c : key )
		if( c >= u'A' && c <= u'Z' )
			c = (char16_t)( c - u'A' + u'a' );
	return key;
}
String16 Utf8To16( const std::string& s );
// Writes an error for managed code (a fresh UTF-16 copy), or NULL.
inline void SetError( void** error, const String16& text ) { if( error ) *error = text.empty() ? nullptr : OutString( text ); }
// Writes the bytes to a real file (a save to a path managed code names); false with an error if it cannot.
bool WriteFile( const char16_t* fileName, const std::vector<uint8_t>& data, void** error );

/////////////////////////////////////////////////////////////////////////////////////////////////
// math (Ogre conventions: quaternions w,x,y,z; row-major matrices; camera looks down -Z)

struct Vec2 { float x, y; };
struct Vec3
{
	float x, y, z;
	Vec3 operator+( const Vec3& v ) const { return { x + v.x, y + v.y, z + v.z }; }
	Vec3 operator-( const Vec3& v ) const { return { x - v.x, y - v.y, z - v.z }; }
	Vec3 operator*( float s ) const { return { x * s, y * s, z * s }; }
	Vec3 operator-() const { return { -x, -y, -z }; }
	float Dot( const Vec3& v ) const { return x * v.x + y * v.y + z * v.z; }
	Vec3 Cross( const Vec3& v ) const { return { y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x }; }
	float Length() const { return std::sqrt( Dot( *this ) ); }
	Vec3 Normalized() const { float l = Length(); return l > 1e-08f ? *this * ( 1.0f / l ) : *this; }
};
struct Vec4 { float x, y, z, w; };
struct Colour { float r, g, b, a; };
struct Plane { Vec3 normal; float d; };
struct Ray { Vec3 origin, direction; };
struct RectF { float left, top, right, bottom; };

struct Quat
{
	float w, x, y, z;
	static Quat Identity() { return { 1, 0, 0, 0 }; }
	Quat operator*( const Quat& q ) const
	{
		return { w * q.w - x * q.x - y * q.y - z * q.z, w * q.x + x * q.w + y * q.z - z * q.y,
			w * q.y + y * q.w + z * q.x - x * q.z, w * q.z + z * q.w + x * q.y - y * q.x };
	}
	Vec3 operator*( const Vec3& v ) const
	{
		Vec3 q = { x, y, z };
		Vec3 uv = q.Cross( v ), uuv = q.Cross( uv );
		return v + uv * ( 2.0f * w ) + uuv * 2.0f;
	}
	Quat Inverse() const { return { w, -x, -y, -z }; }
	Quat Normalized() const { float l = std::sqrt( w * w + x * x + y * y + z * z ); return l > 0 ? Quat{ w / l, x / l, y / l, z / l } : Identity(); }
	static Quat FromAxes( const Vec3& xAxis, const Vec3& yAxis, const Vec3& zAxis );
	static Quat RotationBetween( const Vec3& from, const Vec3& to );
};

struct Mat4
{
	float m[ 4 ][ 4 ];
	static Mat4 Identity() { Mat4 r = {}; for( int i = 0; i < 4; i++ ) r.m[ i ][ i ] = 1; return r; }
	Mat4 operator*( const Mat4& b ) const
	{
		Mat4 r = {};
		for( int i = 0; i < 4; i++ )
			for( int j = 0; j < 4; j++ )
				for( int k = 0; k < 4; k++ )
					r.m[ i ][ j ] += m[ i ][ k ] * b.m[ k ][ j ];
		return r;
	}
	Vec3 TransformPoint( const Vec3& v, float* wOut = nullptr ) const
	{
		float w = m[ 3 ][ 0 ] * v.x + m[ 3 ][ 1 ] * v.y + m[ 3 ][ 2 ] * v.z + m[ 3 ][ 3 ];
		if( wOut )
			*wOut = w;
		return { m[ 0 ][ 0 ] * v.x + m[ 0 ][ 1 ] * v.y + m[ 0 ][ 2 ] * v.z + m[ 0 ][ 3 ],
			m[ 1 ][ 0 ] * v.x + m[ 1 ][ 1 ] * v.y + m[ 1 ][ 2 ] * v.z + m[ 1 ][ 3 ],
			m[ 2 ][ 0 ] * v.x + m[ 2 ][ 1 ] * v.y + m[ 2 ][ 2 ] * v.z + m[ 2 ][ 3 ] };
	}
	static Mat4 FromTransform( const Vec3& position, const Vec3& scale, const Quat& orientation );
	Mat4 Inverse() const;
};

// Axis-aligned box; isNull when it holds nothing.
struct Box
{
	Vec3 minimum = { 0, 0, 0 }, maximum = { 0, 0, 0 };
	bool isNull = true;
	void Merge( const Vec3& p );
	void Merge( const Box& b );
	Box Transformed( const Mat4& m ) const;
};

/////////////////////////////////////////////////////////////////////////////////////////////////
// root, render system, render targets

struct Root;
struct SceneManager;
struct SceneNode;
struct Camera;
struct Viewport;

typedef void ( *MessageLoggedFn )( const char16_t* message, int level, bool maskDebug );

struct LogListener
{
	MessageLoggedFn messageLogged;
};

struct ArchiveFactory
{
	Root* root;
	bool ( *open )( void* stream, const char16_t* name, int* size, bool* fileNotFound );
	void ( *close )( void* stream );
	int ( *read )( void* stream, void* buf, int count );
	void ( *skip )( void* stream, int count );
	void ( *seek )( void* stream, int pos );
	int ( *tell )( void* stream );
	bool ( *find )( const char16_t* pattern, bool recursive, bool dirs, void* userData );
	bool ( *findFileInfo )( const char16_t* pattern, bool recursive, bool dirs, void* userData );
	bool ( *fileExists )( const char16_t* name );
};

struct RenderSystemListener
{
	void ( *eventOccurred )( const char16_t* name );
	void ( *renderTargetPreUpdate )( void* target );
};

struct RenderTargetListener
{
	void* handle;
	void ( *preRenderTargetUpdate )( void* handle, void* target );
	void ( *postRenderTargetUpdate )( void* handle, void* target );
	void ( *preViewportUpdate )( void* handle, void* viewport );
	void ( *postViewportUpdate )( void* handle, void* viewport );
	void ( *viewportAdded )( void* handle, void* viewport );
	void ( *viewportRemoved )( void* handle, void* viewport );
};

struct RenderTarget
{
	enum Kinds { Window, Texture };

	Root* root;
	Kinds kind;
	String16 name;
	int width = 0, height = 0;
	bool active = true;
	bool autoUpdated = true;
	std::vector<Viewport*> viewports; //by z-order
	std::vector<RenderTargetListener*> listeners;
	//viewports added since the last update: listeners hear of them when the target next updates,
	//once managed code knows the viewport
	std::vector<Viewport*> addedViewports;
	std::map<std::string, std::string> parameters;
	bool fullScreen = false;

	virtual ~RenderTarget();
};

struct Viewport
{
	RenderTarget* target;
	Camera* camera;
	int zOrder;
	RectF dimensions = { 0, 0, 1, 1 };
	Colour backgroundColour = { 0, 0, 0, 1 };
	bool clearEveryFrame = true;
	unsigned int clearBuffers = 1 | 2; //colour | depth
	bool shadowsEnabled = true;
	String16 materialScheme;
	String16 renderQueueInvocationSequenceName;
};

struct RenderSystemCapabilities
{
	int ints[ 15 ];
	float floatValue;
	bool bools[ 35 ];
	int vendor;
};

struct RenderQueueInvocation
{
	int groupId;
	String16 name;
	bool suppressShadows = false;
};

struct RenderQueueInvocationSequence
{
	String16 name;
	std::vector<std::unique_ptr<RenderQueueInvocation>> invocations;
};

struct Mesh;
struct Material;
struct Technique;
struct Pass;
struct Texture;
struct MovableObject;
struct Compositor;
struct CompositorChain;
struct Skeleton;
struct AnimationStateSet;

typedef std::map<std::string, std::string> NameValuePairList;

// An object whose parameters are read and written by name as text (the native renderer's
// StringInterface): particle systems, their emitters, affectors and renderers, and GPU programs.
struct StringInterface
{
	virtual ~StringInterface() {}
	virtual std::vector<std::string> ParameterNames() const = 0;
	//false when the object has no parameter of that name
	virtual bool GetParameter( const std::string& name, std::string& value ) const = 0;
	//false when the object has no parameter of that name or the value does not read
	virtual bool SetParameter( const std::string& name, const std::string& value ) = 0;
};

struct GpuProgram;

struct Root
{
	String16 nativeLibrariesDirectory;
	std::vector<LogListener*> logListeners;
	std::vector<ArchiveFactory*> archiveFactories;
	struct ResourceLocation { std::string name, type; bool recursive; };
	std::vector<ResourceLocation> resourceLocations;
	std::set<std::string> plugins;
	bool initialised = false;
	bool resourceGroupsInitialised = false;
	unsigned int timerMilliseconds = 0;
	bool timeProgress = true;

	//render system
	std::vector<RenderSystemListener*> renderSystemListeners;
	RenderSystemCapabilities capabilities;
	int maxPixelShaders = 0, maxVertexShaders = 0;
	bool direct3DFPUPreserve = false;
	bool allowHardwareInstancing = false;
	int hardwareInstancingMaxObjectCountInBatch = 0, hardwareInstancingMaxObjectVertexCount = 0;
	std::vector<int> additionalMRTFormats;
	bool scissorTest = false;
	int scissorRect[ 4 ] = { 0, 0, 0, 0 };
	Viewport* currentViewport = nullptr;
	bool deviceLost = false;

	std::vector<RenderTarget*> renderTargets;
	std::vector<SceneManager*> sceneManagers;
	std::set<int> renderQueueGroups;
	std::vector<std::unique_ptr<RenderQueueInvocationSequence>> renderQueueInvocationSequences;

	//managers
	std::map<String16, std::shared_ptr<Mesh>> meshes;
	std::map<String16, std::shared_ptr<Material>> materials;
	std::map<String16, std::shared_ptr<Texture>> textures;
	int defaultNumMipmaps = 0;
	int defaultTextureFiltering = 0;
	int defaultAnisotropy = 1;
	//particle system templates by name (ParticleSystem objects)
	std::map<String16, std::shared_ptr<MovableObject>> particleTemplates;
	//skeletons by lower-case name
	std::map<String16, std::shared_ptr<Skeleton>> skeletons;
	struct GpuProgramCallbacks
	{
		void* getCompiled;
		void* addCompiled;
	} gpuProgramCallbacks = { nullptr, nullptr };
	//the programs of the GPU program and high-level GPU program managers
	std::map<String16, std::shared_ptr<GpuProgram>> gpuPrograms;

	//compositors by name, and the compositor chains of viewports
	std::map<String16, std::shared_ptr<Compositor>> compositors;
	std::map<Viewport*, std::shared_ptr<CompositorChain>> compositorChains;

	Root();
	~Root();
	void Log( const String16& message, int level = 2 );
	bool RenderSystemIsLoaded() const;
	std::string RenderSystemName() const;
	std::shared_ptr<Material> GetMaterial( const String16& name );
	//reads a file through the archive factories; false if none has it
	bool ReadResource( const String16& name, std::vector<uint8_t>& data );
	RenderQueueInvocationSequence* GetRenderQueueInvocationSequence( const String16& name );
	void FireRenderSystemEvent( const char16_t* name );
	void NotifyWindowModeChanged();
	//the names of the files the archive factories find for a pattern
	std::vector<String16> FindResources( const String16& pattern );
};

/////////////////////////////////////////////////////////////////////////////////////////////////
// scene

struct MovableObject
{
	enum Kinds { Entity, Camera, Light, Dummy, Other };

	SceneManager* creator = nullptr;
	Kinds kind;
	String16 name;
	SceneNode* parentNode = nullptr;
	bool visible = true;
	bool castShadows = true;
	bool useStaticLighting = false;
	int renderQueueGroup = 50;
	Box localBounds;
	float boundingRadius = 0;

	explicit MovableObject( Kinds kind ) : kind( kind ) {}
	virtual ~MovableObject();
	virtual Box GetBoundingBox() const { return localBounds; }
	virtual float GetBoundingRadius() const { return boundingRadius; }
	//triangles and batches this object adds when it is rendered
	virtual void CountRendered( unsigned int& triangles, unsigned int& batches ) const { }
	virtual bool HasPassWithEnabledLighting() const { return false; }
	//brings the object up to date for the frame it is queued in
	virtual void UpdateForRendering() { }
	//the passes the object is drawn with
	virtual void AddPasses( std::vector<Pass*>& passes ) const { }
	Mat4 ParentTransform() const;
};

struct Frustum : MovableObject
{
	int projectionType = 1; //perspective
	float fovY = 0.785398163f; //45 degrees
	float nearClip = 100;
	float farClip = 100000;
	float aspectRatio = 1.33333333f;
	float orthoWindowHeight = 1000;
	bool reflected = false;
	Plane reflectionPlane = { { 0, 0, 1 }, 0 };
	std::vector<Plane> renderClipPlanes;

	//values handed out by pointer, filled on each read
	Mat4 projectionMatrix, projectionMatrixRS, projectionMatrixRSDepth, viewMatrix, reflectionMatrix;
	Plane planes[ 6 ];

	explicit Frustum( Kinds kind ) : MovableObject( kind ) {}
	virtual Vec3 WorldPosition() const { return ParentTransform().TransformPoint( { 0, 0, 0 } ); }
	virtual Quat WorldOrientation() const { return Quat::Identity(); }
	Mat4 ProjectionMatrix() const;
	Mat4 ViewMatrix() const;
	void UpdatePlanes();
	bool IsVisible( const Box& box );
	bool IsVisible( const Vec3& center, float radius );
};

struct Camera : Frustum
{
	Vec3 position = { 0, 0, 0 };
	Quat orientation = Quat::Identity();
	bool yawFixed = true;
	Vec3 yawFixedAxis = { 0, 1, 0 };
	int polygonMode = 3; //solid
	float lodBias = 1;
	Vec3 derivedPosition; //handed out by pointer

	Camera() : Frustum( MovableObject::Camera ) {}
	Vec3 WorldPosition() const override;
	Quat WorldOrientation() const override;
	void SetDirection( const Vec3& direction );
};

struct Light : MovableObject
{
	int type = 0; //point
	Vec3 position = { 0, 0, 0 };
	Vec3 direction = { 0, 0, 1 };
	Colour diffuse = { 1, 1, 1, 1 };
	Colour specular = { 0, 0, 0, 1 };
	float attenuation[ 6 ] = { 100000, 1, 0, 0, 0, 1 }; //range, constant, linear, quadratic, inner, outer
	float spotInner = 0.523598776f, spotOuter = 0.698131701f, spotFalloff = 1;
	bool allowStaticLighting = false;
	Vec4 customShaderParameter = { 0, 0, 0, 0 };

	Light() : MovableObject( MovableObject::Light ) {}
};

struct SceneNode
{
	SceneManager* creator;
	Vec3 position = { 0, 0, 0 };
	Quat orientation = Quat::Identity();
	Vec3 scale = { 1, 1, 1 };
	bool visible = true;
	std::vector<MovableObject*> objects;
	std::vector<void*> affectingLights;
	Box worldBounds;

	Mat4 Transform() const { return Mat4::FromTransform( position, scale, orientation ); }
	void Update();
};
// Drops a destroyed node from the ribbon trails that follow it.
void ForgetTrailNode( SceneNode* node );

struct VertexData;

// An object queued for the frame being rendered.
struct QueuedRenderable
{
	int group;
	unsigned int triangles, batches;
	//the geometry of a renderable queued by itself (debug geometry), else NULL
	VertexData* vertexData = nullptr;
	int operationType = 0;
	Mat4 transform = Mat4::Identity();
	//the passes it is drawn with, whose render-object-pass events are told its world position
	std::vector<Pass*> passes;
	Vec3 position = { 0, 0, 0 };
};

struct RenderQueueListener
{
	void* handle;
	void ( *started )( void* handle, int groupId, const char16_t* invocation, bool* skip );
	void ( *ended )( void* handle, int groupId, const char16_t* invocation, bool* repeat );
};

struct SceneManagerListener
{
	void ( *shadowTextureCasterPreViewProj )( void* light, void* camera, int iteration );
};

struct SceneManager
{
	Root* root;
	std::string typeName;

	struct Callbacks
	{
		void ( *updateSceneGraph )( void* camera );
		void ( *findVisibleObjects )( void* camera, bool onlyShadowCasters );
		void ( *doRenderObjectPassEvent )( Vec3* objectWorldPosition );
		void ( *preRenderVisibleObjects )( void* viewport );
		void ( *postRenderVisibleObjects )();
		void ( *findShadowCastersForLight )( void* light, void* camera );
		void ( *findLightsAffectingFrustum )( void* camera );
		void ( *getShadowmapCameraSetup )( void* camera, void* light, void* textureCamera, int iteration, bool* skip );
		void ( *renderSceneAfter )( void* camera, void* viewport );
		void ( *prepareRenderQueue )();
		void ( *beginCameraStatisticsCounting )( void* camera, int purpose, const char16_t* compositorName, const char16_t* passName );
		void ( *endCameraStatisticsCounting )( int faces, int batches, int lights );
	} callbacks = {};

	std::vector<Camera*> cameras;
	std::vector<MovableObject*> objects; //entities, lights and the rest
	std::vector<SceneNode*> nodes;
	std::vector<RenderQueueListener*> renderQueueListeners;
	std::vector<SceneManagerListener*> listeners;

	Colour ambientLight = { 0, 0, 0, 1 };
	int fogMode = 0;
	Colour fogColour = { 1, 1, 1, 1 };
	float fogDensity = 0.001f, fogStart = 0, fogEnd = 1;
	int shadowTechnique = 0;
	Colour shadowColour = { 0.25f, 0.25f, 0.25f, 1 };
	float shadowFarDistance = 0;
	bool shadowCasterRenderBackFaces = true;
	bool shadowTextureSelfShadow = false;
	float shadowTextureFadeStart = 0.7f;
	bool drawShadowDebugging = false;

	//per camera render
	std::vector<void*> lightsAffectingFrustum;
	std::set<void*> lightsAllowedShadows; //those of them added with shadows allowed
	//the stencil shadow casters the managed side found by light, and the light it is asked for
	std::map<void*, std::vector<void*>> shadowCasters;
	void* shadowCasterLight = nullptr;
	std::vector<QueuedRenderable> renderQueue;
	Viewport* currentViewport = nullptr;
	void* currentRenderPass = nullptr;
	bool lightsDirty = false;

	~SceneManager();
	void Queue( const QueuedRenderable& renderable ) { renderQueue.push_back( renderable ); }
	void RenderViewport( Viewport* viewport );
	void RenderShadows( Camera* camera );
};
// The most lights of a type (point, directional, spot) that get shadow textures and the split
// texture count of directional lights, as SetShadowTextureSettings set them (sceneobjects.cpp).
void GetShadowTextureCounts( SceneManager* sceneManager, int lightType, int& maxCount, int& splitCount );

/////////////////////////////////////////////////////////////////////////////////////////////////
// geometry

struct HardwareBuffer
{
	enum Kinds { Vertex, Index, Pixel };

	Kinds kind;
	int usage;
	bool shadowBuffer;
	std::vector<uint8_t> data;
	bool locked = false;
	//vertex buffers
	int vertexSize = 0, numVertices = 0;
	//index buffers
	int indexType = 0, numIndexes = 0;
};
typedef std::shared_ptr<HardwareBuffer> HardwareBufferPtr;

// A SharedPtr handle of a buffer: managed code deletes each one it is given.
struct HardwareBufferHolder
{
	HardwareBufferPtr buffer;
};

struct VertexElement
{
	int source, offset, type, semantic, index;
};

struct VertexDeclaration
{
	std::vector<VertexElement> elements;
	int VertexSize( int source ) const;
};

struct VertexBufferBinding
{
	std::map<int, HardwareBufferPtr> bindings;
};

struct VertexData
{
	VertexDeclaration* declaration = new VertexDeclaration();
	VertexBufferBinding binding;
	int vertexStart = 0, vertexCount = 0;

	~VertexData() { delete declaration; }
	VertexData* Clone( bool copyData ) const;
};

struct IndexData
{
	HardwareBufferPtr indexBuffer;
	int indexStart = 0, indexCount = 0;

	IndexData* Clone( bool copyData ) const;
};

struct Mesh;

struct BoneAssignment
{
	int count;
	struct { int bone; float weight; } items[ 4 ];
};

// A morph pose of a mesh: vertex offsets by vertex index.
struct Pose
{
	int target; //0 for the shared vertices, else the submesh index + 1
	String16 name;
	std::map<int, Vec3> offsets;
};

// Key frames of animation tracks, kept in time order.
struct KeyFrame
{
	float time;
	explicit KeyFrame( float time ) : time( time ) {}
	virtual ~KeyFrame() {}
};

struct TransformKeyFrame : KeyFrame
{
	Vec3 translate = { 0, 0, 0 };
	Quat rotation = Quat::Identity();
	Vec3 scale = { 1, 1, 1 };
	explicit TransformKeyFrame( float time ) : KeyFrame( time ) {}
};

struct VertexMorphKeyFrame : KeyFrame
{
	HardwareBufferPtr buffer;
	explicit VertexMorphKeyFrame( float time ) : KeyFrame( time ) {}
};

struct VertexPoseKeyFrame : KeyFrame
{
	struct PoseReference { int poseIndex; float influence; };
	std::vector<PoseReference> poseReferences;
	explicit VertexPoseKeyFrame( float time ) : KeyFrame( time ) {}
};

struct Animation;
struct Bone;

struct AnimationTrack
{
	Animation* parent;
	int handle;
	std::vector<std::unique_ptr<KeyFrame>> keyFrames;

	AnimationTrack( Animation* parent, int handle ) : parent( parent ), handle( handle ) {}
	virtual ~AnimationTrack() {}
	virtual KeyFrame* NewKeyFrame( float time ) = 0;
	//a new key frame after those at or before its time
	KeyFrame* CreateKeyFrame( float time );
};

struct NodeAnimationTrack : AnimationTrack
{
	Bone* associatedNode = nullptr;
	NodeAnimationTrack( Animation* parent, int handle ) : AnimationTrack( parent, handle ) {}
	KeyFrame* NewKeyFrame( float time ) override { return new TransformKeyFrame( time ); }
};

struct VertexAnimationTrack : AnimationTrack
{
	int animationType; //none, morph, pose
	VertexData* targetData = nullptr;
	VertexAnimationTrack( Animation* parent, int handle, int animationType ) : AnimationTrack( parent, handle ), animationType( animationType ) {}
	KeyFrame* NewKeyFrame( float time ) override;
};

// A mesh or skeleton animation: a name, a length and tracks by handle.
struct Animation
{
	String16 name;
	float length;
	std::map<int, std::unique_ptr<NodeAnimationTrack>> nodeTracks;
	std::map<int, std::unique_ptr<VertexAnimationTrack>> vertexTracks;
};

// An edge of a mesh's edge list: two vertices and the one or two triangles that share them.
struct EdgeListData
{
	struct Edge { int vertex0, vertex1, triangle0, triangle1; };
	int vertexDataIndex = 0; //0 shared, else submesh index + 1
	std::vector<Edge> edges;
	std::vector<int> triangles; //three vertex indices a triangle
};

struct SubMesh
{
	Mesh* parent;
	String16 materialName;
	bool useSharedVertices = true;
	VertexData* vertexData = nullptr;
	IndexData* indexData = new IndexData();
	std::map<int, BoneAssignment> boneAssignments;
	std::vector<BoneAssignment> boneAssignmentList; //handed out by pointer
	std::vector<std::unique_ptr<IndexData>> lodFaceList; //index data of LOD levels 1, 2, ...

	~SubMesh() { delete vertexData; delete indexData; }
};

struct Mesh
{
	Root* root;
	String16 name;
	bool manual = false;
	std::vector<std::unique_ptr<SubMesh>> subMeshes;
	std::map<int, String16> subMeshNames;
	VertexData* sharedVertexData = nullptr;
	Box bounds;
	float boundingRadius = 0;
	String16 skeletonName;
	int vertexBufferUsage = 5, indexBufferUsage = 5; //static write only
	bool edgeListBuilt = false;
	std::map<int, BoneAssignment> sharedBoneAssignments;
	std::vector<BoneAssignment> sharedBoneAssignmentList;
	std::vector<std::unique_ptr<Pose>> poses;
	std::vector<std::unique_ptr<Animation>> animations;
	struct LodLevel { float fromDepth; String16 manualName; };
	std::vector<LodLevel> lodLevels; //levels 1, 2, ...; level 0 is the mesh itself
	bool lodManual = false;
	std::vector<EdgeListData> edgeLists;
	String16 fileName; //the file a loaded mesh was read from

	~Mesh() { delete sharedVertexData; }
};
typedef std::shared_ptr<Mesh> MeshPtr;

// A MeshPtr handle: managed code deletes each one it is given.
struct MeshHolder
{
	MeshPtr mesh;
};

struct Entity;

struct SubEntity
{
	Entity* parent;
	SubMesh* subMesh;
	String16 materialName;
	bool allowFrustumGlobalClipPlanes = true;
	std::map<int, Vec4> customParameters;
	void* lightmapTextureUnit = nullptr;
	Vec4 lightmapUVTransform = { 0, 0, 1, 1 };
	//the subentity's own vertices moved by the bones, once it has been posed
	std::unique_ptr<VertexData> skinnedVertexData;
};

struct Entity : MovableObject
{
	MeshPtr mesh;
	std::vector<std::unique_ptr<SubEntity>> subEntities;
	float meshLodFactor = 1;
	int meshLodMax = 0, meshLodMin = 99;
	bool customBounds = false;
	Entity* sharedSkeletonEntity = nullptr;
	//the skeleton instance and animation states, made when first asked for; shared entities share them
	bool animationInitialised = false;
	std::shared_ptr<Skeleton> skeletonInstance;
	std::shared_ptr<AnimationStateSet> animationStates;
	//the shared vertices moved by the bones, once the entity has been posed
	std::unique_ptr<VertexData> skinnedSharedVertexData;

	Entity() : MovableObject( MovableObject::Entity ) {}
	Box GetBoundingBox() const override;
	float GetBoundingRadius() const override;
	void CountRendered( unsigned int& triangles, unsigned int& batches ) const override;
	bool HasPassWithEnabledLighting() const override;
	void UpdateForRendering() override;
	void AddPasses( std::vector<Pass*>& passes ) const override;
};

// Moves the vertices of a posed entity by its bones into its own vertex data (skinning.cpp).
void SkinEntity( Entity* entity );

/////////////////////////////////////////////////////////////////////////////////////////////////
// skeletons and animation states

struct Bone
{
	Skeleton* skeleton;
	String16 name;
	uint16_t handle;
	Bone* parent = nullptr;
	std::vector<Bone*> children;
	Vec3 position = { 0, 0, 0 };
	Quat orientation = Quat::Identity();
	Vec3 scale = { 1, 1, 1 };
	bool manuallyControlled = false;
	//the binding pose
	Vec3 initialPosition = { 0, 0, 0 };
	Quat initialOrientation = Quat::Identity();
	Vec3 initialScale = { 1, 1, 1 };
	//handed out by pointer, filled on each read
	Vec3 derivedPosition, derivedScale;

	void Derived( Vec3& position, Quat& orientation, Vec3& scale ) const;
};

struct Skeleton
{
	Root* root;
	String16 name;
	String16 fileName; //the file a loaded skeleton was read from
	std::vector<std::unique_ptr<Bone>> bones; //by handle
	std::vector<std::unique_ptr<Animation>> animations;
	int blendMode = 0; //average
	//a skeleton instance: its own bones, the animations of the skeleton it was made from
	std::shared_ptr<Skeleton> master;

	std::vector<std::unique_ptr<Animation>>& Animations() { return master ? master->Animations() : animations; }
};

// A SkeletonPtr handle: managed code deletes each one it is given.
struct SkeletonHolder
{
	std::shared_ptr<Skeleton> skeleton;
};

struct AnimationState
{
	String16 animationName;
	float timePosition = 0, length = 0, weight = 1;
	bool enabled = false, loop = true;
	bool hasBlendMask = false;
	std::vector<float> blendMask; //weights by bone handle
};

struct AnimationStateSet
{
	std::vector<std::unique_ptr<AnimationState>> states;
};

/////////////////////////////////////////////////////////////////////////////////////////////////
// materials and GPU programs

// The constants of a program: the names it defines and the values set to them.
struct GpuProgramParameters
{
	//names of the constants the program defines, shared with the program
	std::shared_ptr<std::vector<std::string>> constantNames = std::make_shared<std::vector<std::string>>();
	std::map<std::string, std::vector<float>> values;
	struct AutoConstant { int type; float extra; };
	std::map<std::string, AutoConstant> autoConstants;
	bool ignoreMissingParams = false;
	Root* root = nullptr; //where a constant the program lacks is reported
};
typedef std::shared_ptr<GpuProgramParameters> GpuProgramParametersPtr;

// A GpuProgramParametersSharedPtr handle: managed code deletes each one it is given.
struct GpuProgramParametersHolder
{
	GpuProgramParametersPtr parameters;
};

struct GpuProgram : StringInterface
{
	Root* root;
	String16 name;
	String16 language; //empty for a low-level program
	int type = 0; //vertex
	String16 origin, source, sourceFile, syntaxCode;
	std::vector<std::pair<std::string, std::string>> parameters; //those the language takes
	bool loaded = false, compileError = false, loadedFromShaderCache = false;
	GpuProgramParametersPtr defaultParameters = std::make_shared<GpuProgramParameters>();

	bool HighLevel() const { return !language.empty(); }
	std::string Parameter( const std::string& name ) const;
	//compiles the program, or takes it from the shader cache; false if it has a compile error
	bool Load();
	GpuProgramParametersPtr CreateParameters();

	std::vector<std::string> ParameterNames() const override;
	bool GetParameter( const std::string& name, std::string& value ) const override;
	bool SetParameter( const std::string& name, const std::string& value ) override;
};
typedef std::shared_ptr<GpuProgram> GpuProgramPtr;

// A GpuProgramPtr handle: managed code deletes each one it is given.
struct GpuProgramHolder
{
	GpuProgramPtr program;
};

GpuProgramPtr CreateGpuProgram( Root* root, const String16& name, const String16& language, int type );
// Sets a constant of program parameters; a name the program does not define is reported unless
// missing names are ignored.
void SetNamedConstant( GpuProgramParameters& parameters, const std::string& name, const float* values, int count );

// A program a pass uses, with the pass's own parameters.
struct GpuProgramUsage
{
	GpuProgramPtr program;
	GpuProgramParametersPtr parameters;
};

struct TextureUnitState
{
	String16 name, textureName, textureNameAlias;
	int textureType = 2; //2D
	int numMipmaps = -1; //the default of the texture manager
	bool isAlpha = false;
	int addressingMode[ 3 ] = { 0, 0, 0 }; //u, v, w: wrap
	Colour borderColour = { 0, 0, 0, 1 };
	bool projectiveTexturing = false;
	void* projectionFrustum = nullptr;
	int colourOperation = 2; //modulate
	int alphaOperation = 2; //modulate
	int colourOpMultipassFallback[ 2 ] = { 0, 1 }; //one, zero
	int filtering[ 3 ] = { 2, 2, 2 }; //min, mag, mip: trilinear
	int textureCoordSet = 0;
	Vec2 scrollAnimation = { 0, 0 };
	float rotateAnimation = 0;
	Vec2 scroll = { 0, 0 };
	float rotate = 0;
	Vec2 scale = { 1, 1 };
	int contentType = 0; //named
	bool fetch4 = false;
	int additionalMRTIndex = 0;
	std::vector<String16> animationFrames;
	float animationDuration = 0;
};

struct Pass
{
	Root* root = nullptr;
	String16 name;
	bool lighting = true;
	Colour ambient = { 1, 1, 1, 1 }, diffuse = { 1, 1, 1, 1 }, specular = { 0, 0, 0, 0 }, selfIllumination = { 0, 0, 0, 0 };
	float shininess = 0;
	int sourceBlendFactor = 0, destBlendFactor = 1; //one, zero
	bool depthCheck = true, depthWrite = true;
	bool iteratePerLight = false, runOnlyForOneLightType = false;
	int onlyLightType = 0; //point
	bool fogOverride = false;
	int fogMode = 0;
	Colour fogColour = { 1, 1, 1, 1 };
	float fogDensity = 0.001f, fogStart = 0, fogEnd = 1;
	int renderObjectPassEventCounter = 0;
	int cullingMode = 2; //clockwise
	int alphaRejectFunction = 1; //always pass
	uint8_t alphaRejectValue = 0;
	bool alphaToCoverage = false;
	int polygonMode = 3; //solid
	bool specialRendering = false;
	int specialRenderingLightType = 0;
	int specialRenderingMaxLightCount = 0;
	bool specialRenderingIteratePerLight = false;
	int specialRenderingSkipLightCount = 0;
	bool specialRenderingAllowOnlyExistsSpecificLights = false;
	bool specialRenderingAllowOnlyNotExistsSpecificLights = false;
	std::map<int, Vec4> customGpuParameters;
	float depthBiasConstant = 0, depthBiasSlopeScale = 0;
	bool normaliseNormals = false;
	bool supportHardwareInstancing = false;
	bool colourWrite = true;
	int illuminationStage = 3; //unknown
	std::vector<std::shared_ptr<TextureUnitState>> textureUnitStates;
	std::shared_ptr<GpuProgramUsage> vertexProgram, fragmentProgram;

	TextureUnitState* AddTextureUnitState();
	bool IsTransparent() const;
	//a copy of the pass with copies of its texture units and program parameters
	std::shared_ptr<Pass> Clone() const;
};

// Sets the program a pass uses by name; an empty name takes it away. A name no program has is
// reported and leaves the pass without a program of that type.
void SetPassProgram( Pass& pass, std::shared_ptr<GpuProgramUsage>& usage, const String16& name, bool resetParams,
	const char16_t* typeName );

struct Technique
{
	Root* root = nullptr;
	String16 name, schemeName = u"Default";
	std::vector<std::shared_ptr<Pass>> passes;
};

struct Material
{
	Root* root = nullptr;
	String16 name;
	std::vector<std::shared_ptr<Technique>> techniques;
	bool manual = false;
	String16 origin; //the script that defined it
	bool loaded = false;
	bool receiveShadows = true;
	String16 shadowTextureCasterMaterials[ 3 ];
};

// The technique a material is drawn with: the first supported one of the default scheme, else the
// first supported one.
Technique* BestTechnique( Material& material );

// A MaterialPtr handle: managed code deletes each one it is given.
struct MaterialHolder
{
	std::shared_ptr<Material> material;
};

// A copy of a material under another name, with copies of its techniques and passes.
std::shared_ptr<Material> CloneMaterial( const Material& source, const String16& name );
// The program and material scripts, parsed when the resource groups are initialised.
void ParseMaterialScripts( Root* root );

int VertexElementTypeSize( int type );
int IndexSize( int indexType );

// Compositors: the scripts are parsed when the resource groups are initialised; a viewport's chain
// runs after its scene is rendered.
void ParseCompositorScripts( Root* root );
void RenderCompositorChain( Viewport* viewport );
