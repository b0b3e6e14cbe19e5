// Stand-in for the native renderer: YUV to RGB conversion of video frames.
// Planar Y, U and V (BT.601, video range); the U and V planes are uvWidth x uvHeight and
// sampled over the yWidth x yHeight picture. The destination is 32 bits a pixel, A8R8G8B8
// (bytes B, G, R, A in memory), destBufferSizeX pixels a row.
#include "common.h"

static inline uint8_t Clamp(int v)
{
	return v < 0 ? 0 : (v > 255 ? 255 : (uint8_t)v);
}

EXPORT void YUVToRGBConverter_Convert(int yWidth, int yHeight, int yStride, int uvWidth, int uvHeight,
	int uvStride, const uint8_t* ySrc, const uint8_t* uSrc, const uint8_t* vSrc, int destBufferSizeX,
	uint8_t* destBuffer)
{
	for (int y = 0; y < yHeight; y++)
	{
		const uint8_t* yRow = ySrc + y * yStride;
		int uvY = y * uvHeight / yHeight;
		const uint8_t* uRow = uSrc + uvY * uvStride;
		const uint8_t* vRow = vSrc + uvY * uvStride;
		uint8_t* dest = destBuffer + y * destBufferSizeX * 4;
		for (int x = 0; x < yWidth; x++)
		{
			int uvX = x * uvWidth / yWidth;
			int c = 298 * (yRow[x] - 16);
			int d = uRow[uvX] - 128;
			int e = vRow[uvX] - 128;
			dest[x * 4 + 0] = Clamp((c + 516 * d + 128) >> 8);
			dest[x * 4 + 1] = Clamp((c - 100 * d - 208 * e + 128) >> 8);
			dest[x * 4 + 2] = Clamp((c + 409 * e + 128) >> 8);
			dest[x * 4 + 3] = 255;
		}
	}
}
