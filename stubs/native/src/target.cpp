// Stand-in for the native renderer: render targets (the render window), their viewports and their
// listeners.
#include "world.h"

RenderTarget::~RenderTarget()
{
	for( Viewport* viewport : viewports )
		delete viewport;
	auto& targets = root->renderTargets;
	targets.erase( std::remove( targets.begin(), targets.end(), this ), targets.end() );
}

EXPORT void* OgreRoot_createRenderWindow( void* rootPointer, const char16_t* name, int width, int height,
	B8 fullScreen, void* parameters, void** error )
{
	Root* root = (Root*)rootPointer;
	if( !root->initialised || !root->RenderSystemIsLoaded() )
	{
		SetError( error, u"Cannot create window - no render system has been selected." );
		return nullptr;
	}
	if( width <= 0 || height <= 0 )
	{
		SetError( error, u"Cannot create a window of zero size." );
		return nullptr;
	}

	RenderTarget* window = new RenderTarget();
	window->root = root;
	window->kind = RenderTarget::Window;
	window->name = ToString16( name );
	window->width = width;
	window->height = height;
	window->fullScreen = fullScreen != 0;
	if( parameters )
		window->parameters = *(NameValuePairList*)parameters;
	root->renderTargets.push_back( window );
	root->Log( u"Created render window '" + window->name + u"'" );
	SetError( error, String16() );
	return window;
}

EXPORT void* OgreRenderWindow_castToRenderTarget( void* window )
{
	return window;
}

// The window keeps the size it was created with: the stand-in has no window system to ask.
EXPORT void OgreRenderWindow_windowMovedOrResized( void* windowPointer, B8 fullScreen )
{
	RenderTarget* window = (RenderTarget*)windowPointer;
	if( window->fullScreen != ( fullScreen != 0 ) )
	{
		window->fullScreen = fullScreen != 0;
		window->root->NotifyWindowModeChanged();
	}
}

EXPORT void* OgreRenderTarget_addViewport( void* targetPointer, void* camera, int zOrder )
{
	RenderTarget* target = (RenderTarget*)targetPointer;
	for( Viewport* viewport : target->viewports )
	{
		if( viewport->zOrder == zOrder )
		{
			target->root->Log( u"Can't create another viewport with the same Z-order.", 3 );
			return nullptr;
		}
	}

	Viewport* viewport = new Viewport();
	viewport->target = target;
	viewport->camera = (Camera*)camera;
	viewport->zOrder = zOrder;
	auto position = std::find_if( target->viewports.begin(), target->viewports.end(),
		[&]( Viewport* v ) { return v->zOrder > zOrder; } );
	target->viewports.insert( position, viewport );
	target->addedViewports.push_back( viewport );
	return viewport;
}

EXPORT void OgreRenderTarget_removeViewport( void* targetPointer, void* viewportPointer )
{
	RenderTarget* target = (RenderTarget*)targetPointer;
	Viewport* viewport = (Viewport*)viewportPointer;
	auto it = std::find( target->viewports.begin(), target->viewports.end(), viewport );
	if( it == target->viewports.end() )
		return;
	for( RenderTargetListener* listener : target->listeners )
		listener->viewportRemoved( listener->handle, viewport );
	target->viewports.erase( it );
	auto& added = target->addedViewports;
	added.erase( std::remove( added.begin(), added.end(), viewport ), added.end() );
	if( target->root->currentViewport == viewport )
		target->root->currentViewport = nullptr;
	delete viewport;
}


EXPORT void OgreRenderTarget_getWidthAndHeight( void* target, int* width, int* height )
{
	*width = ( (RenderTarget*)target )->width;
	*height = ( (RenderTarget*)target )->height;
}

EXPORT void* MyOgreRenderTargetListener_New( void* handle, void* preRenderTargetUpdate, void* postRenderTargetUpdate,
	void* preViewportUpdate, void* postViewportUpdate, void* viewportAdded, void* viewportRemoved )
{
	RenderTargetListener* listener = new RenderTargetListener();
	listener->handle = handle;
	listener->preRenderTargetUpdate = ( decltype( listener->preRenderTargetUpdate ) )preRenderTargetUpdate;
	listener->postRenderTargetUpdate = ( decltype( listener->postRenderTargetUpdate ) )postRenderTargetUpdate;
	listener->preViewportUpdate = ( decltype( listener->preViewportUpdate ) )preViewportUpdate;
	listener->postViewportUpdate = ( decltype( listener->postViewportUpdate ) )postViewportUpdate;
	listener->viewportAdded = ( decltype( listener->viewportAdded ) )viewportAdded;
	listener->viewportRemoved = ( decltype( listener->viewportRemoved ) )viewportRemoved;
	return listener;
}

EXPORT void MyOgreRenderTargetListener_Delete( void* listener )
{
	delete (RenderTargetListener*)listener;
}

EXPORT void OgreRenderTarget_addListener( void* target, void* listener )
{
	( (RenderTarget*)target )->listeners.push_back( (RenderTargetListener*)listener );
}

EXPORT void OgreRenderTarget_removeListener( void* target, void* listener )
{
	auto& listeners = ( (RenderTarget*)target )->listeners;
	listeners.erase( std::remove( listeners.begin(), listeners.end(), (RenderTargetListener*)listener ), listeners.end() );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// viewport

EXPORT void* OgreViewport_getTarget( void* viewport ) { return ( (Viewport*)viewport )->target; }
EXPORT int OgreViewport_getZOrder( void* viewport ) { return ( (Viewport*)viewport )->zOrder; }

EXPORT void OgreViewport_getDimensions( void* viewport, RectF* value ) { *value = ( (Viewport*)viewport )->dimensions; }
EXPORT void OgreViewport_setDimensions( void* viewport, const RectF* value ) { ( (Viewport*)viewport )->dimensions = *value; }

// Dimensions are left, top, width and height relative to the target.
EXPORT void OgreViewport_getActualPositionAndSize( void* viewportPointer, int* left, int* top, int* width, int* height )
{
	Viewport* viewport = (Viewport*)viewportPointer;
	const RectF& d = viewport->dimensions;
	*left = (int)( d.left * viewport->target->width );
	*top = (int)( d.top * viewport->target->height );
	*width = (int)( d.right * viewport->target->width );
	*height = (int)( d.bottom * viewport->target->height );
}

EXPORT void* OgreViewport_getBackgroundColour( void* viewport ) { return &( (Viewport*)viewport )->backgroundColour; }
EXPORT void OgreViewport_setBackgroundColour( void* viewport, const Colour* value ) { ( (Viewport*)viewport )->backgroundColour = *value; }

EXPORT BOOLRET OgreViewport_getClearEveryFrame( void* viewport ) { return RB( ( (Viewport*)viewport )->clearEveryFrame ); }
EXPORT void OgreViewport_setClearEveryFrame( void* viewport, B8 clear, uint32_t buffers )
{
	( (Viewport*)viewport )->clearEveryFrame = clear != 0;
	( (Viewport*)viewport )->clearBuffers = buffers;
}

EXPORT BOOLRET OgreViewport_getShadowsEnabled( void* viewport ) { return RB( ( (Viewport*)viewport )->shadowsEnabled ); }
EXPORT void OgreViewport_setShadowsEnabled( void* viewport, B8 value ) { ( (Viewport*)viewport )->shadowsEnabled = value != 0; }

EXPORT void* OgreViewport_getMaterialScheme( void* viewport ) { return OutString( ( (Viewport*)viewport )->materialScheme ); }
EXPORT void OgreViewport_setMaterialScheme( void* viewport, const char* value ) { ( (Viewport*)viewport )->materialScheme = Utf8To16( ToString8( value ) ); }

EXPORT void* OgreViewport_getRenderQueueInvocationSequenceName( void* viewport )
{
	return OutString( ( (Viewport*)viewport )->renderQueueInvocationSequenceName );
}

EXPORT void OgreViewport_setRenderQueueInvocationSequenceName( void* viewport, const char* value )
{
	( (Viewport*)viewport )->renderQueueInvocationSequenceName = Utf8To16( ToString8( value ) );
}
