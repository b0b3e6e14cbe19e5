// Stand-in for the native renderer: shared helpers of the stand-in's entry points.
#pragma once
#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <string>

#define EXPORT extern "C" __attribute__((visibility("default")))

// Managed strings cross as UTF-16 (LPWStr is 2 bytes a character under Mono).
typedef std::u16string String16;

inline String16 ToString16(const char16_t* s) { return s ? String16(s) : String16(); }

// UTF-16 text as UTF-8 (file names and script text).
inline std::string Utf16To8(const String16& s)
{
	std::string result;
	for (size_t i = 0; i < s.size(); i++)
	{
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < s.size())
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80)
			result += (char)c;
		else if (c < 0x800)
		{
			result += (char)(0xC0 | (c >> 6));
			result += (char)(0x80 | (c & 0x3F));
		}
		else if (c < 0x10000)
		{
			result += (char)(0xE0 | (c >> 12));
			result += (char)(0x80 | ((c >> 6) & 0x3F));
			result += (char)(0x80 | (c & 0x3F));
		}
		else
		{
			result += (char)(0xF0 | (c >> 18));
			result += (char)(0x80 | ((c >> 12) & 0x3F));
			result += (char)(0x80 | ((c >> 6) & 0x3F));
			result += (char)(0x80 | (c & 0x3F));
		}
	}
	return result;
}

// A string handed to managed code: a fresh malloc'ed UTF-16 copy that managed code frees
// through OgreNativeWrapper_FreeOutString.
inline char16_t* OutString(const String16& s)
{
	char16_t* p = (char16_t*)malloc((s.size() + 1) * sizeof(char16_t));
	memcpy(p, s.c_str(), (s.size() + 1) * sizeof(char16_t));
	return p;
}
