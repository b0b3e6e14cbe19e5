// Stand-in for the native renderer: the renderables of the GUI renderer. Each one holds the vertex
// data and material that managed code made for a batch, and the renderer's data (the scene node
// of a GUI drawn in the scene). A batch drawn behind the scene or in the scene is queued in the
// current camera's render queue; a screen batch is drawn at once through the render system, over
// the scene, and goes into the queue's record as part of the overlay group. Nothing is drawn; the
// queue keeps the geometry and counts the faces and batches.
#include "world.h"

struct GuiRendererData
{
	SceneNode* sceneNodeFor3dInGameGui;
};

struct GuiRenderable
{
	Root* root;
	GuiRendererData* rendererData; //owned by managed code
	VertexData* vertexData;
	void* material;
	int operationType = 4; //triangle list
	float distanceSquaredOffset = 0;
	bool lightListNeedUpdate = false;

	void Queue( int group )
	{
		Viewport* viewport = root->currentViewport;
		if( !viewport || !viewport->camera || !viewport->camera->creator )
			return;

		//faces as the render system counts them: triangles only
		int vertexCount = vertexData->vertexCount;
		unsigned int triangles = 0;
		if( operationType == 4 ) //triangle list
			triangles = vertexCount / 3;
		else if( operationType == 5 || operationType == 6 ) //strip, fan
			triangles = vertexCount > 2 ? vertexCount - 2 : 0;

		QueuedRenderable queued;
		queued.group = group;
		queued.triangles = triangles;
		queued.batches = 1;
		queued.vertexData = vertexData;
		queued.operationType = operationType;
		SceneNode* node = rendererData ? rendererData->sceneNodeFor3dInGameGui : nullptr;
		if( node )
			queued.transform = node->Transform();
		viewport->camera->creator->Queue( queued );
	}
};

static GuiRenderable* G( void* p ) { return (GuiRenderable*)p; }

EXPORT void* GuiRendererItemRenderable_New( void* root, void* guiRendererData, int guiRendererDataSize, void* vertexData, void* material )
{
	GuiRenderable* renderable = new GuiRenderable();
	renderable->root = (Root*)root;
	renderable->rendererData = guiRendererDataSize >= (int)sizeof( GuiRendererData ) ? (GuiRendererData*)guiRendererData : nullptr;
	renderable->vertexData = (VertexData*)vertexData;
	renderable->material = material;
	return renderable;
}

EXPORT void GuiRendererItemRenderable_Delete( void* renderable )
{
	delete G( renderable );
}

EXPORT void GuiRendererItemRenderable_SetDistanceSquaredOffset( void* renderable, float value )
{
	G( renderable )->distanceSquaredOffset = value;
}

EXPORT void GuiRendererItemRenderable_SetLightListNeedUpdate( void* renderable )
{
	G( renderable )->lightListNeedUpdate = true;
}

EXPORT void GuiRendererItemRenderable_SetRenderOperationType( void* renderable, int type )
{
	G( renderable )->operationType = type;
}

// Queues the renderable for the camera being rendered, if one is.
EXPORT void GuiRendererItemRenderable_addToCurrentRenderQueue( void* renderable, int groupId )
{
	G( renderable )->Queue( groupId );
	G( renderable )->lightListNeedUpdate = false;
}

// Draws the renderable at once on the viewport being rendered.
EXPORT void GuiRendererItemRenderable_RenderSystem_Render( void* renderable, void* viewport, B8 firstItem )
{
	if( G( renderable )->root->currentViewport == (Viewport*)viewport )
		G( renderable )->Queue( 100 /*overlay*/ );
}
