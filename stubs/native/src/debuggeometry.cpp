// Stand-in for the native renderer: the renderables of the cameras' debug geometry. Each one
// draws a vertex data (positions and colours) with a material, as a line or triangle list under a
// world transform; queued, it goes onto the render queue of the camera being rendered.
// Also, for tests, a look at what a scene manager queued for the last camera it rendered.
#include "world.h"

struct DebugGeometryRenderable
{
	Root* root;
	VertexData* vertexData;
	void* material;
	int operationType = 4; //triangle list
	Mat4 transform = Mat4::Identity();
	float squaredViewDepth = 0;
};

static DebugGeometryRenderable* R( void* p ) { return (DebugGeometryRenderable*)p; }

EXPORT void* DebugGeometryRenderable_New( void* root, void* vertexData, void* material )
{
	DebugGeometryRenderable* renderable = new DebugGeometryRenderable();
	renderable->root = (Root*)root;
	renderable->vertexData = (VertexData*)vertexData;
	renderable->material = material;
	return renderable;
}

EXPORT void DebugGeometryRenderable_Delete( void* renderable )
{
	delete R( renderable );
}

EXPORT void DebugGeometryRenderable_SetSquaredViewDepth( void* renderable, float value )
{
	R( renderable )->squaredViewDepth = value;
}

EXPORT void DebugGeometryRenderable_SetRenderOperationAndTransform( void* renderable, int operationType, const Mat4* transform )
{
	R( renderable )->operationType = operationType;
	R( renderable )->transform = *transform;
}

// Queues the renderable for the camera being rendered, if one is.
EXPORT void DebugGeometryRenderable_addToCurrentRenderQueue( void* renderablePointer, int groupId )
{
	DebugGeometryRenderable* renderable = R( renderablePointer );
	Viewport* viewport = renderable->root->currentViewport;
	if( !viewport || !viewport->camera || !viewport->camera->creator )
		return;

	int vertexCount = renderable->vertexData->vertexCount;
	unsigned int triangles = 0;
	if( renderable->operationType == 4 ) //triangle list
		triangles = vertexCount / 3;
	else if( renderable->operationType == 5 || renderable->operationType == 6 ) //strip, fan
		triangles = vertexCount > 2 ? vertexCount - 2 : 0;

	QueuedRenderable queued;
	queued.group = groupId;
	queued.triangles = triangles;
	queued.batches = 1;
	queued.vertexData = renderable->vertexData;
	queued.operationType = renderable->operationType;
	queued.transform = renderable->transform;
	viewport->camera->creator->Queue( queued );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// for tests

EXPORT int StandIn_RenderQueue_getCount( void* sceneManager )
{
	return (int)( (SceneManager*)sceneManager )->renderQueue.size();
}

// The queue group, operation type and world transform (16 floats, row-major) of a queued object,
// and the bytes of its vertices in buffer 0, at most verticesSize of them. Returns the vertex
// count, or -1 for an object queued without its own geometry or past the end.
EXPORT int StandIn_RenderQueue_getItem( void* sceneManager, int index, int* group, int* operationType, Mat4* transform,
	void* vertices, int verticesSize )
{
	auto& queue = ( (SceneManager*)sceneManager )->renderQueue;
	if( index < 0 || index >= (int)queue.size() )
		return -1;
	const QueuedRenderable& queued = queue[ index ];
	*group = queued.group;
	*operationType = queued.operationType;
	*transform = queued.transform;
	VertexData* vertexData = queued.vertexData;
	if( !vertexData )
		return -1;
	auto it = vertexData->binding.bindings.find( 0 );
	if( it != vertexData->binding.bindings.end() )
	{
		const HardwareBuffer& buffer = *it->second;
		size_t start = (size_t)vertexData->vertexStart * buffer.vertexSize;
		size_t size = std::min( (size_t)vertexData->vertexCount * buffer.vertexSize, (size_t)std::max( verticesSize, 0 ) );
		size = std::min( size, buffer.data.size() > start ? buffer.data.size() - start : 0 );
		memcpy( vertices, buffer.data.data() + start, size );
	}
	return vertexData->vertexCount;
}
