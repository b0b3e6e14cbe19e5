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

// A string handed to managed code: a fresh malloc'ed UTF-16 copy that managed code frees
// through OgreNativeWrapper_FreeOutString.
inline char16_t* OutString(const String16& s)
{
	char16_t* p = (char16_t*)malloc((s.size() + 1) * sizeof(char16_t));
	memcpy(p, s.c_str(), (s.size() + 1) * sizeof(char16_t));
	return p;
}
