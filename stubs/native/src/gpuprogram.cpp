// Stand-in for the native renderer: the GPU program and high-level GPU program managers, their
// programs and the programs' parameters. "Compiling" a high-level program keeps its source as the
// compiled program: it fails when the source has no function of the program's entry point, and the
// constants the program defines are the names declared "uniform" in it. Before compiling, the
// shader cache hooks are asked for the program; a program compiled from source is handed to them.
#include "world.h"

static std::string Narrow( const String16& s )
{
	std::string r;
	for( size_t i = 0; i < s.size(); i++ )
	{
		uint32_t c = s[ i ];
		if( c >= 0xd800 && c < 0xdc00 && i + 1 < s.size() )
			c = 0x10000 + ( ( c - 0xd800 ) << 10 ) + ( s[ ++i ] - 0xdc00 );
		if( c < 0x80 )
			r += (char)c;
		else if( c < 0x800 )
			r += { (char)( 0xc0 | ( c >> 6 ) ), (char)( 0x80 | ( c & 0x3f ) ) };
		else if( c < 0x10000 )
			r += { (char)( 0xe0 | ( c >> 12 ) ), (char)( 0x80 | ( ( c >> 6 ) & 0x3f ) ), (char)( 0x80 | ( c & 0x3f ) ) };
		else
			r += { (char)( 0xf0 | ( c >> 18 ) ), (char)( 0x80 | ( ( c >> 12 ) & 0x3f ) ), (char)( 0x80 | ( ( c >> 6 ) & 0x3f ) ),
				(char)( 0x80 | ( c & 0x3f ) ) };
	}
	return r;
}

static bool IsIdentifierChar( char c )
{
	return isalnum( (unsigned char)c ) || c == '_';
}

// Whether the source has a function of that name: the name as a word, followed by "(".
static bool HasFunction( const std::string& source, const std::string& name )
{
	if( name.empty() )
		return false;
	for( size_t at = source.find( name ); at != std::string::npos; at = source.find( name, at + 1 ) )
	{
		if( at > 0 && IsIdentifierChar( source[ at - 1 ] ) )
			continue;
		size_t end = at + name.size();
		while( end < source.size() && isspace( (unsigned char)source[ end ] ) )
			end++;
		if( end < source.size() && source[ end ] == '(' )
			return true;
	}
	return false;
}

// The names declared "uniform <type> <name>", in order.
static std::vector<std::string> UniformNames( const std::string& source )
{
	std::vector<std::string> names;
	const std::string keyword = "uniform";
	for( size_t at = source.find( keyword ); at != std::string::npos; at = source.find( keyword, at + 1 ) )
	{
		size_t end = at + keyword.size();
		if( ( at > 0 && IsIdentifierChar( source[ at - 1 ] ) ) || end >= source.size() || IsIdentifierChar( source[ end ] ) )
			continue;
		//skip the type, then read the name
		size_t i = end;
		for( int word = 0; word < 2; word++ )
		{
			while( i < source.size() && isspace( (unsigned char)source[ i ] ) )
				i++;
			size_t start = i;
			while( i < source.size() && IsIdentifierChar( source[ i ] ) )
				i++;
			if( word == 1 && i > start )
			{
				std::string name = source.substr( start, i - start );
				if( std::find( names.begin(), names.end(), name ) == names.end() )
					names.push_back( name );
			}
		}
	}
	return names;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// program

GpuProgramPtr CreateGpuProgram( Root* root, const String16& name, const String16& language, int type )
{
	auto program = std::make_shared<GpuProgram>();
	program->root = root;
	program->name = name;
	program->language = language;
	program->type = type;
	program->defaultParameters->root = root;
	//the parameters each language takes, by default empty but for the entry point
	if( language == u"hlsl" )
		program->parameters = { { "entry_point", "main" }, { "target", "" }, { "preprocessor_defines", "" } };
	else if( language == u"cg" )
		program->parameters = { { "entry_point", "main" }, { "profiles", "" }, { "compile_arguments", "" } };
	else if( language == u"glsl" )
		program->parameters = { { "preprocessor_defines", "" } };
	return program;
}

std::string GpuProgram::Parameter( const std::string& name ) const
{
	std::string value;
	GetParameter( name, value );
	return value;
}

std::vector<std::string> GpuProgram::ParameterNames() const
{
	std::vector<std::string> names;
	for( auto& parameter : parameters )
		names.push_back( parameter.first );
	return names;
}

bool GpuProgram::GetParameter( const std::string& name, std::string& value ) const
{
	for( auto& parameter : parameters )
		if( parameter.first == name )
		{
			value = parameter.second;
			return true;
		}
	return false;
}

bool GpuProgram::SetParameter( const std::string& name, const std::string& value )
{
	for( auto& parameter : parameters )
		if( parameter.first == name )
		{
			parameter.second = value;
			return true;
		}
	return false;
}

typedef void ( *GetCompiledFn )( const char16_t* source, const char16_t* target, const char16_t* preprocessorDefines,
	const char16_t* entryPoint, void** data, int* dataSize );
typedef void ( *AddCompiledFn )( const char16_t* source, const char16_t* target, const char16_t* preprocessorDefines,
	const char16_t* entryPoint, const void* data, int dataSize );

bool GpuProgram::Load()
{
	if( loaded )
		return !compileError;
	loaded = true;
	compileError = false;
	loadedFromShaderCache = false;
	if( !HighLevel() )
		return true;

	//a program declared with a source file reads it now
	if( source.empty() && !sourceFile.empty() )
	{
		std::vector<uint8_t> file;
		if( !root->ReadResource( sourceFile, file ) )
		{
			compileError = true;
			root->Log( u"Cannot locate resource " + sourceFile + u"." );
			return false;
		}
		source = Utf8To16( std::string( file.begin(), file.end() ) );
	}

	std::string entryPoint = language == u"glsl" ? std::string( "main" ) : Parameter( "entry_point" );
	std::string target = Parameter( "target" );
	if( target.empty() )
		target = Parameter( "profiles" );
	std::string defines = Parameter( "preprocessor_defines" );
	if( defines.empty() )
		defines = Parameter( "compile_arguments" );
	String16 target16 = Utf8To16( target ), defines16 = Utf8To16( defines ), entryPoint16 = Utf8To16( entryPoint );

	std::string compiled;
	void* data = nullptr;
	int dataSize = 0;
	if( root->gpuProgramCallbacks.getCompiled )
		( (GetCompiledFn)root->gpuProgramCallbacks.getCompiled )( source.c_str(), target16.c_str(), defines16.c_str(),
			entryPoint16.c_str(), &data, &dataSize );
	if( data )
	{
		compiled.assign( (const char*)data, dataSize > 0 ? dataSize : 0 );
		free( data );
		loadedFromShaderCache = true;
	}
	else
	{
		std::string text = Narrow( source );
		if( !HasFunction( text, entryPoint ) )
		{
			static const std::map<String16, String16> compilers = { { u"hlsl", u"D3D9HLSLProgram" }, { u"cg", u"CgProgram" } };
			auto compiler = compilers.find( language );
			compileError = true;
			root->Log( u"Unable to compile program " + name + u": entry point \"" + entryPoint16 + u"\" not found in " +
				( compiler != compilers.end() ? compiler->second : String16( u"GLSLProgram" ) ) + u"::loadFromSource" );
			return false;
		}
		compiled = text;
		if( root->gpuProgramCallbacks.addCompiled )
			( (AddCompiledFn)root->gpuProgramCallbacks.addCompiled )( source.c_str(), target16.c_str(), defines16.c_str(),
				entryPoint16.c_str(), compiled.data(), (int)compiled.size() );
	}
	*defaultParameters->constantNames = UniformNames( compiled );
	return true;
}

GpuProgramParametersPtr GpuProgram::CreateParameters()
{
	Load();
	return std::make_shared<GpuProgramParameters>( *defaultParameters );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// managers

static void* Hold( const GpuProgramPtr& program )
{
	return program ? new GpuProgramHolder{ program } : nullptr;
}

EXPORT void* OgreHighLevelGpuProgramManager_createProgram( void* rootPointer, const char16_t* name, const char16_t* language,
	int type, void** error )
{
	Root* root = (Root*)rootPointer;
	String16 programName = ToString16( name );
	if( root->gpuPrograms.count( programName ) )
	{
		SetError( error, u"Resource with the name " + programName + u" already exists." );
		return nullptr;
	}
	GpuProgramPtr program = CreateGpuProgram( root, programName, ToString16( language ), type );
	root->gpuPrograms[ programName ] = program;
	SetError( error, String16() );
	return Hold( program );
}

// Finds a program of either manager; isHighLevel tells which manager holds it.
EXPORT void OgreGpuProgramManager_getByName( void* root, const char16_t* name, void** program, B8* isHighLevel, void** error )
{
	auto& programs = ( (Root*)root )->gpuPrograms;
	auto it = programs.find( ToString16( name ) );
	*program = it != programs.end() ? Hold( it->second ) : nullptr;
	*isHighLevel = it != programs.end() && it->second->HighLevel();
	SetError( error, String16() );
}

static void Unload( void* root, const char16_t* name, bool highLevel )
{
	auto& programs = ( (Root*)root )->gpuPrograms;
	auto it = programs.find( ToString16( name ) );
	if( it != programs.end() && it->second->HighLevel() == highLevel )
		it->second->loaded = false;
}

static void Remove( void* root, const char16_t* name, bool highLevel )
{
	auto& programs = ( (Root*)root )->gpuPrograms;
	auto it = programs.find( ToString16( name ) );
	if( it != programs.end() && it->second->HighLevel() == highLevel )
		programs.erase( it );
}

static void ListPrograms( void* root, void ( *callback )( const char16_t* name ), bool highLevel )
{
	std::vector<String16> names;
	for( auto& item : ( (Root*)root )->gpuPrograms )
		if( !item.first.empty() && item.second->HighLevel() == highLevel )
			names.push_back( item.first );
	for( const String16& name : names )
		callback( name.c_str() );
}

EXPORT void OgreGpuProgramManager_unload( void* root, const char16_t* name ) { Unload( root, name, false ); }
EXPORT void OgreGpuProgramManager_remove( void* root, const char16_t* name ) { Remove( root, name, false ); }
EXPORT void OgreHighLevelGpuProgramManager_unload( void* root, const char16_t* name ) { Unload( root, name, true ); }
EXPORT void OgreHighLevelGpuProgramManager_remove( void* root, const char16_t* name ) { Remove( root, name, true ); }

EXPORT void OgreGpuProgramManager_getProgramsNotEmptyNameAndNotManuallyLoaded( void* root, void ( *callback )( const char16_t* name ) )
{
	ListPrograms( root, callback, false );
}

EXPORT void OgreHighLevelGpuProgramManager_getProgramsNotEmptyNameAndNotManuallyLoaded( void* root,
	void ( *callback )( const char16_t* name ) )
{
	ListPrograms( root, callback, true );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// program handle

static GpuProgram* G( void* holder ) { return ( (GpuProgramHolder*)holder )->program.get(); }

EXPORT void* OgreGpuProgramPtr_castToStringInterface( void* holder ) { return static_cast<StringInterface*>( G( holder ) ); }
EXPORT void OgreGpuProgramPtr_Delete( void* holder ) { delete (GpuProgramHolder*)holder; }
EXPORT void* OgreGpuProgramPtr_getName( void* holder ) { return OutString( G( holder )->name ); }
EXPORT void* OgreGpuProgramPtr_getOrigin( void* holder ) { return OutString( G( holder )->origin ); }
EXPORT void* OgreGpuProgramPtr_getSource( void* holder ) { return OutString( G( holder )->source ); }
EXPORT void OgreGpuProgramPtr_setSource( void* holder, const char16_t* source ) { G( holder )->source = ToString16( source ); }
EXPORT void* OgreGpuProgramPtr_getSourceFile( void* holder ) { return OutString( G( holder )->sourceFile ); }
EXPORT void OgreGpuProgramPtr_setSourceFile( void* holder, const char16_t* fileName ) { G( holder )->sourceFile = ToString16( fileName ); }
EXPORT void* OgreGpuProgramPtr_getSyntaxCode( void* holder ) { return OutString( G( holder )->syntaxCode ); }
EXPORT void OgreGpuProgramPtr_setSyntaxCode( void* holder, const char16_t* syntax ) { G( holder )->syntaxCode = ToString16( syntax ); }

// Loads the program if it is not loaded. A compile error is kept by the program (hasCompileError)
// and logged; it is no failure of the touch.
EXPORT BOOLRET OgreGpuProgramPtr_touch( void* holder )
{
	G( holder )->Load();
	return RB( true );
}

EXPORT void* OgreGpuProgramPtr_getLanguage( void* holder ) { return OutString( G( holder )->language ); }
EXPORT int OgreGpuProgramPtr_getType( void* holder ) { return G( holder )->type; }
EXPORT void OgreGpuProgramPtr_setType( void* holder, int type ) { G( holder )->type = type; }
EXPORT BOOLRET OgreGpuProgramPtr_hasCompileError( void* holder ) { return RB( G( holder )->compileError ); }
EXPORT BOOLRET OgreGpuProgramPtr_hasLoadedFromShaderCache( void* holder ) { return RB( G( holder )->loadedFromShaderCache ); }

EXPORT void* OgreGpuProgramPtr_getDefaultParameters( void* holder )
{
	G( holder )->Load();
	return new GpuProgramParametersHolder{ G( holder )->defaultParameters };
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// parameters

static GpuProgramParameters& A( void* holder ) { return *( (GpuProgramParametersHolder*)holder )->parameters; }

EXPORT void OgreGpuProgramParametersSharedPtr_Delete( void* holder ) { delete (GpuProgramParametersHolder*)holder; }

EXPORT void OgreGpuProgramParametersSharedPtr_setNamedConstantFloat( void* holder, const char* name, float value )
{
	SetNamedConstant( A( holder ), ToString8( name ), &value, 1 );
}

EXPORT void OgreGpuProgramParametersSharedPtr_setNamedConstantVec3( void* holder, const char* name, const Vec3* value )
{
	SetNamedConstant( A( holder ), ToString8( name ), &value->x, 3 );
}

EXPORT void OgreGpuProgramParametersSharedPtr_setNamedConstantVec4( void* holder, const char* name, const Vec4* value )
{
	SetNamedConstant( A( holder ), ToString8( name ), &value->x, 4 );
}

EXPORT void OgreGpuProgramParametersSharedPtr_setNamedConstantMatrix4( void* holder, const char* name, const float* value )
{
	SetNamedConstant( A( holder ), ToString8( name ), value, 16 );
}

// count elements of multiple floats each
EXPORT void OgreGpuProgramParametersSharedPtr_setNamedConstantFloatArray( void* holder, const char* name, const float* values,
	int count, int multiple )
{
	SetNamedConstant( A( holder ), ToString8( name ), values, count * multiple );
}

static void SetAutoConstant( GpuProgramParameters& parameters, const std::string& name, int type, float extra )
{
	const std::vector<std::string>& names = *parameters.constantNames;
	if( std::find( names.begin(), names.end(), name ) == names.end() )
	{
		if( !parameters.ignoreMissingParams && parameters.root )
			parameters.root->Log( u"Parameter called " + Utf8To16( name ) + u" does not exist.", 3 );
		return;
	}
	parameters.values.erase( name );
	parameters.autoConstants[ name ] = { type, extra };
}

EXPORT void OgreGpuProgramParametersSharedPtr_setNamedAutoConstant( void* holder, const char* name, int type, int extraInfo )
{
	SetAutoConstant( A( holder ), ToString8( name ), type, (float)extraInfo );
}

EXPORT void OgreGpuProgramParametersSharedPtr_setNamedAutoConstantReal( void* holder, const char* name, int type, float extraInfo )
{
	SetAutoConstant( A( holder ), ToString8( name ), type, extraInfo );
}

EXPORT BOOLRET OgreGpuProgramParametersSharedPtr_isConstantDefined( void* holder, const char* name )
{
	const std::vector<std::string>& names = *A( holder ).constantNames;
	return RB( std::find( names.begin(), names.end(), ToString8( name ) ) != names.end() );
}

EXPORT void OgreGpuProgramParametersSharedPtr_setIgnoreMissingParams( void* holder, B8 ignore )
{
	A( holder ).ignoreMissingParams = ignore != 0;
}

EXPORT int OgreGpuProgramParametersSharedPtr_getNamedConstantCount( void* holder ) { return (int)A( holder ).constantNames->size(); }

// Writes a fresh string for each constant name into the array.
EXPORT void OgreGpuProgramParametersSharedPtr_getNamedConstantNames( void* holder, void** names )
{
	const std::vector<std::string>& constantNames = *A( holder ).constantNames;
	for( size_t i = 0; i < constantNames.size(); i++ )
		names[ i ] = OutString( Utf8To16( constantNames[ i ] ) );
}
