// Stand-in for the native renderer: GPU profile events, the markers that graphics debuggers show
// around parts of a frame. The stand-in draws nothing and opens no marker, so ending one has
// nothing to close.
#include "common.h"

EXPORT void OgreRenderSystem_endProfileEvent( void* /*root*/ )
{
}
