// Stand-in for the native renderer: the render queue invocation sequences of the root (named lists
// of queue groups a viewport renders in place of every group), the render system's hardware
// occlusion queries and the render system's device state. The stand-in draws nothing, so a query
// counts no fragments and has its result as soon as it ends.
#include "world.h"

/////////////////////////////////////////////////////////////////////////////////////////////////
// render queue invocation sequences

RenderQueueInvocationSequence* Root::GetRenderQueueInvocationSequence( const String16& name )
{
	for( auto& sequence : renderQueueInvocationSequences )
		if( sequence->name == name )
			return sequence.get();
	return nullptr;
}

EXPORT void* OgreRoot_createRenderQueueInvocationSequence( void* rootPointer, const char* name )
{
	Root* root = (Root*)rootPointer;
	String16 name16 = Utf8To16( ToString8( name ) );
	if( root->GetRenderQueueInvocationSequence( name16 ) )
	{
		root->Log( u"RenderQueueInvocationSequence with the name " + name16 + u" already exists.", 3 );
		return nullptr;
	}
	RenderQueueInvocationSequence* sequence = new RenderQueueInvocationSequence();
	sequence->name = name16;
	root->renderQueueInvocationSequences.emplace_back( sequence );
	return sequence;
}

EXPORT void* OgreRenderQueueInvocationSequence_add( void* sequence, int groupId, const char* invocationName )
{
	RenderQueueInvocation* invocation = new RenderQueueInvocation();
	invocation->groupId = groupId;
	invocation->name = Utf8To16( ToString8( invocationName ) );
	( (RenderQueueInvocationSequence*)sequence )->invocations.emplace_back( invocation );
	return invocation;
}

EXPORT BOOLRET OgreRenderQueueInvocation_getSuppressShadows( void* invocation )
{
	return RB( ( (RenderQueueInvocation*)invocation )->suppressShadows );
}

EXPORT void OgreRenderQueueInvocation_setSuppressShadows( void* invocation, B8 value )
{
	( (RenderQueueInvocation*)invocation )->suppressShadows = value != 0;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// hardware occlusion queries

struct HardwareOcclusionQuery
{
	bool active = false;
	unsigned int fragments = 0;
};

EXPORT void* OgreRenderSystem_createHardwareOcclusionQuery( void* root )
{
	return new HardwareOcclusionQuery();
}

EXPORT void OgreRenderSystem_destroyHardwareOcclusionQuery( void* root, void* query )
{
	delete (HardwareOcclusionQuery*)query;
}

EXPORT void OgreHardwareOcclusionQuery_beginOcclusionQuery( void* query )
{
	( (HardwareOcclusionQuery*)query )->active = true;
	( (HardwareOcclusionQuery*)query )->fragments = 0;
}

EXPORT void OgreHardwareOcclusionQuery_endOcclusionQuery( void* query )
{
	( (HardwareOcclusionQuery*)query )->active = false;
}

// Waits for the result: the query ends first if it is still running.
EXPORT BOOLRET OgreHardwareOcclusionQuery_pullOcclusionQuery( void* queryPointer, uint32_t* fragments )
{
	HardwareOcclusionQuery* query = (HardwareOcclusionQuery*)queryPointer;
	query->active = false;
	*fragments = query->fragments;
	return RB( true );
}

// A query is outstanding from its begin until its end.
EXPORT BOOLRET OgreHardwareOcclusionQuery_isStillOutstanding( void* query )
{
	return RB( ( (HardwareOcclusionQuery*)query )->active );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// device state

void Root::FireRenderSystemEvent( const char16_t* name )
{
	for( RenderSystemListener* listener : std::vector<RenderSystemListener*>( renderSystemListeners ) )
		listener->eventOccurred( name );
}

// The Direct3D device is lost when its window changes between windowed and full screen; the
// OpenGL context is never lost.
void Root::NotifyWindowModeChanged()
{
	if( RenderSystemName().find( "Direct3D" ) == std::string::npos || deviceLost )
		return;
	deviceLost = true;
	Log( u"D3D9 device lost" );
	FireRenderSystemEvent( u"DeviceLost" );
}

EXPORT BOOLRET OgreRenderSystem_isDeviceLost( void* root ) { return RB( ( (Root*)root )->deviceLost ); }
EXPORT BOOLRET OgreRenderSystem_isDeviceLostByTestCooperativeLevel( void* root ) { return RB( ( (Root*)root )->deviceLost ); }

EXPORT BOOLRET OgreRenderSystem_restoreDeviceAfterLost( void* rootPointer )
{
	Root* root = (Root*)rootPointer;
	if( root->deviceLost )
	{
		root->deviceLost = false;
		root->Log( u"D3D9 device restored" );
		root->FireRenderSystemEvent( u"DeviceRestored" );
	}
	return RB( true );
}

// For tests: the scissor test the render system was last given (not an entry point of the native
// renderer).
EXPORT BOOLRET StandIn_RenderSystem_getScissorTest( void* rootPointer, int* left, int* top, int* right, int* bottom )
{
	Root* root = (Root*)rootPointer;
	*left = root->scissorRect[ 0 ];
	*top = root->scissorRect[ 1 ];
	*right = root->scissorRect[ 2 ];
	*bottom = root->scissorRect[ 3 ];
	return RB( root->scissorTest );
}
