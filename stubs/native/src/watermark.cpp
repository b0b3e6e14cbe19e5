// Stand-in for the native renderer: the watermark mode. The watermark is part of the licence
// check; the stand-in holds no licence and answers the unpaid mode, 0, in which the watermark is
// drawn.
#include "common.h"

EXPORT int32_t OgreNativeWrapper_GetWatermarkMode()
{
	return 0;
}
