// Stand-in for the native renderer: the wrapper's own helpers.
#include "common.h"

EXPORT void OgreNativeWrapper_FreeOutString(void* p)
{
	free(p);
}
