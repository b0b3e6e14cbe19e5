// Stand-in for the native renderer: the string interface, through which managed code reads and
// writes the parameters of an object by name as text (here the GPU programs' entry point, target,
// profiles, defines and compile arguments). Names cross as UTF-8, values as UTF-16.
#include "world.h"

static StringInterface* SI( void* p ) { return (StringInterface*)p; }

static std::string Narrow( const String16& s )
{
	std::string r;
	for( char16_t c : s )
	{
		if( c < 0x80 )
			r += (char)c;
		else if( c < 0x800 )
			r += { (char)( 0xc0 | ( c >> 6 ) ), (char)( 0x80 | ( c & 0x3f ) ) };
		else
			r += { (char)( 0xe0 | ( c >> 12 ) ), (char)( 0x80 | ( ( c >> 6 ) & 0x3f ) ), (char)( 0x80 | ( c & 0x3f ) ) };
	}
	return r;
}

EXPORT int OgreStringInterface_getParameterCount( void* object )
{
	return (int)SI( object )->ParameterNames().size();
}

EXPORT void* OgreStringInterface_getParameterName( void* object, int index )
{
	std::vector<std::string> names = SI( object )->ParameterNames();
	if( index < 0 || index >= (int)names.size() )
		return nullptr;
	return OutString( Utf8To16( names[ index ] ) );
}

EXPORT void* OgreStringInterface_getParameter( void* object, const char* name )
{
	std::string value;
	if( !SI( object )->GetParameter( ToString8( name ), value ) )
		return OutString( String16() );
	return OutString( Utf8To16( value ) );
}

EXPORT BOOLRET OgreStringInterface_setParameter( void* object, const char* name, const char16_t* value )
{
	return RB( SI( object )->SetParameter( ToString8( name ), Narrow( ToString16( value ) ) ) );
}
