// Stand-in for the native renderer: particle systems, their emitters, affectors and billboard
// renderer, the particle system templates that particle scripts define and the script parser.
// Nothing is simulated: a system keeps what is set and what its template gave it, and has no
// particles. Every parameter of a system, emitter, affector and renderer is also reached by name as
// text (the string interface), which is what scripts set and what saving a system reads.
#include "world.h"
#include <cstdio>
#include <sstream>

/////////////////////////////////////////////////////////////////////////////////////////////////
// text values of parameters

static std::string Trim( const std::string& s )
{
	size_t begin = s.find_first_not_of( " \t\r\n" );
	if( begin == std::string::npos )
		return std::string();
	size_t end = s.find_last_not_of( " \t\r\n" );
	return s.substr( begin, end - begin + 1 );
}

// The shortest text that reads back as the same float.
static std::string FloatText( float value )
{
	char buffer[ 32 ];
	for( int precision = 6; precision <= 9; precision++ )
	{
		snprintf( buffer, sizeof( buffer ), "%.*g", precision, value );
		if( strtof( buffer, nullptr ) == value )
			break;
	}
	return buffer;
}

// Reads count numbers separated by spaces; false if there are fewer or something else.
static bool ReadFloats( const std::string& text, float* values, int count, int required )
{
	std::istringstream stream( text );
	int read = 0;
	std::string word;
	while( stream >> word )
	{
		if( read == count )
			return false;
		char* end;
		values[ read ] = strtof( word.c_str(), &end );
		if( *end != 0 || end == word.c_str() )
			return false;
		read++;
	}
	return read >= required;
}

static std::string FloatsText( const float* values, int count )
{
	std::string result;
	for( int n = 0; n < count; n++ )
		result += ( n ? " " : "" ) + FloatText( values[ n ] );
	return result;
}

static bool ReadFloat( const std::string& text, float& value ) { return ReadFloats( text, &value, 1, 1 ); }
static bool ReadVec3( const std::string& text, Vec3& value ) { return ReadFloats( text, &value.x, 3, 3 ); }
static std::string Vec3Text( const Vec3& v ) { return FloatsText( &v.x, 3 ); }

// A colour reads from three or four numbers; alpha is 1 when left out.
static bool ReadColour( const std::string& text, Colour& value )
{
	Colour c = { 0, 0, 0, 1 };
	if( !ReadFloats( text, &c.r, 4, 3 ) )
		return false;
	value = c;
	return true;
}

static std::string ColourText( const Colour& c ) { return FloatsText( &c.r, 4 ); }

static bool ReadBool( const std::string& text, bool& value )
{
	std::string t = Trim( text );
	if( t == "true" || t == "yes" || t == "1" )
		value = true;
	else if( t == "false" || t == "no" || t == "0" )
		value = false;
	else
		return false;
	return true;
}

static std::string BoolText( bool value ) { return value ? "true" : "false"; }

// An enum parameter: the value is the index of its name.
static bool ReadName( const std::string& text, const std::vector<std::string>& names, int& value )
{
	auto it = std::find( names.begin(), names.end(), Trim( text ) );
	if( it == names.end() )
		return false;
	value = (int)( it - names.begin() );
	return true;
}

static std::string NameText( const std::vector<std::string>& names, int value )
{
	return value >= 0 && value < (int)names.size() ? names[ value ] : std::string();
}

const float pi = 3.14159265358979f;

// A named parameter of an object of type T, read and written as text.
template<class T> struct Param
{
	const char* name;
	std::string ( *get )( const T& );
	bool ( *set )( T&, const std::string& );
};

template<class T> struct ParamObject : StringInterface
{
	virtual const std::vector<Param<T>>& Params() const = 0;

	std::vector<std::string> ParameterNames() const override
	{
		std::vector<std::string> names;
		for( const Param<T>& param : Params() )
			names.push_back( param.name );
		return names;
	}

	bool GetParameter( const std::string& name, std::string& value ) const override
	{
		for( const Param<T>& param : Params() )
			if( name == param.name )
			{
				value = param.get( static_cast<const T&>( *this ) );
				return true;
			}
		return false;
	}

	bool SetParameter( const std::string& name, const std::string& value ) override
	{
		for( const Param<T>& param : Params() )
			if( name == param.name )
				return param.set( static_cast<T&>( *this ), value );
		return false;
	}
};

/////////////////////////////////////////////////////////////////////////////////////////////////
// emitters

struct ParticleEmitter : ParamObject<ParticleEmitter>
{
	std::string type;
	bool enabled = true;
	Vec3 position = { 0, 0, 0 };
	Vec3 direction = { 1, 0, 0 };
	float angle = 0; //radians
	float velocity[ 2 ] = { 1, 1 };
	float emissionRate = 10;
	float timeToLive[ 2 ] = { 5, 5 };
	Colour colourStart = { 1, 1, 1, 1 }, colourEnd = { 1, 1, 1, 1 };
	float duration[ 2 ] = { 0, 0 };
	float repeatDelay[ 2 ] = { 0, 0 };
	//area emitters (all but Point)
	Vec3 size = { 100, 100, 100 };
	//hollow ellipsoid (x, y, z) and ring (x, y)
	Vec3 innerSize = { 0.5f, 0.5f, 0.5f };

	explicit ParticleEmitter( const std::string& type ) : type( type )
	{
		//area emitters point up their z axis
		if( type != "Point" )
			direction = { 0, 0, 1 };
	}

	static bool IsType( const std::string& type )
	{
		for( const char* name : { "Point", "Box", "Cylinder", "Ellipsoid", "HollowEllipsoid", "Ring" } )
			if( type == name )
				return true;
		return false;
	}

	const std::vector<Param<ParticleEmitter>>& Params() const override;
};

typedef ParticleEmitter PE;

// A range parameter (velocity, time_to_live, duration, repeat_delay) is set as one value or by
// its minimum and maximum.
#define RANGE_PARAMS( name, field ) \
	{ name, []( const PE& e ) { return FloatText( e.field[ 0 ] ); }, \
		[]( PE& e, const std::string& v ) { float f; if( !ReadFloat( v, f ) ) return false; e.field[ 0 ] = e.field[ 1 ] = f; return true; } }, \
	{ name "_min", []( const PE& e ) { return FloatText( e.field[ 0 ] ); }, \
		[]( PE& e, const std::string& v ) { return ReadFloat( v, e.field[ 0 ] ); } }, \
	{ name "_max", []( const PE& e ) { return FloatText( e.field[ 1 ] ); }, \
		[]( PE& e, const std::string& v ) { return ReadFloat( v, e.field[ 1 ] ); } }

static const std::vector<Param<PE>> emitterParams = {
	{ "angle", []( const PE& e ) { return FloatText( e.angle * 180 / pi ); },
		[]( PE& e, const std::string& v ) { float f; if( !ReadFloat( v, f ) ) return false; e.angle = f * pi / 180; return true; } },
	{ "colour", []( const PE& e ) { return ColourText( e.colourStart ); },
		[]( PE& e, const std::string& v ) { if( !ReadColour( v, e.colourStart ) ) return false; e.colourEnd = e.colourStart; return true; } },
	{ "colour_range_start", []( const PE& e ) { return ColourText( e.colourStart ); },
		[]( PE& e, const std::string& v ) { return ReadColour( v, e.colourStart ); } },
	{ "colour_range_end", []( const PE& e ) { return ColourText( e.colourEnd ); },
		[]( PE& e, const std::string& v ) { return ReadColour( v, e.colourEnd ); } },
	{ "direction", []( const PE& e ) { return Vec3Text( e.direction ); },
		[]( PE& e, const std::string& v ) { return ReadVec3( v, e.direction ); } },
	{ "emission_rate", []( const PE& e ) { return FloatText( e.emissionRate ); },
		[]( PE& e, const std::string& v ) { return ReadFloat( v, e.emissionRate ); } },
	{ "position", []( const PE& e ) { return Vec3Text( e.position ); },
		[]( PE& e, const std::string& v ) { return ReadVec3( v, e.position ); } },
	RANGE_PARAMS( "velocity", velocity ),
	RANGE_PARAMS( "time_to_live", timeToLive ),
	RANGE_PARAMS( "duration", duration ),
	RANGE_PARAMS( "repeat_delay", repeatDelay ),
};

#define SIZE_PARAM( name, field ) \
	{ name, []( const PE& e ) { return FloatText( e.field ); }, []( PE& e, const std::string& v ) { return ReadFloat( v, e.field ); } }

static const std::vector<Param<PE>> areaParams = { SIZE_PARAM( "width", size.x ), SIZE_PARAM( "height", size.y ), SIZE_PARAM( "depth", size.z ) };
static const std::vector<Param<PE>> hollowParams = { SIZE_PARAM( "inner_width", innerSize.x ), SIZE_PARAM( "inner_height", innerSize.y ),
	SIZE_PARAM( "inner_depth", innerSize.z ) };
static const std::vector<Param<PE>> ringParams = { SIZE_PARAM( "inner_width", innerSize.x ), SIZE_PARAM( "inner_height", innerSize.y ) };

template<class T> static std::vector<T> Join( std::vector<T> a, const std::vector<T>& b )
{
	a.insert( a.end(), b.begin(), b.end() );
	return a;
}

const std::vector<Param<PE>>& ParticleEmitter::Params() const
{
	static const std::vector<Param<PE>> area = Join( emitterParams, areaParams );
	static const std::vector<Param<PE>> hollow = Join( area, hollowParams );
	static const std::vector<Param<PE>> ring = Join( area, ringParams );
	if( type == "Point" )
		return emitterParams;
	if( type == "HollowEllipsoid" )
		return hollow;
	if( type == "Ring" )
		return ring;
	return area;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// affectors

struct ParticleAffector : ParamObject<ParticleAffector>
{
	std::string type;
	//LinearForce
	Vec3 forceVector = { 0, -100, 0 };
	int forceApplication = 1; //add
	//ColourFader (adjust1), ColourFader2 (adjust1, adjust2): red, green, blue, alpha per second
	Vec4 adjust1 = { 0, 0, 0, 0 }, adjust2 = { 0, 0, 0, 0 };
	float stateChange = 1;
	//ColourInterpolator
	Colour colourAdjust[ 6 ];
	float timeAdjust[ 6 ];
	//Scaler
	float scaleAdjust = 0;
	//Rotator (radians)
	float rotationSpeedStart = 0, rotationSpeedEnd = 0, rotationStart = 0, rotationEnd = 0;
	//DirectionRandomiser
	float randomness = 1, scope = 1;
	bool keepVelocity = false;
	//DeflectorPlane
	Vec3 planePoint = { 0, 0, 0 }, planeNormal = { 0, 1, 0 };
	float bounce = 1;

	explicit ParticleAffector( const std::string& type ) : type( type )
	{
		for( int n = 0; n < 6; n++ )
		{
			colourAdjust[ n ] = { 0.5f, 0.5f, 0.5f, 0 };
			timeAdjust[ n ] = 1;
		}
	}

	static bool IsType( const std::string& type )
	{
		for( const char* name : { "LinearForce", "ColourFader", "ColourFader2", "ColourInterpolator", "Scaler", "Rotator",
			"DirectionRandomiser", "DeflectorPlane" } )
			if( type == name )
				return true;
		return false;
	}

	const std::vector<Param<ParticleAffector>>& Params() const override;
};

typedef ParticleAffector PA;

#define FLOAT_PARAM( name, field ) \
	{ name, []( const PA& a ) { return FloatText( a.field ); }, []( PA& a, const std::string& v ) { return ReadFloat( v, a.field ); } }
#define VEC3_PARAM( name, field ) \
	{ name, []( const PA& a ) { return Vec3Text( a.field ); }, []( PA& a, const std::string& v ) { return ReadVec3( v, a.field ); } }
#define DEGREE_PARAM( name, field ) \
	{ name, []( const PA& a ) { return FloatText( a.field * 180 / pi ); }, \
		[]( PA& a, const std::string& v ) { float f; if( !ReadFloat( v, f ) ) return false; a.field = f * pi / 180; return true; } }
#define INTERPOLATOR_PARAMS( n ) \
	{ "colour" #n, []( const PA& a ) { return ColourText( a.colourAdjust[ n ] ); }, \
		[]( PA& a, const std::string& v ) { return ReadColour( v, a.colourAdjust[ n ] ); } }, \
	FLOAT_PARAM( "time" #n, timeAdjust[ n ] )

static const std::vector<std::string> forceApplicationNames = { "average", "add" };

const std::vector<Param<PA>>& ParticleAffector::Params() const
{
	static const std::map<std::string, std::vector<Param<PA>>> params = {
		{ "LinearForce", {
			VEC3_PARAM( "force_vector", forceVector ),
			{ "force_application", []( const PA& a ) { return NameText( forceApplicationNames, a.forceApplication ); },
				[]( PA& a, const std::string& v ) { return ReadName( v, forceApplicationNames, a.forceApplication ); } } } },
		{ "ColourFader", {
			FLOAT_PARAM( "red", adjust1.x ), FLOAT_PARAM( "green", adjust1.y ), FLOAT_PARAM( "blue", adjust1.z ), FLOAT_PARAM( "alpha", adjust1.w ) } },
		{ "ColourFader2", {
			FLOAT_PARAM( "red1", adjust1.x ), FLOAT_PARAM( "green1", adjust1.y ), FLOAT_PARAM( "blue1", adjust1.z ), FLOAT_PARAM( "alpha1", adjust1.w ),
			FLOAT_PARAM( "red2", adjust2.x ), FLOAT_PARAM( "green2", adjust2.y ), FLOAT_PARAM( "blue2", adjust2.z ), FLOAT_PARAM( "alpha2", adjust2.w ),
			FLOAT_PARAM( "state_change", stateChange ) } },
		{ "ColourInterpolator", {
			INTERPOLATOR_PARAMS( 0 ), INTERPOLATOR_PARAMS( 1 ), INTERPOLATOR_PARAMS( 2 ),
			INTERPOLATOR_PARAMS( 3 ), INTERPOLATOR_PARAMS( 4 ), INTERPOLATOR_PARAMS( 5 ) } },
		{ "Scaler", { FLOAT_PARAM( "rate", scaleAdjust ) } },
		{ "Rotator", {
			DEGREE_PARAM( "rotation_speed_range_start", rotationSpeedStart ), DEGREE_PARAM( "rotation_speed_range_end", rotationSpeedEnd ),
			DEGREE_PARAM( "rotation_range_start", rotationStart ), DEGREE_PARAM( "rotation_range_end", rotationEnd ) } },
		{ "DirectionRandomiser", {
			FLOAT_PARAM( "randomness", randomness ), FLOAT_PARAM( "scope", scope ),
			{ "keep_velocity", []( const PA& a ) { return BoolText( a.keepVelocity ); },
				[]( PA& a, const std::string& v ) { return ReadBool( v, a.keepVelocity ); } } } },
		{ "DeflectorPlane", {
			VEC3_PARAM( "plane_point", planePoint ), VEC3_PARAM( "plane_normal", planeNormal ), FLOAT_PARAM( "bounce", bounce ) } },
	};
	return params.at( type );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// the billboard renderer of particle systems

struct BillboardParticleRenderer : ParamObject<BillboardParticleRenderer>
{
	int billboardType = 0; //point
	int billboardOrigin = 4; //center
	int billboardRotationType = 1; //texcoord
	Vec3 commonDirection = { 0, 0, 1 };
	Vec3 commonUpVector = { 0, 1, 0 };
	bool pointRendering = false;
	bool accurateFacing = false;

	const std::vector<Param<BillboardParticleRenderer>>& Params() const override;
};

typedef BillboardParticleRenderer BR;

static const std::vector<std::string> billboardTypeNames = { "point", "oriented_common", "oriented_self", "perpendicular_common",
	"perpendicular_self" };
static const std::vector<std::string> billboardOriginNames = { "top_left", "top_center", "top_right", "center_left", "center",
	"center_right", "bottom_left", "bottom_center", "bottom_right" };
static const std::vector<std::string> billboardRotationNames = { "vertex", "texcoord" };

#define NAME_PARAM( name, field, names ) \
	{ name, []( const BR& r ) { return NameText( names, r.field ); }, []( BR& r, const std::string& v ) { return ReadName( v, names, r.field ); } }
#define BR_VEC3_PARAM( name, field ) \
	{ name, []( const BR& r ) { return Vec3Text( r.field ); }, []( BR& r, const std::string& v ) { return ReadVec3( v, r.field ); } }
#define BR_BOOL_PARAM( name, field ) \
	{ name, []( const BR& r ) { return BoolText( r.field ); }, []( BR& r, const std::string& v ) { return ReadBool( v, r.field ); } }

const std::vector<Param<BR>>& BillboardParticleRenderer::Params() const
{
	static const std::vector<Param<BR>> params = {
		NAME_PARAM( "billboard_type", billboardType, billboardTypeNames ),
		NAME_PARAM( "billboard_origin", billboardOrigin, billboardOriginNames ),
		NAME_PARAM( "billboard_rotation_type", billboardRotationType, billboardRotationNames ),
		BR_VEC3_PARAM( "common_direction", commonDirection ),
		BR_VEC3_PARAM( "common_up_vector", commonUpVector ),
		BR_BOOL_PARAM( "point_rendering", pointRendering ),
		BR_BOOL_PARAM( "accurate_facing", accurateFacing ),
	};
	return params;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// particle systems

// A list of emitters or affectors in their order. The system owns each one it created until it is
// removed; clearing the list and pushing them back only orders them.
template<class T> struct OwnedList
{
	std::vector<T*> items;
	std::vector<std::unique_ptr<T>> owned;

	T* Add( T* item )
	{
		owned.emplace_back( item );
		items.push_back( item );
		return item;
	}

	void Remove( int index )
	{
		if( index < 0 || index >= (int)items.size() )
			return;
		T* item = items[ index ];
		items.erase( items.begin() + index );
		owned.erase( std::remove_if( owned.begin(), owned.end(), [&]( const std::unique_ptr<T>& p ) { return p.get() == item; } ), owned.end() );
	}

	void PushBack( T* item )
	{
		for( const std::unique_ptr<T>& p : owned )
			if( p.get() == item )
				items.push_back( item );
	}

	void CopyFrom( const OwnedList& other )
	{
		items.clear();
		owned.clear();
		for( T* item : other.items )
			Add( new T( *item ) );
	}
};

struct ParticleSystem : MovableObject, ParamObject<ParticleSystem>
{
	String16 origin; //the script a template came from
	int quota = 100;
	bool automaticQuota = true;
	String16 materialName = u"White";
	Vec2 defaultDimensions = { 1, 1 };
	float speedFactor = 1;
	bool cullIndividually = false;
	bool sorted = false;
	bool localSpace = false;
	bool updateWhenNotInView = false;
	OwnedList<ParticleEmitter> emitters;
	OwnedList<ParticleAffector> affectors;
	BillboardParticleRenderer renderer;

	ParticleSystem() : MovableObject( MovableObject::Other ) {}

	// A system made from a template: the template's values, emitters, affectors and renderer.
	void CopyFrom( const ParticleSystem& t )
	{
		quota = t.quota;
		automaticQuota = t.automaticQuota;
		materialName = t.materialName;
		defaultDimensions = t.defaultDimensions;
		speedFactor = t.speedFactor;
		cullIndividually = t.cullIndividually;
		sorted = t.sorted;
		localSpace = t.localSpace;
		updateWhenNotInView = t.updateWhenNotInView;
		emitters.CopyFrom( t.emitters );
		affectors.CopyFrom( t.affectors );
		renderer = t.renderer;
	}

	const std::vector<Param<ParticleSystem>>& Params() const override;

	//an attribute of a script: the system's own parameter, else its renderer's
	bool SetAttribute( const std::string& name, const std::string& value )
	{
		return SetParameter( name, value ) || renderer.SetParameter( name, value );
	}
};

typedef ParticleSystem PS;

const std::vector<Param<PS>>& ParticleSystem::Params() const
{
	static const std::vector<Param<PS>> params = {
		{ "quota", []( const PS& s ) { return std::to_string( s.quota ); },
			[]( PS& s, const std::string& v ) { float f; if( !ReadFloat( v, f ) ) return false; s.quota = (int)f; return true; } },
		{ "material", []( const PS& s ) { return Utf16To8( s.materialName ); },
			[]( PS& s, const std::string& v ) { s.materialName = Utf8To16( Trim( v ) ); return true; } },
		{ "particle_width", []( const PS& s ) { return FloatText( s.defaultDimensions.x ); },
			[]( PS& s, const std::string& v ) { return ReadFloat( v, s.defaultDimensions.x ); } },
		{ "particle_height", []( const PS& s ) { return FloatText( s.defaultDimensions.y ); },
			[]( PS& s, const std::string& v ) { return ReadFloat( v, s.defaultDimensions.y ); } },
		{ "cull_each", []( const PS& s ) { return BoolText( s.cullIndividually ); },
			[]( PS& s, const std::string& v ) { return ReadBool( v, s.cullIndividually ); } },
		//only billboard renderers exist
		{ "renderer", []( const PS& s ) { return std::string( "billboard" ); },
			[]( PS& s, const std::string& v ) { return Trim( v ) == "billboard"; } },
		{ "sorted", []( const PS& s ) { return BoolText( s.sorted ); },
			[]( PS& s, const std::string& v ) { return ReadBool( v, s.sorted ); } },
		{ "local_space", []( const PS& s ) { return BoolText( s.localSpace ); },
			[]( PS& s, const std::string& v ) { return ReadBool( v, s.localSpace ); } },
	};
	return params;
}

static ParticleSystem* P( void* p ) { return static_cast<ParticleSystem*>( (MovableObject*)p ); }
static void* Handle( ParticleSystem* system ) { return static_cast<MovableObject*>( system ); }
static ParticleEmitter* E( void* p ) { return (ParticleEmitter*)p; }
static ParticleAffector* A( void* p ) { return (ParticleAffector*)p; }
static BillboardParticleRenderer* R( void* p ) { return (BillboardParticleRenderer*)p; }

/////////////////////////////////////////////////////////////////////////////////////////////////
// the script parser
//
// A script holds particle system templates, one thing a line ("//" starts a comment line):
//
//   Name                       (or "particle_system Name")
//   {
//       attribute value        (of the system or of its renderer)
//       emitter Type
//       {
//           attribute value
//       }
//       affector Type
//       {
//           attribute value
//       }
//   }

struct ScriptParser
{
	std::vector<std::string> lines;
	size_t next = 0; //index of the next line to read
	std::string error;

	explicit ScriptParser( const std::string& text )
	{
		std::istringstream stream( text );
		std::string line;
		while( std::getline( stream, line ) )
			lines.push_back( Trim( line ) );
	}

	//the next line that is not empty or a comment; false at the end
	bool Next( std::string& line )
	{
		while( next < lines.size() )
		{
			line = lines[ next++ ];
			if( !line.empty() && line.compare( 0, 2, "//" ) != 0 )
				return true;
		}
		return false;
	}

	bool Fail( const std::string& message )
	{
		error = "line " + std::to_string( next ) + ": " + message;
		return false;
	}

	bool ExpectOpenBrace()
	{
		std::string line;
		if( !Next( line ) )
			return Fail( "unexpected end of file, \"{\" expected" );
		if( line != "{" )
			return Fail( "\"{\" expected instead of \"" + line + "\"" );
		return true;
	}

	static void Split( const std::string& line, std::string& word, std::string& rest )
	{
		size_t space = line.find_first_of( " \t" );
		word = line.substr( 0, space );
		rest = space == std::string::npos ? std::string() : Trim( line.substr( space ) );
	}

	//the attributes of an emitter or affector, up to its closing brace
	template<class T> bool ParseBlock( T* object, const std::string& kind )
	{
		std::string line;
		while( Next( line ) )
		{
			if( line == "}" )
				return true;
			if( line == "{" )
				return Fail( "unexpected \"{\" in " + kind + " " + object->type );
			std::string name, value;
			Split( line, name, value );
			if( !object->SetParameter( name, value ) )
				return Fail( "bad attribute \"" + line + "\" of " + kind + " " + object->type );
		}
		return Fail( "unexpected end of file in " + kind + " " + object->type );
	}

	//the body of a system, after its opening brace
	bool ParseSystem( ParticleSystem* system )
	{
		std::string line;
		while( Next( line ) )
		{
			if( line == "}" )
				return true;
			if( line == "{" )
				return Fail( "unexpected \"{\"" );
			std::string word, rest;
			Split( line, word, rest );
			if( word == "emitter" )
			{
				if( !ParticleEmitter::IsType( rest ) )
					return Fail( "unknown emitter type \"" + rest + "\"" );
				if( !ExpectOpenBrace() || !ParseBlock( system->emitters.Add( new ParticleEmitter( rest ) ), "emitter" ) )
					return false;
			}
			else if( word == "affector" )
			{
				if( !ParticleAffector::IsType( rest ) )
					return Fail( "unknown affector type \"" + rest + "\"" );
				if( !ExpectOpenBrace() || !ParseBlock( system->affectors.Add( new ParticleAffector( rest ) ), "affector" ) )
					return false;
			}
			else if( !system->SetAttribute( word, rest ) )
				return Fail( "bad attribute \"" + line + "\"" );
		}
		return Fail( "unexpected end of file in particle system " + Utf16To8( system->name ) );
	}

	//skips to the end of a system whose body starts at the line
	void SkipSystem( size_t bodyStart )
	{
		int depth = 1;
		next = bodyStart;
		std::string line;
		while( depth > 0 && Next( line ) )
		{
			if( line == "{" )
				depth++;
			else if( line == "}" )
				depth--;
		}
	}

	// Parses every template of the script into the root's templates. A template with an error is
	// left out; the first error is kept.
	void Parse( Root* root, const String16& fileName )
	{
		std::string firstError;
		std::string line;
		while( Next( line ) )
		{
			error.clear();
			std::string name = line;
			if( name.compare( 0, 16, "particle_system " ) == 0 )
				name = Trim( name.substr( 16 ) );
			if( name == "{" || name == "}" )
				Fail( "particle system name expected instead of \"" + name + "\"" );
			else if( ExpectOpenBrace() )
			{
				size_t bodyStart = next;
				ParticleSystem* system = new ParticleSystem();
				system->name = Utf8To16( name );
				system->origin = fileName;
				if( !ParseSystem( system ) )
				{
					delete system;
					SkipSystem( bodyStart );
				}
				else if( root->particleTemplates.count( system->name ) )
				{
					delete system;
					Fail( "a particle system template named \"" + name + "\" already exists" );
				}
				else
					root->particleTemplates[ system->name ] = std::shared_ptr<MovableObject>( system );
			}
			if( firstError.empty() )
				firstError = error;
		}
		error = firstError;
	}
};

EXPORT BOOLRET OgreParticleSystemManager_parseScript( void* rootPointer, const char16_t* fileName, const uint8_t* data, int size,
	void** error )
{
	Root* root = (Root*)rootPointer;
	std::string text( (const char*)data, size > 0 ? size : 0 );
	if( text.compare( 0, 3, "\xEF\xBB\xBF" ) == 0 )
		text = text.substr( 3 );
	ScriptParser parser( text );
	parser.Parse( root, ToString16( fileName ) );
	SetError( error, Utf8To16( parser.error ) );
	if( !parser.error.empty() )
		root->Log( u"Error in particle script " + ToString16( fileName ) + u": " + Utf8To16( parser.error ), 3 );
	return RB( parser.error.empty() );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// templates

static ParticleSystem* FindTemplate( Root* root, const String16& name )
{
	auto it = root->particleTemplates.find( name );
	return it != root->particleTemplates.end() ? static_cast<ParticleSystem*>( it->second.get() ) : nullptr;
}

EXPORT void* OgreParticleSystemManager_getTemplate( void* root, const char16_t* name )
{
	ParticleSystem* system = FindTemplate( (Root*)root, ToString16( name ) );
	return system ? Handle( system ) : nullptr;
}

EXPORT void OgreParticleSystemManager_getTemplates( void* root, void ( *callback )( void* system ) )
{
	std::vector<ParticleSystem*> templates;
	for( auto& pair : ( (Root*)root )->particleTemplates )
		templates.push_back( static_cast<ParticleSystem*>( pair.second.get() ) );
	for( ParticleSystem* system : templates )
		callback( Handle( system ) );
}

EXPORT void OgreParticleSystemManager_removeTemplate( void* rootPointer, const char16_t* name, B8 deleteTemplate, void** error )
{
	Root* root = (Root*)rootPointer;
	auto it = root->particleTemplates.find( ToString16( name ) );
	if( it == root->particleTemplates.end() )
	{
		SetError( error, u"Cannot find particle system template to remove: " + ToString16( name ) );
		return;
	}
	//a template that is not deleted stays alive with the systems that hold it; none do here
	root->particleTemplates.erase( it );
	SetError( error, String16() );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// systems in a scene

static unsigned int particleSystemCounter = 0;

EXPORT void* MyOgreSceneManager_createParticleSystem( void* sceneManagerPointer, const char16_t* templateName )
{
	SceneManager* sceneManager = (SceneManager*)sceneManagerPointer;
	ParticleSystem* t = FindTemplate( sceneManager->root, ToString16( templateName ) );
	if( !t )
	{
		sceneManager->root->Log( u"Cannot find required template '" + ToString16( templateName ) + u"'", 3 );
		return nullptr;
	}
	ParticleSystem* system = new ParticleSystem();
	system->CopyFrom( *t );
	system->creator = sceneManager;
	system->name = u"ParticleSystem" + Utf8To16( std::to_string( particleSystemCounter++ ) );
	sceneManager->objects.push_back( system );
	return Handle( system );
}

EXPORT void MyOgreSceneManager_destroyParticleSystem( void* sceneManagerPointer, void* system )
{
	auto& objects = ( (SceneManager*)sceneManagerPointer )->objects;
	auto it = std::find( objects.begin(), objects.end(), (MovableObject*)system );
	if( it == objects.end() )
		return;
	objects.erase( it );
	delete P( system );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// the string interface

static StringInterface* SI( void* p ) { return (StringInterface*)p; }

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
	return RB( SI( object )->SetParameter( ToString8( name ), Utf16To8( ToString16( value ) ) ) );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// particle system

EXPORT void* OgreParticleSystem_castToStringInterface( void* system ) { return static_cast<StringInterface*>( P( system ) ); }
EXPORT void* OgreParticleSystem_castToMovableObject( void* system ) { return system; }
EXPORT void* OgreParticleSystem_getOrigin( void* system ) { return OutString( P( system )->origin ); }
EXPORT float OgreParticleSystem_getSpeedFactor( void* system ) { return P( system )->speedFactor; }
EXPORT void OgreParticleSystem_setSpeedFactor( void* system, float value ) { P( system )->speedFactor = value; }
//nothing is simulated
EXPORT int OgreParticleSystem_getNumParticles( void* system ) { return 0; }

EXPORT int OgreParticleSystem_getNumEmitters( void* system ) { return (int)P( system )->emitters.items.size(); }

EXPORT void* OgreParticleSystem_getEmitter( void* system, int index )
{
	auto& items = P( system )->emitters.items;
	return index >= 0 && index < (int)items.size() ? items[ index ] : nullptr;
}

EXPORT void* OgreParticleSystem_addEmitter( void* system, const char* type )
{
	if( !ParticleEmitter::IsType( ToString8( type ) ) )
		return nullptr;
	return P( system )->emitters.Add( new ParticleEmitter( ToString8( type ) ) );
}

EXPORT void OgreParticleSystem_removeEmitter( void* system, int index ) { P( system )->emitters.Remove( index ); }
EXPORT void OgreParticleSystem_emitters_clear( void* system ) { P( system )->emitters.items.clear(); }
EXPORT void OgreParticleSystem_emitters_push_back( void* system, void* emitter ) { P( system )->emitters.PushBack( E( emitter ) ); }

EXPORT int OgreParticleSystem_getNumAffectors( void* system ) { return (int)P( system )->affectors.items.size(); }

EXPORT void* OgreParticleSystem_getAffector( void* system, int index )
{
	auto& items = P( system )->affectors.items;
	return index >= 0 && index < (int)items.size() ? items[ index ] : nullptr;
}

EXPORT void* OgreParticleSystem_addAffector( void* system, const char* type )
{
	if( !ParticleAffector::IsType( ToString8( type ) ) )
		return nullptr;
	return P( system )->affectors.Add( new ParticleAffector( ToString8( type ) ) );
}

EXPORT void OgreParticleSystem_removeAffector( void* system, int index ) { P( system )->affectors.Remove( index ); }
EXPORT void OgreParticleSystem_affectors_clear( void* system ) { P( system )->affectors.items.clear(); }
EXPORT void OgreParticleSystem_affectors_push_back( void* system, void* affector ) { P( system )->affectors.PushBack( A( affector ) ); }

EXPORT int OgreParticleSystem_getParticleQuota( void* system ) { return P( system )->quota; }
EXPORT void OgreParticleSystem_setParticleQuotaWithUpdating( void* system, int value ) { P( system )->quota = value; }
EXPORT BOOLRET OgreParticleSystem_getAutomaticQuota( void* system ) { return RB( P( system )->automaticQuota ); }
EXPORT void OgreParticleSystem_setAutomaticQuota( void* system, B8 value ) { P( system )->automaticQuota = value != 0; }
EXPORT void* OgreParticleSystem_getMaterialName( void* system ) { return OutString( P( system )->materialName ); }
EXPORT void OgreParticleSystem_setMaterialName( void* system, const char16_t* name ) { P( system )->materialName = ToString16( name ); }
EXPORT void OgreParticleSystem_getDefaultDimensions( void* system, Vec2* value ) { *value = P( system )->defaultDimensions; }
EXPORT void OgreParticleSystem_setDefaultDimensions( void* system, const Vec2* value ) { P( system )->defaultDimensions = *value; }
EXPORT BOOLRET OgreParticleSystem_getCullIndividually( void* system ) { return RB( P( system )->cullIndividually ); }
EXPORT void OgreParticleSystem_setCullIndividually( void* system, B8 value ) { P( system )->cullIndividually = value != 0; }
EXPORT BOOLRET OgreParticleSystem_getSortingEnabled( void* system ) { return RB( P( system )->sorted ); }
EXPORT void OgreParticleSystem_setSortingEnabled( void* system, B8 value ) { P( system )->sorted = value != 0; }
EXPORT BOOLRET OgreParticleSystem_getKeepParticlesInLocalSpace( void* system ) { return RB( P( system )->localSpace ); }
EXPORT void OgreParticleSystem_setKeepParticlesInLocalSpace( void* system, B8 value ) { P( system )->localSpace = value != 0; }
EXPORT void* OgreParticleSystem_getRenderer( void* system ) { return &P( system )->renderer; }
EXPORT BOOLRET OgreParticleSystem_getUpdateWhenItNotInView( void* system ) { return RB( P( system )->updateWhenNotInView ); }
EXPORT void OgreParticleSystem_setUpdateWhenItNotInView( void* system, B8 value ) { P( system )->updateWhenNotInView = value != 0; }

/////////////////////////////////////////////////////////////////////////////////////////////////
// emitter

EXPORT void* OgreParticleEmitter_castToStringInterface( void* emitter ) { return static_cast<StringInterface*>( E( emitter ) ); }
EXPORT void* OgreParticleEmitter_getType( void* emitter ) { return OutString( Utf8To16( E( emitter )->type ) ); }
EXPORT BOOLRET OgreParticleEmitter_getEnabled( void* emitter ) { return RB( E( emitter )->enabled ); }
EXPORT void OgreParticleEmitter_setEnabled( void* emitter, B8 value ) { E( emitter )->enabled = value != 0; }
EXPORT void* OgreParticleEmitter_getPosition( void* emitter ) { return &E( emitter )->position; }
EXPORT void OgreParticleEmitter_setPosition( void* emitter, const Vec3* value ) { E( emitter )->position = *value; }
EXPORT void* OgreParticleEmitter_getDirection( void* emitter ) { return &E( emitter )->direction; }
EXPORT void OgreParticleEmitter_setDirection( void* emitter, const Vec3* value ) { E( emitter )->direction = *value; }
EXPORT float OgreParticleEmitter_getAngle( void* emitter ) { return E( emitter )->angle; }
EXPORT void OgreParticleEmitter_setAngle( void* emitter, float value ) { E( emitter )->angle = value; }
EXPORT float OgreParticleEmitter_getEmissionRate( void* emitter ) { return E( emitter )->emissionRate; }
EXPORT void OgreParticleEmitter_setEmissionRate( void* emitter, float value ) { E( emitter )->emissionRate = value; }
//emitters are not simulated, so none waits to repeat
EXPORT float OgreParticleEmitter_getRepeatDelayRemain( void* emitter ) { return 0; }

#define EMITTER_RANGE( Name, field ) \
	EXPORT void OgreParticleEmitter_get##Name( void* emitter, float* range ) { memcpy( range, E( emitter )->field, sizeof( float ) * 2 ); } \
	EXPORT void OgreParticleEmitter_set##Name( void* emitter, const float* range ) { memcpy( E( emitter )->field, range, sizeof( float ) * 2 ); }

EMITTER_RANGE( ParticleVelocity, velocity )
EMITTER_RANGE( TimeToLive, timeToLive )
EMITTER_RANGE( Duration, duration )
EMITTER_RANGE( RepeatDelay, repeatDelay )

EXPORT void OgreParticleEmitter_getColourRange( void* emitter, Colour* start, Colour* end )
{
	*start = E( emitter )->colourStart;
	*end = E( emitter )->colourEnd;
}

EXPORT void OgreParticleEmitter_setColourRange( void* emitter, const Colour* start, const Colour* end )
{
	E( emitter )->colourStart = *start;
	E( emitter )->colourEnd = *end;
}

EXPORT void* OgreAreaEmitter_castFromParticleEmitter( void* emitter ) { return emitter; }
EXPORT void OgreAreaEmitter_getSize( void* emitter, Vec3* value ) { *value = E( emitter )->size; }
EXPORT void OgreAreaEmitter_setSize( void* emitter, const Vec3* value ) { E( emitter )->size = *value; }
EXPORT void* OgreHollowEllipsoidEmitter_castFromParticleEmitter( void* emitter ) { return emitter; }
EXPORT void OgreHollowEllipsoidEmitter_getInnerSize( void* emitter, Vec3* value ) { *value = E( emitter )->innerSize; }
EXPORT void OgreHollowEllipsoidEmitter_setInnerSize( void* emitter, const Vec3* value ) { E( emitter )->innerSize = *value; }
EXPORT void* OgreRingEmitter_castFromParticleEmitter( void* emitter ) { return emitter; }
EXPORT void OgreRingEmitter_getInnerSize( void* emitter, Vec2* value ) { *value = { E( emitter )->innerSize.x, E( emitter )->innerSize.y }; }

EXPORT void OgreRingEmitter_setInnerSize( void* emitter, const Vec2* value )
{
	E( emitter )->innerSize.x = value->x;
	E( emitter )->innerSize.y = value->y;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// affectors

EXPORT void* OgreParticleAffector_castToStringInterface( void* affector ) { return static_cast<StringInterface*>( A( affector ) ); }
EXPORT void* OgreParticleAffector_getType( void* affector ) { return OutString( Utf8To16( A( affector )->type ) ); }

EXPORT void* OgreLinearForceAffector_castFromParticleAffector( void* affector ) { return affector; }
EXPORT int OgreLinearForceAffector_getForceApplication( void* affector ) { return A( affector )->forceApplication; }
EXPORT void OgreLinearForceAffector_setForceApplication( void* affector, int value ) { A( affector )->forceApplication = value; }
EXPORT void OgreLinearForceAffector_getForceVector( void* affector, Vec3* value ) { *value = A( affector )->forceVector; }
EXPORT void OgreLinearForceAffector_setForceVector( void* affector, const Vec3* value ) { A( affector )->forceVector = *value; }

EXPORT void* OgreColourFaderAffector_castFromParticleAffector( void* affector ) { return affector; }
EXPORT void OgreColourFaderAffector_getAdjust( void* affector, Vec4* value ) { *value = A( affector )->adjust1; }
EXPORT void OgreColourFaderAffector_setAdjust( void* affector, const Vec4* value ) { A( affector )->adjust1 = *value; }

EXPORT void* OgreColourFaderAffector2_castFromParticleAffector( void* affector ) { return affector; }
EXPORT void OgreColourFaderAffector2_getAdjust1( void* affector, Vec4* value ) { *value = A( affector )->adjust1; }
EXPORT void OgreColourFaderAffector2_setAdjust1( void* affector, const Vec4* value ) { A( affector )->adjust1 = *value; }
EXPORT void OgreColourFaderAffector2_getAdjust2( void* affector, Vec4* value ) { *value = A( affector )->adjust2; }
EXPORT void OgreColourFaderAffector2_setAdjust2( void* affector, const Vec4* value ) { A( affector )->adjust2 = *value; }

static int AdjustIndex( int index ) { return std::min( std::max( index, 0 ), 5 ); }

EXPORT void* OgreColourInterpolatorAffector_castFromParticleAffector( void* affector ) { return affector; }
EXPORT void OgreColourInterpolatorAffector_getColourAdjust( void* affector, int index, Colour* value ) { *value = A( affector )->colourAdjust[ AdjustIndex( index ) ]; }
EXPORT void OgreColourInterpolatorAffector_setColourAdjust( void* affector, int index, const Colour* value ) { A( affector )->colourAdjust[ AdjustIndex( index ) ] = *value; }
EXPORT float OgreColourInterpolatorAffector_getTimeAdjust( void* affector, int index ) { return A( affector )->timeAdjust[ AdjustIndex( index ) ]; }
EXPORT void OgreColourInterpolatorAffector_setTimeAdjust( void* affector, int index, float value ) { A( affector )->timeAdjust[ AdjustIndex( index ) ] = value; }

EXPORT void* OgreScaleAffector_castFromParticleAffector( void* affector ) { return affector; }
EXPORT float OgreScaleAffector_getAdjust( void* affector ) { return A( affector )->scaleAdjust; }
EXPORT void OgreScaleAffector_setAdjust( void* affector, float value ) { A( affector )->scaleAdjust = value; }

EXPORT void* OgreRotationAffector_castFromParticleAffector( void* affector ) { return affector; }
EXPORT float OgreRotationAffector_getRotationSpeedRangeStart( void* affector ) { return A( affector )->rotationSpeedStart; }
EXPORT void OgreRotationAffector_setRotationSpeedRangeStart( void* affector, float value ) { A( affector )->rotationSpeedStart = value; }
EXPORT float OgreRotationAffector_getRotationSpeedRangeEnd( void* affector ) { return A( affector )->rotationSpeedEnd; }
EXPORT void OgreRotationAffector_setRotationSpeedRangeEnd( void* affector, float value ) { A( affector )->rotationSpeedEnd = value; }
EXPORT float OgreRotationAffector_getRotationRangeStart( void* affector ) { return A( affector )->rotationStart; }
EXPORT void OgreRotationAffector_setRotationRangeStart( void* affector, float value ) { A( affector )->rotationStart = value; }
EXPORT float OgreRotationAffector_getRotationRangeEnd( void* affector ) { return A( affector )->rotationEnd; }
EXPORT void OgreRotationAffector_setRotationRangeEnd( void* affector, float value ) { A( affector )->rotationEnd = value; }

EXPORT void* OgreDirectionRandomiserAffector_castFromParticleAffector( void* affector ) { return affector; }
EXPORT float OgreDirectionRandomiserAffector_getRandomness( void* affector ) { return A( affector )->randomness; }
EXPORT void OgreDirectionRandomiserAffector_setRandomness( void* affector, float value ) { A( affector )->randomness = value; }
EXPORT float OgreDirectionRandomiserAffector_getScope( void* affector ) { return A( affector )->scope; }
EXPORT void OgreDirectionRandomiserAffector_setScope( void* affector, float value ) { A( affector )->scope = value; }
EXPORT BOOLRET OgreDirectionRandomiserAffector_getKeepVelocity( void* affector ) { return RB( A( affector )->keepVelocity ); }
EXPORT void OgreDirectionRandomiserAffector_setKeepVelocity( void* affector, B8 value ) { A( affector )->keepVelocity = value != 0; }

EXPORT void* OgreDeflectorPlaneAffector_castFromParticleAffector( void* affector ) { return affector; }
EXPORT void OgreDeflectorPlaneAffector_getPlanePoint( void* affector, Vec3* value ) { *value = A( affector )->planePoint; }
EXPORT void OgreDeflectorPlaneAffector_setPlanePoint( void* affector, const Vec3* value ) { A( affector )->planePoint = *value; }
EXPORT void OgreDeflectorPlaneAffector_getPlaneNormal( void* affector, Vec3* value ) { *value = A( affector )->planeNormal; }
EXPORT void OgreDeflectorPlaneAffector_setPlaneNormal( void* affector, const Vec3* value ) { A( affector )->planeNormal = *value; }
EXPORT float OgreDeflectorPlaneAffector_getBounce( void* affector ) { return A( affector )->bounce; }
EXPORT void OgreDeflectorPlaneAffector_setBounce( void* affector, float value ) { A( affector )->bounce = value; }

/////////////////////////////////////////////////////////////////////////////////////////////////
// renderer

EXPORT void* OgreParticleSystemRenderer_castToStringInterface( void* renderer ) { return static_cast<StringInterface*>( R( renderer ) ); }
EXPORT void* OgreParticleSystemRenderer_getType( void* renderer ) { return OutString( u"billboard" ); }

EXPORT void* OgreBillboardParticleRenderer_castFromParticleSystemRenderer( void* renderer ) { return renderer; }
EXPORT BOOLRET OgreBillboardParticleRenderer_getUseAccurateFacing( void* renderer ) { return RB( R( renderer )->accurateFacing ); }
EXPORT void OgreBillboardParticleRenderer_setUseAccurateFacing( void* renderer, B8 value ) { R( renderer )->accurateFacing = value != 0; }
EXPORT int OgreBillboardParticleRenderer_getBillboardType( void* renderer ) { return R( renderer )->billboardType; }
EXPORT void OgreBillboardParticleRenderer_setBillboardType( void* renderer, int value ) { R( renderer )->billboardType = value; }
EXPORT int OgreBillboardParticleRenderer_getBillboardOrigin( void* renderer ) { return R( renderer )->billboardOrigin; }
EXPORT void OgreBillboardParticleRenderer_setBillboardOrigin( void* renderer, int value ) { R( renderer )->billboardOrigin = value; }
EXPORT int OgreBillboardParticleRenderer_getBillboardRotationType( void* renderer ) { return R( renderer )->billboardRotationType; }
EXPORT void OgreBillboardParticleRenderer_setBillboardRotationType( void* renderer, int value ) { R( renderer )->billboardRotationType = value; }
EXPORT void* OgreBillboardParticleRenderer_getCommonDirection( void* renderer ) { return &R( renderer )->commonDirection; }
EXPORT void OgreBillboardParticleRenderer_setCommonDirection( void* renderer, const Vec3* value ) { R( renderer )->commonDirection = *value; }
EXPORT void* OgreBillboardParticleRenderer_getCommonUpVector( void* renderer ) { return &R( renderer )->commonUpVector; }
EXPORT void OgreBillboardParticleRenderer_setCommonUpVector( void* renderer, const Vec3* value ) { R( renderer )->commonUpVector = *value; }
EXPORT BOOLRET OgreBillboardParticleRenderer_isPointRenderingEnabled( void* renderer ) { return RB( R( renderer )->pointRendering ); }
EXPORT void OgreBillboardParticleRenderer_setPointRenderingEnabled( void* renderer, B8 value ) { R( renderer )->pointRendering = value != 0; }
