// Stand-in for the native renderer: movable objects, scene nodes, cameras (with their frustum
// math) and lights.
#include "world.h"

MovableObject::~MovableObject()
{
	if( parentNode )
	{
		auto& objects = parentNode->objects;
		objects.erase( std::remove( objects.begin(), objects.end(), this ), objects.end() );
	}
}

Mat4 MovableObject::ParentTransform() const
{
	return parentNode ? parentNode->Transform() : Mat4::Identity();
}

void SceneNode::Update()
{
	Mat4 transform = Transform();
	worldBounds = Box();
	for( MovableObject* object : objects )
		worldBounds.Merge( object->GetBoundingBox().Transformed( transform ) );
}

static MovableObject* M( void* p ) { return (MovableObject*)p; }

/////////////////////////////////////////////////////////////////////////////////////////////////
// movable object

EXPORT void* OgreMovableObject_getName( void* object ) { return OutString( M( object )->name ); }
EXPORT void OgreMovableObject_setVisible( void* object, B8 visible ) { M( object )->visible = visible != 0; }
EXPORT int OgreMovableObject_getRenderQueueGroup( void* object ) { return M( object )->renderQueueGroup; }
EXPORT void OgreMovableObject_setRenderQueueGroup( void* object, int group ) { M( object )->renderQueueGroup = group; }
EXPORT BOOLRET OgreMovableObject_getCastShadows( void* object ) { return RB( M( object )->castShadows ); }
EXPORT void OgreMovableObject_setCastShadows( void* object, B8 value ) { M( object )->castShadows = value != 0; }
EXPORT void OgreMovableObject_SetUseStaticLighting( void* object, B8 value ) { M( object )->useStaticLighting = value != 0; }
EXPORT float OgreMovableObject_getBoundingRadius( void* object ) { return M( object )->GetBoundingRadius(); }
EXPORT BOOLRET OgreMovableObject_isExistsPassWithEnabledLighting( void* object ) { return RB( M( object )->HasPassWithEnabledLighting() ); }

EXPORT void OgreMovableObject_getBoundingBox( void* object, Vec3* minimum, Vec3* maximum )
{
	Box box = M( object )->GetBoundingBox();
	*minimum = box.minimum;
	*maximum = box.maximum;
}

// Queues the object for the camera being rendered.
EXPORT BOOLRET OgreMovableObject_addToCurrentRenderQueue( void* objectPointer, void* camera, B8 useCellLightsInfo,
	void* cellLightsInfo, B8 firstTimeUpdated, float animationTimeStep, B8 isMeshObject )
{
	MovableObject* object = M( objectPointer );
	if( !object->visible || !object->creator )
		return RB( false );
	object->UpdateForRendering();
	QueuedRenderable queued;
	queued.group = object->renderQueueGroup;
	queued.triangles = queued.batches = 0;
	object->CountRendered( queued.triangles, queued.batches );
	object->AddPasses( queued.passes );
	queued.position = object->ParentTransform().TransformPoint( { 0, 0, 0 } );
	object->creator->Queue( queued );
	return RB( true );
}

// Whether the object's bounding sphere lies within the distance of the camera.
EXPORT BOOLRET OgreMovableObject_checkVisibilityByRenderingDistance( void* objectPointer, void* cameraPointer, float distance )
{
	MovableObject* object = M( objectPointer );
	Camera* camera = static_cast<Camera*>( M( cameraPointer ) );
	Box bounds = object->GetBoundingBox().Transformed( object->ParentTransform() );
	Vec3 center = bounds.isNull ? object->ParentTransform().TransformPoint( { 0, 0, 0 } ) : ( bounds.minimum + bounds.maximum ) * 0.5f;
	float radius = bounds.isNull ? 0 : ( bounds.maximum - bounds.minimum ).Length() * 0.5f;
	return RB( ( center - camera->WorldPosition() ).Length() - radius <= distance );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// scene node

EXPORT void OgreSceneNode_setPosition( void* node, const Vec3* value ) { ( (SceneNode*)node )->position = *value; }
EXPORT void OgreSceneNode_setOrientation( void* node, const Quat* value ) { ( (SceneNode*)node )->orientation = *value; }
EXPORT void OgreSceneNode_setScale( void* node, const Vec3* value ) { ( (SceneNode*)node )->scale = *value; }
EXPORT void OgreSceneNode_setVisible( void* node, B8 value ) { ( (SceneNode*)node )->visible = value != 0; }

EXPORT void OgreSceneNode_attachObject( void* nodePointer, void* objectPointer )
{
	SceneNode* node = (SceneNode*)nodePointer;
	MovableObject* object = M( objectPointer );
	if( object->parentNode == node )
		return;
	if( object->parentNode )
	{
		auto& objects = object->parentNode->objects;
		objects.erase( std::remove( objects.begin(), objects.end(), object ), objects.end() );
	}
	object->parentNode = node;
	node->objects.push_back( object );
}

EXPORT void OgreSceneNode_detachObject( void* nodePointer, void* objectPointer )
{
	SceneNode* node = (SceneNode*)nodePointer;
	MovableObject* object = M( objectPointer );
	auto& objects = node->objects;
	objects.erase( std::remove( objects.begin(), objects.end(), object ), objects.end() );
	if( object->parentNode == node )
		object->parentNode = nullptr;
}

EXPORT void OgreSceneNode_update( void* node, B8 updateChildren, B8 parentHasChanged )
{
	( (SceneNode*)node )->Update();
}

EXPORT void OgreSceneNode_getWorldAABB( void* nodePointer, Vec3* minimum, Vec3* maximum, bool* isNull )
{
	SceneNode* node = (SceneNode*)nodePointer;
	*minimum = node->worldBounds.minimum;
	*maximum = node->worldBounds.maximum;
	*isNull = node->worldBounds.isNull;
}

EXPORT void OgreSceneNode_setAffectingLights( void* node, void** lights, int count )
{
	( (SceneNode*)node )->affectingLights.assign( lights, lights + count );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// frustum

Mat4 Frustum::ProjectionMatrix() const
{
	Mat4 r = {};
	if( projectionType == 1 )
	{
		float f = 1.0f / std::tan( fovY * 0.5f );
		float farDistance = farClip == 0 ? 1e+30f : farClip;
		r.m[ 0 ][ 0 ] = f / aspectRatio;
		r.m[ 1 ][ 1 ] = f;
		if( farClip == 0 )
		{
			//infinite far plane
			r.m[ 2 ][ 2 ] = -1;
			r.m[ 2 ][ 3 ] = -2 * nearClip;
		}
		else
		{
			r.m[ 2 ][ 2 ] = -( farDistance + nearClip ) / ( farDistance - nearClip );
			r.m[ 2 ][ 3 ] = -2 * farDistance * nearClip / ( farDistance - nearClip );
		}
		r.m[ 3 ][ 2 ] = -1;
	}
	else
	{
		float height = orthoWindowHeight, width = orthoWindowHeight * aspectRatio;
		float farDistance = farClip == 0 ? 100000 : farClip;
		r.m[ 0 ][ 0 ] = 2 / width;
		r.m[ 1 ][ 1 ] = 2 / height;
		r.m[ 2 ][ 2 ] = -2 / ( farDistance - nearClip );
		r.m[ 2 ][ 3 ] = -( farDistance + nearClip ) / ( farDistance - nearClip );
		r.m[ 3 ][ 3 ] = 1;
	}
	return r;
}

Mat4 Frustum::ViewMatrix() const
{
	//inverse of the rigid world transform
	Quat inverse = WorldOrientation().Inverse();
	Vec3 translation = -( inverse * WorldPosition() );
	Mat4 view = Mat4::FromTransform( translation, { 1, 1, 1 }, inverse );
	if( reflected )
	{
		const Vec3& n = reflectionPlane.normal;
		float d = reflectionPlane.d;
		Mat4 reflection = { { { -2 * n.x * n.x + 1, -2 * n.x * n.y, -2 * n.x * n.z, -2 * n.x * d },
			{ -2 * n.y * n.x, -2 * n.y * n.y + 1, -2 * n.y * n.z, -2 * n.y * d },
			{ -2 * n.z * n.x, -2 * n.z * n.y, -2 * n.z * n.z + 1, -2 * n.z * d }, { 0, 0, 0, 1 } } };
		view = view * reflection;
	}
	return view;
}

// The six planes (near, far, left, right, top, bottom) of the view volume, normals inwards.
void Frustum::UpdatePlanes()
{
	Mat4 c = ProjectionMatrix() * ViewMatrix();
	auto row = [&]( int i ) { return Vec4{ c.m[ i ][ 0 ], c.m[ i ][ 1 ], c.m[ i ][ 2 ], c.m[ i ][ 3 ] }; };
	Vec4 r0 = row( 0 ), r1 = row( 1 ), r2 = row( 2 ), r3 = row( 3 );
	Vec4 p[ 6 ] = {
		{ r3.x + r2.x, r3.y + r2.y, r3.z + r2.z, r3.w + r2.w },
		{ r3.x - r2.x, r3.y - r2.y, r3.z - r2.z, r3.w - r2.w },
		{ r3.x + r0.x, r3.y + r0.y, r3.z + r0.z, r3.w + r0.w },
		{ r3.x - r0.x, r3.y - r0.y, r3.z - r0.z, r3.w - r0.w },
		{ r3.x - r1.x, r3.y - r1.y, r3.z - r1.z, r3.w - r1.w },
		{ r3.x + r1.x, r3.y + r1.y, r3.z + r1.z, r3.w + r1.w } };
	for( int i = 0; i < 6; i++ )
	{
		Vec3 n = { p[ i ].x, p[ i ].y, p[ i ].z };
		float length = n.Length();
		planes[ i ] = { n * ( 1 / length ), p[ i ].w / length };
	}
	//an infinite far plane culls nothing
	if( farClip == 0 )
		planes[ 1 ] = { { 0, 0, 0 }, 1 };
}

bool Frustum::IsVisible( const Box& box )
{
	if( box.isNull )
		return false;
	UpdatePlanes();
	Vec3 center = ( box.minimum + box.maximum ) * 0.5f, half = ( box.maximum - box.minimum ) * 0.5f;
	for( const Plane& plane : planes )
	{
		float distance = plane.normal.Dot( center ) + plane.d;
		float extent = std::fabs( plane.normal.x * half.x ) + std::fabs( plane.normal.y * half.y ) + std::fabs( plane.normal.z * half.z );
		if( distance < -extent )
			return false;
	}
	return true;
}

bool Frustum::IsVisible( const Vec3& center, float radius )
{
	UpdatePlanes();
	for( const Plane& plane : planes )
		if( plane.normal.Dot( center ) + plane.d < -radius )
			return false;
	return true;
}

static Frustum* F( void* p ) { return static_cast<Frustum*>( M( p ) ); }

EXPORT void* OgreFrustum_castToMovableObject( void* frustum ) { return frustum; }
EXPORT float OgreFrustum_getFOVy( void* frustum ) { return F( frustum )->fovY; }
EXPORT void OgreFrustum_setFOVy( void* frustum, float value ) { F( frustum )->fovY = value; }
EXPORT float OgreFrustum_getNearClipDistance( void* frustum ) { return F( frustum )->nearClip; }
EXPORT void OgreFrustum_setNearClipDistance( void* frustum, float value ) { F( frustum )->nearClip = value; }
EXPORT float OgreFrustum_getFarClipDistance( void* frustum ) { return F( frustum )->farClip; }
EXPORT void OgreFrustum_setFarClipDistance( void* frustum, float value ) { F( frustum )->farClip = value; }
EXPORT float OgreFrustum_getAspectRatio( void* frustum ) { return F( frustum )->aspectRatio; }
EXPORT void OgreFrustum_setAspectRatio( void* frustum, float value ) { F( frustum )->aspectRatio = value; }
EXPORT float OgreFrustum_getOrthoWindowHeight( void* frustum ) { return F( frustum )->orthoWindowHeight; }
EXPORT void OgreFrustum_setOrthoWindowHeight( void* frustum, float value ) { F( frustum )->orthoWindowHeight = value; }
EXPORT int OgreFrustum_getProjectionType( void* frustum ) { return F( frustum )->projectionType; }
EXPORT void OgreFrustum_setProjectionType( void* frustum, int value ) { F( frustum )->projectionType = value; }

EXPORT void* OgreFrustum_getProjectionMatrix( void* frustum )
{
	F( frustum )->projectionMatrix = F( frustum )->ProjectionMatrix();
	return &F( frustum )->projectionMatrix;
}

// The render system's projection: depth from 0 to 1 instead of -1 to 1.
EXPORT void* OgreFrustum_getProjectionMatrixRS( void* frustum )
{
	Mat4 m = F( frustum )->ProjectionMatrix();
	for( int j = 0; j < 4; j++ )
		m.m[ 2 ][ j ] = ( m.m[ 2 ][ j ] + m.m[ 3 ][ j ] ) * 0.5f;
	F( frustum )->projectionMatrixRS = m;
	return &F( frustum )->projectionMatrixRS;
}

EXPORT void* OgreFrustum_getProjectionMatrixWithRSDepth( void* frustum )
{
	OgreFrustum_getProjectionMatrixRS( frustum );
	F( frustum )->projectionMatrixRSDepth = F( frustum )->projectionMatrixRS;
	return &F( frustum )->projectionMatrixRSDepth;
}

EXPORT void* OgreFrustum_getViewMatrix( void* frustum )
{
	F( frustum )->viewMatrix = F( frustum )->ViewMatrix();
	return &F( frustum )->viewMatrix;
}

EXPORT void* OgreFrustum_getFrustumPlane( void* frustum, int index )
{
	F( frustum )->UpdatePlanes();
	return &F( frustum )->planes[ std::min( std::max( index, 0 ), 5 ) ];
}

EXPORT BOOLRET OgreFrustum_isVisibleBounds( void* frustum, const Vec3* minimum, const Vec3* maximum )
{
	Box box;
	box.Merge( *minimum );
	box.Merge( *maximum );
	return RB( F( frustum )->IsVisible( box ) );
}

EXPORT BOOLRET OgreFrustum_isVisiblePoint( void* frustum, const Vec3* point )
{
	return RB( F( frustum )->IsVisible( *point, 0 ) );
}

EXPORT BOOLRET OgreFrustum_isVisibleSphere( void* frustum, const Vec3* center, float radius )
{
	return RB( F( frustum )->IsVisible( *center, radius ) );
}

EXPORT void OgreFrustum_enableReflection( void* frustum, const Plane* plane )
{
	F( frustum )->reflected = true;
	F( frustum )->reflectionPlane = *plane;
}

EXPORT void OgreFrustum_disableReflection( void* frustum ) { F( frustum )->reflected = false; }
EXPORT BOOLRET OgreFrustum_isReflected( void* frustum ) { return RB( F( frustum )->reflected ); }
EXPORT void* OgreFrustum_getReflectionPlane( void* frustum ) { return &F( frustum )->reflectionPlane; }

EXPORT void* OgreFrustum_getReflectionMatrix( void* frustum )
{
	Frustum* f = F( frustum );
	const Vec3& n = f->reflectionPlane.normal;
	float d = f->reflectionPlane.d;
	f->reflectionMatrix = { { { -2 * n.x * n.x + 1, -2 * n.x * n.y, -2 * n.x * n.z, -2 * n.x * d },
		{ -2 * n.y * n.x, -2 * n.y * n.y + 1, -2 * n.y * n.z, -2 * n.y * d },
		{ -2 * n.z * n.x, -2 * n.z * n.y, -2 * n.z * n.z + 1, -2 * n.z * d }, { 0, 0, 0, 1 } } };
	return &f->reflectionMatrix;
}

EXPORT void OgreFrustum_setRenderClipPlanesForAll( void* frustum, const Plane* planes, int count )
{
	F( frustum )->renderClipPlanes.assign( planes, planes + ( planes ? count : 0 ) );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// camera

Vec3 Camera::WorldPosition() const
{
	return ParentTransform().TransformPoint( position );
}

Quat Camera::WorldOrientation() const
{
	return parentNode ? parentNode->orientation * orientation : orientation;
}

// Points the camera down the direction, keeping it upright about the fixed yaw axis.
void Camera::SetDirection( const Vec3& direction )
{
	if( direction.Length() < 1e-6f )
		return;
	Vec3 zAdjust = -direction.Normalized();
	if( yawFixed )
	{
		Vec3 xAxis = yawFixedAxis.Cross( zAdjust ).Normalized();
		if( xAxis.Length() < 1e-6f )
		{
			orientation = Quat::RotationBetween( orientation * Vec3{ 0, 0, -1 }, direction ) * orientation;
			return;
		}
		Vec3 yAxis = zAdjust.Cross( xAxis ).Normalized();
		orientation = Quat::FromAxes( xAxis, yAxis, zAdjust );
	}
	else
		orientation = Quat::RotationBetween( orientation * Vec3{ 0, 0, -1 }, direction ) * orientation;
}

static Camera* C( void* p ) { return static_cast<Camera*>( M( p ) ); }

EXPORT void* OgreCamera_castToFrustum( void* camera ) { return camera; }
EXPORT void* OgreCamera_castToMovableObject( void* camera ) { return camera; }
EXPORT void* OgreCamera_getName( void* camera ) { return OutString( C( camera )->name ); }
EXPORT void* OgreCamera_getPosition( void* camera ) { return &C( camera )->position; }
EXPORT void OgreCamera_setPosition( void* camera, const Vec3* value ) { C( camera )->position = *value; }

EXPORT void* OgreCamera_getDerivedPosition( void* camera )
{
	C( camera )->derivedPosition = C( camera )->WorldPosition();
	return &C( camera )->derivedPosition;
}

EXPORT void OgreCamera_getOrientation( void* camera, Quat* value ) { *value = C( camera )->orientation; }
EXPORT void OgreCamera_getDerivedOrientation( void* camera, Quat* value ) { *value = C( camera )->WorldOrientation(); }
EXPORT void OgreCamera_getDirection( void* camera, Vec3* value ) { *value = C( camera )->orientation * Vec3{ 0, 0, -1 }; }
EXPORT void OgreCamera_getDerivedDirection( void* camera, Vec3* value ) { *value = C( camera )->WorldOrientation() * Vec3{ 0, 0, -1 }; }
EXPORT void OgreCamera_getUp( void* camera, Vec3* value ) { *value = C( camera )->orientation * Vec3{ 0, 1, 0 }; }
EXPORT void OgreCamera_setDirection( void* camera, const Vec3* value ) { C( camera )->SetDirection( *value ); }

EXPORT void OgreCamera_lookAt( void* camera, const Vec3* target )
{
	C( camera )->SetDirection( *target - C( camera )->WorldPosition() );
}

EXPORT void OgreCamera_setFixedYawAxis( void* camera, B8 useFixed, const Vec3* axis )
{
	C( camera )->yawFixed = useFixed != 0;
	C( camera )->yawFixedAxis = *axis;
}

EXPORT int OgreCamera_getPolygonMode( void* camera ) { return C( camera )->polygonMode; }
EXPORT void OgreCamera_setPolygonMode( void* camera, int value ) { C( camera )->polygonMode = value; }
EXPORT float OgreCamera_getLodBias( void* camera ) { return C( camera )->lodBias; }
EXPORT void OgreCamera_setLodBias( void* camera, float value ) { C( camera )->lodBias = value; }

// Directional light shadows are not split, so every camera uses the first texture.
EXPORT int OgreCamera_getDirectionalLightPSSMTextureIndex( void* camera ) { return 0; }

// Projects a world point to -1..1 screen coordinates; false when it is behind the camera.
EXPORT BOOLRET OgreCamera_projectPoint( void* camera, const Vec3* point, float* x, float* y )
{
	Mat4 viewProjection = C( camera )->ProjectionMatrix() * C( camera )->ViewMatrix();
	float w;
	Vec3 p = viewProjection.TransformPoint( *point, &w );
	bool inFront = w > 0;
	if( w != 0 )
		p = p * ( 1 / w );
	*x = p.x;
	*y = p.y;
	return RB( inFront );
}

// The ray from the camera through a point of the viewport (0..1, y down).
EXPORT void OgreCamera_getCameraToViewportRay( void* camera, const Vec2* screen, Ray* ray )
{
	Mat4 inverse = ( C( camera )->ProjectionMatrix() * C( camera )->ViewMatrix() ).Inverse();
	float nx = 2 * screen->x - 1, ny = 1 - 2 * screen->y;
	float w;
	Vec3 nearPoint = inverse.TransformPoint( { nx, ny, -1 }, &w );
	nearPoint = nearPoint * ( 1 / w );
	Vec3 midPoint = inverse.TransformPoint( { nx, ny, 0 }, &w );
	midPoint = midPoint * ( 1 / w );
	ray->origin = nearPoint;
	ray->direction = ( midPoint - nearPoint ).Normalized();
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// light

static Light* L( void* p ) { return static_cast<Light*>( M( p ) ); }

EXPORT void* OgreLight_castToMovableObject( void* light ) { return light; }
EXPORT int OgreLight_getType( void* light ) { return L( light )->type; }
EXPORT void OgreLight_setType( void* light, int value ) { L( light )->type = value; }
EXPORT void* OgreLight_getPosition( void* light ) { return &L( light )->position; }
EXPORT void OgreLight_setPosition( void* light, const Vec3* value ) { L( light )->position = *value; }
EXPORT void* OgreLight_getDirection( void* light ) { return &L( light )->direction; }
EXPORT void OgreLight_setDirection( void* light, const Vec3* value ) { L( light )->direction = *value; }
EXPORT void OgreLight_setDiffuseColour( void* light, const Colour* value ) { L( light )->diffuse = *value; }
EXPORT void OgreLight_setSpecularColour( void* light, const Colour* value ) { L( light )->specular = *value; }
EXPORT void OgreLight_setSpotlightInnerAngle( void* light, float value ) { L( light )->spotInner = value; }
EXPORT void OgreLight_setSpotlightOuterAngle( void* light, float value ) { L( light )->spotOuter = value; }
EXPORT void OgreLight_setSpotlightFalloff( void* light, float value ) { L( light )->spotFalloff = value; }
EXPORT void OgreLight_setAllowStaticLighting( void* light, B8 value ) { L( light )->allowStaticLighting = value != 0; }
EXPORT void OgreLight_setCustomShaderParameter( void* light, const Vec4* value ) { L( light )->customShaderParameter = *value; }

EXPORT void OgreLight_setAttenuation( void* light, float range, float constant, float linear, float quadratic,
	float innerFactor, float outerFactor )
{
	float values[ 6 ] = { range, constant, linear, quadratic, innerFactor, outerFactor };
	memcpy( L( light )->attenuation, values, sizeof( values ) );
}
