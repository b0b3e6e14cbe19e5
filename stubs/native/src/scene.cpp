// Stand-in for the native renderer: the scene manager, which owns the cameras, lights, entities and
// scene nodes, and the frame driver, which walks the render targets and calls the scene manager's
// managed callbacks in the order the native renderer does. Nothing is drawn; the objects queued
// for each camera are counted for the statistics, and the passes they are drawn with tell their
// render-object-pass events. The shadows of a camera's lights are found before its objects are
// queued: the casters for stencil shadows, a shadow camera of casters for each shadow map.
#include "world.h"

SceneManager::~SceneManager()
{
	for( Camera* camera : cameras )
		delete camera;
	for( MovableObject* object : objects )
		delete object;
	for( SceneNode* node : nodes )
		delete node;
	auto& managers = root->sceneManagers;
	managers.erase( std::remove( managers.begin(), managers.end(), this ), managers.end() );
	//viewports keep no camera of a destroyed scene manager
	for( RenderTarget* target : root->renderTargets )
		for( Viewport* viewport : target->viewports )
			if( std::find( cameras.begin(), cameras.end(), viewport->camera ) != cameras.end() )
				viewport->camera = nullptr;
}

// Renders the scene seen by the viewport's camera (3.1 of the native renderer's frame).
void SceneManager::RenderViewport( Viewport* viewport )
{
	Camera* camera = viewport->camera;
	currentViewport = viewport;
	root->currentViewport = viewport;

	if( callbacks.beginCameraStatisticsCounting )
		callbacks.beginCameraStatisticsCounting( camera, 1 /*main camera*/, nullptr, nullptr );
	if( callbacks.updateSceneGraph )
		callbacks.updateSceneGraph( camera );
	for( SceneNode* node : nodes )
		node->Update();

	renderQueue.clear();
	lightsAffectingFrustum.clear();
	lightsAllowedShadows.clear();
	if( callbacks.findLightsAffectingFrustum )
		callbacks.findLightsAffectingFrustum( camera );
	RenderShadows( camera );
	if( callbacks.prepareRenderQueue )
		callbacks.prepareRenderQueue();
	if( callbacks.findVisibleObjects )
		callbacks.findVisibleObjects( camera, false );

	//the queue groups the viewport's invocation sequence names, or else every group in order. A
	//listener may skip an invocation (its objects are not rendered and its end is not told) or
	//have it repeated.
	if( callbacks.preRenderVisibleObjects )
		callbacks.preRenderVisibleObjects( viewport );
	std::vector<std::pair<int, String16>> invocations;
	RenderQueueInvocationSequence* sequence = root->GetRenderQueueInvocationSequence( viewport->renderQueueInvocationSequenceName );
	if( sequence )
	{
		for( auto& invocation : sequence->invocations )
			invocations.push_back( { invocation->groupId, invocation->name } );
	}
	else
	{
		std::set<int> groups( root->renderQueueGroups );
		for( const QueuedRenderable& renderable : renderQueue )
			groups.insert( renderable.group );
		for( int group : groups )
			invocations.push_back( { group, String16() } );
	}
	unsigned int triangles = 0, batches = 0;
	for( auto& invocation : invocations )
	{
		bool repeat;
		do
		{
			bool skip = false;
			for( RenderQueueListener* listener : std::vector<RenderQueueListener*>( renderQueueListeners ) )
				listener->started( listener->handle, invocation.first, invocation.second.c_str(), &skip );
			if( skip )
				break;
			repeat = false;
			for( RenderQueueListener* listener : std::vector<RenderQueueListener*>( renderQueueListeners ) )
				listener->ended( listener->handle, invocation.first, invocation.second.c_str(), &repeat );
			//the group's objects, with what listeners drew at once in it; each pass with a
			//render-object-pass event is the current render pass while the event is told
			for( size_t n = 0; n < renderQueue.size(); n++ )
			{
				const QueuedRenderable renderable = renderQueue[ n ];
				if( renderable.group != invocation.first )
					continue;
				triangles += renderable.triangles;
				batches += renderable.batches;
				for( Pass* pass : renderable.passes )
				{
					if( pass->renderObjectPassEventCounter > 0 && callbacks.doRenderObjectPassEvent )
					{
						currentRenderPass = pass;
						Vec3 position = renderable.position;
						callbacks.doRenderObjectPassEvent( &position );
						currentRenderPass = nullptr;
					}
				}
			}
		}
		while( repeat );
	}
	if( callbacks.postRenderVisibleObjects )
		callbacks.postRenderVisibleObjects();
	if( callbacks.renderSceneAfter )
		callbacks.renderSceneAfter( camera, viewport );

	if( callbacks.endCameraStatisticsCounting )
		callbacks.endCameraStatisticsCounting( (int)triangles, (int)batches, (int)lightsAffectingFrustum.size() );

	currentViewport = nullptr;
	root->currentViewport = nullptr;
}

// The shadows of the lights affecting the camera's frustum that were added with shadows allowed
// and cast them. Stencil techniques ask the managed side for each light's casters. Texture
// techniques render a shadow camera of casters only for each pass of each light (the split count
// for a directional light, six faces for a point light, one for a spot light), up to the texture
// count of the light's type.
void SceneManager::RenderShadows( Camera* camera )
{
	shadowCasters.clear();
	bool stencil = ( shadowTechnique & 0x10 ) != 0, texture = ( shadowTechnique & 0x20 ) != 0;
	int lightsOfType[ 3 ] = { 0, 0, 0 };
	for( void* lightPointer : std::vector<void*>( lightsAffectingFrustum ) )
	{
		Light* light = static_cast<Light*>( (MovableObject*)lightPointer );
		if( !lightsAllowedShadows.count( lightPointer ) || !light->castShadows )
			continue;
		if( stencil && callbacks.findShadowCastersForLight )
		{
			shadowCasterLight = lightPointer;
			callbacks.findShadowCastersForLight( lightPointer, camera );
			shadowCasterLight = nullptr;
		}
		if( !texture )
			continue;
		int maxCount, splitCount;
		GetShadowTextureCounts( this, light->type, maxCount, splitCount );
		if( lightsOfType[ light->type ]++ >= maxCount )
			continue;
		int passes = light->type == 1 ? std::max( splitCount, 1 ) : light->type == 0 ? 6 : 1;
		for( int pass = 0; pass < passes; pass++ )
		{
			Camera* shadowCamera = new Camera();
			shadowCamera->creator = this;
			shadowCamera->name = light->name + u"/ShadowCamera" + Utf8To16( std::to_string( pass ) );
			void* shadowCameraPointer = static_cast<MovableObject*>( shadowCamera );
			bool skip = false;
			if( callbacks.getShadowmapCameraSetup )
				callbacks.getShadowmapCameraSetup( camera, lightPointer, shadowCameraPointer, pass, &skip );
			if( !skip )
			{
				if( callbacks.beginCameraStatisticsCounting )
					callbacks.beginCameraStatisticsCounting( shadowCameraPointer, 2 /*shadow map*/, nullptr, nullptr );
				if( callbacks.findVisibleObjects )
					callbacks.findVisibleObjects( shadowCameraPointer, true );
				unsigned int triangles = 0, batches = 0;
				for( const QueuedRenderable& renderable : renderQueue )
				{
					triangles += renderable.triangles;
					batches += renderable.batches;
				}
				renderQueue.clear();
				if( callbacks.endCameraStatisticsCounting )
					callbacks.endCameraStatisticsCounting( (int)triangles, (int)batches, 0 );
			}
			delete shadowCamera;
		}
	}
}

static void UpdateTarget( RenderTarget* target )
{
	Root* root = target->root;

	std::vector<Viewport*> added;
	added.swap( target->addedViewports );
	for( Viewport* viewport : added )
		for( RenderTargetListener* listener : target->listeners )
			listener->viewportAdded( listener->handle, viewport );

	for( RenderSystemListener* listener : root->renderSystemListeners )
		listener->renderTargetPreUpdate( target );
	for( RenderTargetListener* listener : target->listeners )
		listener->preRenderTargetUpdate( listener->handle, target );

	for( Viewport* viewport : std::vector<Viewport*>( target->viewports ) )
	{
		for( RenderTargetListener* listener : target->listeners )
			listener->preViewportUpdate( listener->handle, viewport );
		if( viewport->camera && viewport->camera->creator )
			viewport->camera->creator->RenderViewport( viewport );
		RenderCompositorChain( viewport );
		for( RenderTargetListener* listener : target->listeners )
			listener->postViewportUpdate( listener->handle, viewport );
	}

	for( RenderTargetListener* listener : target->listeners )
		listener->postRenderTargetUpdate( listener->handle, target );
}

EXPORT BOOLRET OgreRoot_renderOneFrame( void* rootPointer, void* target, B8 newFrame, void** error )
{
	Root* root = (Root*)rootPointer;
	SetError( error, String16() );
	if( target )
	{
		UpdateTarget( (RenderTarget*)target );
		return RB( true );
	}

	//render textures before windows; a lost device presents no window
	std::vector<RenderTarget*> targets;
	for( RenderTarget::Kinds kind : { RenderTarget::Texture, RenderTarget::Window } )
		for( RenderTarget* t : root->renderTargets )
			if( t->kind == kind && t->active && t->autoUpdated && !( kind == RenderTarget::Window && root->deviceLost ) )
				targets.push_back( t );
	for( RenderTarget* t : targets )
		UpdateTarget( t );
	return RB( true );
}

/////////////////////////////////////////////////////////////////////////////////////////////////

EXPORT void* OgreRoot_createSceneManager( void* rootPointer, const char* typeName )
{
	Root* root = (Root*)rootPointer;
	SceneManager* sceneManager = new SceneManager();
	sceneManager->root = root;
	sceneManager->typeName = ToString8( typeName );
	root->sceneManagers.push_back( sceneManager );
	return sceneManager;
}

EXPORT void OgreRoot_destroySceneManager( void* sceneManager )
{
	delete (SceneManager*)sceneManager;
}

EXPORT void MyOgreSceneManager_setCallbackDelegates( void* sceneManager, void* updateSceneGraph, void* findVisibleObjects,
	void* doRenderObjectPassEvent, void* preRenderVisibleObjects, void* postRenderVisibleObjects,
	void* findShadowCastersForLight, void* findLightsAffectingFrustum, void* getShadowmapCameraSetup,
	void* renderSceneAfter, void* prepareRenderQueue, void* beginCameraStatisticsCounting,
	void* endCameraStatisticsCounting )
{
	SceneManager::Callbacks& c = ( (SceneManager*)sceneManager )->callbacks;
	c.updateSceneGraph = ( decltype( c.updateSceneGraph ) )updateSceneGraph;
	c.findVisibleObjects = ( decltype( c.findVisibleObjects ) )findVisibleObjects;
	c.doRenderObjectPassEvent = ( decltype( c.doRenderObjectPassEvent ) )doRenderObjectPassEvent;
	c.preRenderVisibleObjects = ( decltype( c.preRenderVisibleObjects ) )preRenderVisibleObjects;
	c.postRenderVisibleObjects = ( decltype( c.postRenderVisibleObjects ) )postRenderVisibleObjects;
	c.findShadowCastersForLight = ( decltype( c.findShadowCastersForLight ) )findShadowCastersForLight;
	c.findLightsAffectingFrustum = ( decltype( c.findLightsAffectingFrustum ) )findLightsAffectingFrustum;
	c.getShadowmapCameraSetup = ( decltype( c.getShadowmapCameraSetup ) )getShadowmapCameraSetup;
	c.renderSceneAfter = ( decltype( c.renderSceneAfter ) )renderSceneAfter;
	c.prepareRenderQueue = ( decltype( c.prepareRenderQueue ) )prepareRenderQueue;
	c.beginCameraStatisticsCounting = ( decltype( c.beginCameraStatisticsCounting ) )beginCameraStatisticsCounting;
	c.endCameraStatisticsCounting = ( decltype( c.endCameraStatisticsCounting ) )endCameraStatisticsCounting;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// objects

EXPORT BOOLRET MyOgreSceneManager_hasCamera( void* sceneManager, const char16_t* name )
{
	for( Camera* camera : ( (SceneManager*)sceneManager )->cameras )
		if( camera->name == ToString16( name ) )
			return RB( true );
	return RB( false );
}

EXPORT void* MyOgreSceneManager_createCamera( void* sceneManagerPointer, const char16_t* name )
{
	SceneManager* sceneManager = (SceneManager*)sceneManagerPointer;
	if( MyOgreSceneManager_hasCamera( sceneManager, name ) )
		return nullptr;
	Camera* camera = new Camera();
	camera->creator = sceneManager;
	camera->name = ToString16( name );
	sceneManager->cameras.push_back( camera );
	return static_cast<MovableObject*>( camera );
}

EXPORT void MyOgreSceneManager_destroyCamera( void* sceneManagerPointer, void* cameraPointer )
{
	SceneManager* sceneManager = (SceneManager*)sceneManagerPointer;
	Camera* camera = static_cast<Camera*>( (MovableObject*)cameraPointer );
	auto& cameras = sceneManager->cameras;
	auto it = std::find( cameras.begin(), cameras.end(), camera );
	if( it == cameras.end() )
		return;
	cameras.erase( it );
	for( RenderTarget* target : sceneManager->root->renderTargets )
		for( Viewport* viewport : target->viewports )
			if( viewport->camera == camera )
				viewport->camera = nullptr;
	delete camera;
}

static void DestroyObject( SceneManager* sceneManager, MovableObject* object )
{
	auto& objects = sceneManager->objects;
	auto it = std::find( objects.begin(), objects.end(), object );
	if( it == objects.end() )
		return;
	objects.erase( it );
	delete object;
}

static unsigned int lightCounter = 0;

EXPORT void* MyOgreSceneManager_createLight( void* sceneManagerPointer )
{
	SceneManager* sceneManager = (SceneManager*)sceneManagerPointer;
	Light* light = new Light();
	light->creator = sceneManager;
	light->name = u"Light" + Utf8To16( std::to_string( lightCounter++ ) );
	sceneManager->objects.push_back( light );
	return static_cast<MovableObject*>( light );
}

EXPORT void MyOgreSceneManager_destroyLight( void* sceneManager, void* light )
{
	auto& lights = ( (SceneManager*)sceneManager )->lightsAffectingFrustum;
	lights.erase( std::remove( lights.begin(), lights.end(), light ), lights.end() );
	DestroyObject( (SceneManager*)sceneManager, (MovableObject*)light );
}

EXPORT void MyOgreSceneManager_destroyEntity( void* sceneManager, void* entity )
{
	DestroyObject( (SceneManager*)sceneManager, (MovableObject*)entity );
}

EXPORT void* MyOgreSceneManager_createSceneNode( void* sceneManagerPointer )
{
	SceneManager* sceneManager = (SceneManager*)sceneManagerPointer;
	SceneNode* node = new SceneNode();
	node->creator = sceneManager;
	sceneManager->nodes.push_back( node );
	return node;
}

EXPORT void MyOgreSceneManager_destroySceneNode( void* sceneManagerPointer, void* nodePointer )
{
	SceneManager* sceneManager = (SceneManager*)sceneManagerPointer;
	SceneNode* node = (SceneNode*)nodePointer;
	auto& nodes = sceneManager->nodes;
	auto it = std::find( nodes.begin(), nodes.end(), node );
	if( it == nodes.end() )
		return;
	for( MovableObject* object : node->objects )
		object->parentNode = nullptr;
	ForgetTrailNode( node );
	nodes.erase( it );
	delete node;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// per camera render

EXPORT void MyOgreSceneManager_findLightsAffectingFrustum_addLight( void* sceneManagerPointer, void* light, B8 castShadows )
{
	SceneManager* sceneManager = (SceneManager*)sceneManagerPointer;
	sceneManager->lightsAffectingFrustum.push_back( light );
	if( castShadows )
		sceneManager->lightsAllowedShadows.insert( light );
}

EXPORT int MyOgreSceneManager_getLightsAffectingFrustum_size( void* sceneManager )
{
	return (int)( (SceneManager*)sceneManager )->lightsAffectingFrustum.size();
}

EXPORT void* MyOgreSceneManager_getLightsAffectingFrustum_item( void* sceneManager, int index )
{
	auto& lights = ( (SceneManager*)sceneManager )->lightsAffectingFrustum;
	return index >= 0 && index < (int)lights.size() ? lights[ index ] : nullptr;
}

// For tests: the stencil shadow casters found for a light for the last camera rendered, at most
// size of them; returns their count.
EXPORT int StandIn_SceneManager_getShadowCasters( void* sceneManager, void* light, void** casters, int size )
{
	std::vector<void*>& found = ( (SceneManager*)sceneManager )->shadowCasters[ light ];
	std::copy_n( found.begin(), std::min( (int)found.size(), size ), casters );
	return (int)found.size();
}

EXPORT void MyOgreSceneManager_notifyLightsDirty( void* sceneManager )
{
	( (SceneManager*)sceneManager )->lightsDirty = true;
}

EXPORT void* MyOgreSceneManager_getCurrentViewport( void* sceneManager )
{
	return ( (SceneManager*)sceneManager )->currentViewport;
}

EXPORT void* MyOgreSceneManager_GetCurrentRenderPass( void* sceneManager )
{
	return ( (SceneManager*)sceneManager )->currentRenderPass;
}

EXPORT void MyOgreSceneManager_ResetCurrentRenderPass( void* sceneManager )
{
	( (SceneManager*)sceneManager )->currentRenderPass = nullptr;
}

// Particle systems are not simulated by the stand-in, so no bounds change between frames.
EXPORT int MyOgreSceneManager_getParticleSystemsBoundsUpdatedCount( void* sceneManager )
{
	return 0;
}

EXPORT void MyOgreSceneManager_getParticleSystemsBoundsUpdated( void* sceneManager, void** output )
{
}

EXPORT void MyOgreSceneManager_clearParticleSystemsBoundsUpdated( void* sceneManager )
{
}

EXPORT void* MyOgreRenderQueueListener_New( void* handle, void* started, void* ended )
{
	RenderQueueListener* listener = new RenderQueueListener();
	listener->handle = handle;
	listener->started = ( decltype( listener->started ) )started;
	listener->ended = ( decltype( listener->ended ) )ended;
	return listener;
}

EXPORT void MyOgreRenderQueueListener_Delete( void* listener )
{
	delete (RenderQueueListener*)listener;
}

EXPORT void MyOgreSceneManager_addRenderQueueListener( void* sceneManager, void* listener )
{
	( (SceneManager*)sceneManager )->renderQueueListeners.push_back( (RenderQueueListener*)listener );
}

EXPORT void MyOgreSceneManager_removeRenderQueueListener( void* sceneManager, void* listener )
{
	auto& listeners = ( (SceneManager*)sceneManager )->renderQueueListeners;
	listeners.erase( std::remove( listeners.begin(), listeners.end(), (RenderQueueListener*)listener ), listeners.end() );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// ambient light, fog, shadows

EXPORT void* MyOgreSceneManager_getAmbientLight( void* sceneManager ) { return &( (SceneManager*)sceneManager )->ambientLight; }
EXPORT void MyOgreSceneManager_setAmbientLight( void* sceneManager, const Colour* colour ) { ( (SceneManager*)sceneManager )->ambientLight = *colour; }

EXPORT void MyOgreSceneManager_setFog( void* sceneManagerPointer, int mode, const Colour* colour, float density, float start, float end )
{
	SceneManager* sceneManager = (SceneManager*)sceneManagerPointer;
	sceneManager->fogMode = mode;
	sceneManager->fogColour = *colour;
	sceneManager->fogDensity = density;
	sceneManager->fogStart = start;
	sceneManager->fogEnd = end;
}

EXPORT int MyOgreSceneManager_getFogMode( void* sceneManager ) { return ( (SceneManager*)sceneManager )->fogMode; }
EXPORT void* MyOgreSceneManager_getFogColour( void* sceneManager ) { return &( (SceneManager*)sceneManager )->fogColour; }
EXPORT float MyOgreSceneManager_getFogDensity( void* sceneManager ) { return ( (SceneManager*)sceneManager )->fogDensity; }
EXPORT float MyOgreSceneManager_getFogStart( void* sceneManager ) { return ( (SceneManager*)sceneManager )->fogStart; }
EXPORT float MyOgreSceneManager_getFogEnd( void* sceneManager ) { return ( (SceneManager*)sceneManager )->fogEnd; }
