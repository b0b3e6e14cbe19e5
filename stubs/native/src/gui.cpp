// Stand-in for the native renderer: the renderables of the GUI renderer. Each one holds the vertex
// data and material that managed code made for a batch, and the renderer's data (the scene node
// of a GUI drawn in the scene). A batch drawn behind the scene or in the scene is queued in the
// current camera's render queue; a screen batch is drawn at once through the render system. Nothing
// is drawn: both count their faces and one batch, as the native render system counts what it draws.
#include "world.h"

struct GuiRenderable
{
	Root* root;
	void* rendererData; //GuiRendererData, owned by managed code
	VertexData* vertexData;
	void* material;
	int operationType = 4; //triangle list
	float distanceSquaredOffset = 0;
	bool lightListNeedUpdate = false;

	// The faces of the vertices, counted as the render system counts them per operation type.
	unsigned int Faces() const
	{
		unsigned int count = vertexData ? (unsigned int)vertexData->vertexCount : 0;
		switch( operationType )
		{
		case 1: return count; //point list
		case 2: return count / 2; //line list
		case 3: return count > 0 ? count - 1 : 0; //line strip
		case 4: return count / 3; //triangle list
		default: return count > 2 ? count - 2 : 0; //triangle strip, fan
		}
	}
};

static GuiRenderable* G( void* p ) { return (GuiRenderable*)p; }

// The scene manager of the viewport being rendered.
static SceneManager* CurrentSceneManager( Root* root )
{
	Viewport* viewport = root->currentViewport;
	return viewport && viewport->camera ? viewport->camera->creator : nullptr;
}

EXPORT void* GuiRendererItemRenderable_New( void* root, void* guiRendererData, int guiRendererDataSize, void* vertexData, void* material )
{
	GuiRenderable* renderable = new GuiRenderable();
	renderable->root = (Root*)root;
	renderable->rendererData = guiRendererData;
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

EXPORT void GuiRendererItemRenderable_addToCurrentRenderQueue( void* renderablePointer, int groupId )
{
	GuiRenderable* renderable = G( renderablePointer );
	SceneManager* sceneManager = CurrentSceneManager( renderable->root );
	if( sceneManager )
		sceneManager->Queue( groupId, renderable->Faces(), 1 );
	renderable->lightListNeedUpdate = false;
}

EXPORT void GuiRendererItemRenderable_RenderSystem_Render( void* renderablePointer, void* viewport, B8 firstItem )
{
	GuiRenderable* renderable = G( renderablePointer );
	SceneManager* sceneManager = CurrentSceneManager( renderable->root );
	if( sceneManager && sceneManager->currentViewport == (Viewport*)viewport )
	{
		sceneManager->renderedTriangles += renderable->Faces();
		sceneManager->renderedBatches++;
	}
}
