// Stand-in for the native renderer: the material manager, materials and techniques, copies of
// passes, and the parser of material scripts. A script gives materials (with their techniques,
// passes, texture units and the attributes the managed side reads) and the vertex and fragment
// programs it declares.
#include "world.h"

static String16 IndexName( size_t index )
{
	return Utf8To16( std::to_string( index ) );
}

TextureUnitState* Pass::AddTextureUnitState()
{
	auto unit = std::make_shared<TextureUnitState>();
	//an unnamed unit is named by its index, and that name is its alias
	unit->name = IndexName( textureUnitStates.size() );
	unit->textureNameAlias = unit->name;
	textureUnitStates.push_back( unit );
	return unit.get();
}

bool Pass::IsTransparent() const
{
	//transparent when the colour already drawn is taken into account
	return !( destBlendFactor == 1 && sourceBlendFactor != 2 && sourceBlendFactor != 4 && sourceBlendFactor != 6 &&
		sourceBlendFactor != 8 );
}

static std::shared_ptr<GpuProgramUsage> CloneUsage( const std::shared_ptr<GpuProgramUsage>& usage )
{
	if( !usage )
		return nullptr;
	auto copy = std::make_shared<GpuProgramUsage>( *usage );
	copy->parameters = std::make_shared<GpuProgramParameters>( *usage->parameters );
	return copy;
}

std::shared_ptr<Pass> Pass::Clone() const
{
	auto copy = std::make_shared<Pass>( *this );
	for( auto& unit : copy->textureUnitStates )
		unit = std::make_shared<TextureUnitState>( *unit );
	copy->vertexProgram = CloneUsage( vertexProgram );
	copy->fragmentProgram = CloneUsage( fragmentProgram );
	copy->renderObjectPassEventCounter = 0;
	return copy;
}

std::shared_ptr<Material> CloneMaterial( const Material& source, const String16& name )
{
	auto copy = std::make_shared<Material>( source );
	copy->name = name;
	for( auto& technique : copy->techniques )
	{
		technique = std::make_shared<Technique>( *technique );
		for( auto& pass : technique->passes )
			pass = pass->Clone();
	}
	return copy;
}

void SetNamedConstant( GpuProgramParameters& parameters, const std::string& name, const float* values, int count )
{
	const std::vector<std::string>& names = *parameters.constantNames;
	if( std::find( names.begin(), names.end(), name ) == names.end() )
	{
		if( !parameters.ignoreMissingParams && parameters.root )
			parameters.root->Log( u"Parameter called " + Utf8To16( name ) + u" does not exist.", 3 );
		return;
	}
	parameters.values[ name ].assign( values, values + count );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// material scripts

namespace
{
	// A line of a script, with the block that follows it.
	struct ScriptNode
	{
		std::vector<std::string> words;
		std::vector<ScriptNode> children;
		bool block = false;
		int line = 0;
	};

	struct ScriptParser
	{
		Root* root;
		String16 fileName;
		std::string text;
		size_t position = 0;
		int line = 1;
		String16 error;

		//the next word, "{", "}" or "\n" (the end of a line); empty at the end of the text
		std::string NextToken()
		{
			while( position < text.size() )
			{
				char c = text[ position ];
				if( c == '\n' )
				{
					position++;
					line++;
					return "\n";
				}
				if( c == ' ' || c == '\t' || c == '\r' )
				{
					position++;
					continue;
				}
				if( c == '/' && position + 1 < text.size() && text[ position + 1 ] == '/' )
				{
					while( position < text.size() && text[ position ] != '\n' )
						position++;
					continue;
				}
				if( c == '/' && position + 1 < text.size() && text[ position + 1 ] == '*' )
				{
					size_t end = text.find( "*/", position + 2 );
					end = end == std::string::npos ? text.size() : end + 2;
					line += (int)std::count( text.begin() + position, text.begin() + end, '\n' );
					position = end;
					continue;
				}
				if( c == '{' || c == '}' )
				{
					position++;
					return std::string( 1, c );
				}
				if( c == '"' )
				{
					size_t end = text.find( '"', position + 1 );
					if( end == std::string::npos )
						end = text.size();
					std::string word = text.substr( position + 1, end - position - 1 );
					position = std::min( end + 1, text.size() );
					return word.empty() ? std::string( "\"\"" ) : word;
				}
				size_t start = position;
				while( position < text.size() && !strchr( " \t\r\n{}", text[ position ] ) )
					position++;
				return text.substr( start, position - start );
			}
			return std::string();
		}

		//reads nodes up to the end of the block (nested) or of the text; false on an unbalanced brace
		bool ReadNodes( std::vector<ScriptNode>& nodes, bool nested )
		{
			ScriptNode current;
			current.line = line;
			while( true )
			{
				std::string token = NextToken();
				if( token.empty() || token == "\n" || token == "}" )
				{
					if( !current.words.empty() )
						nodes.push_back( current );
					current = ScriptNode();
					current.line = line;
					if( token == "}" )
					{
						if( nested )
							return true;
						error = u"unexpected \"}\" at line " + Utf8To16( std::to_string( line ) );
						return false;
					}
					if( token.empty() )
					{
						if( nested )
						{
							error = u"the block is not closed at the end of the file";
							return false;
						}
						return true;
					}
				}
				else if( token == "{" )
				{
					//the header is on this line, or on the line before
					if( current.words.empty() && !nodes.empty() && !nodes.back().block )
					{
						current = nodes.back();
						nodes.pop_back();
					}
					current.block = true;
					if( !ReadNodes( current.children, true ) )
						return false;
					nodes.push_back( current );
					current = ScriptNode();
					current.line = line;
				}
				else
					current.words.push_back( token == "\"\"" ? std::string() : token );
			}
		}

		void Warn( const ScriptNode& node, const std::string& message )
		{
			root->Log( u"Compiler error: " + Utf8To16( message ) + u" in " + fileName + u"(" +
				Utf8To16( std::to_string( node.line ) ) + u")", 3 );
		}

		static float Float( const ScriptNode& node, size_t index, float defaultValue = 0 )
		{
			return index < node.words.size() ? (float)atof( node.words[ index ].c_str() ) : defaultValue;
		}

		static bool On( const ScriptNode& node )
		{
			return node.words.size() > 1 && ( node.words[ 1 ] == "on" || node.words[ 1 ] == "true" );
		}

		static Colour ColourOf( const ScriptNode& node, size_t first )
		{
			return { Float( node, first ), Float( node, first + 1 ), Float( node, first + 2 ), Float( node, first + 3, 1 ) };
		}

		static int IndexOf( const std::string& word, std::initializer_list<const char*> names )
		{
			int index = 0;
			for( const char* name : names )
			{
				if( word == name )
					return index;
				index++;
			}
			return -1;
		}

		static int BlendFactor( const std::string& word )
		{
			return IndexOf( word, { "one", "zero", "dest_colour", "src_colour", "one_minus_dest_colour", "one_minus_src_colour",
				"dest_alpha", "src_alpha", "one_minus_dest_alpha", "one_minus_src_alpha" } );
		}

		static int Filter( const std::string& word )
		{
			return IndexOf( word, { "none", "point", "linear", "anisotropic" } );
		}

		void ReadParameters( const ScriptNode& block, GpuProgramParameters& parameters )
		{
			for( const ScriptNode& node : block.children )
			{
				const std::string& key = node.words[ 0 ];
				if( key == "param_named" && node.words.size() >= 4 )
				{
					std::vector<float> values;
					for( size_t i = 3; i < node.words.size(); i++ )
						values.push_back( Float( node, i ) );
					SetNamedConstant( parameters, node.words[ 1 ], values.data(), (int)values.size() );
				}
				else if( key == "param_named_auto" && node.words.size() >= 3 )
				{
					//the script names the value the renderer fills in; kept under the name alone
					parameters.autoConstants[ node.words[ 1 ] ] = { -1, Float( node, 3 ) };
				}
				else
					Warn( node, "unknown parameter \"" + key + "\"" );
			}
		}

		void ReadTextureUnit( const ScriptNode& block, Pass& pass )
		{
			TextureUnitState& unit = *pass.AddTextureUnitState();
			if( block.words.size() > 1 )
			{
				unit.name = Utf8To16( block.words[ 1 ] );
				unit.textureNameAlias = unit.name;
			}
			for( const ScriptNode& node : block.children )
			{
				const std::string& key = node.words[ 0 ];
				size_t n = node.words.size();
				if( key == "texture" && n > 1 )
				{
					unit.textureName = Utf8To16( node.words[ 1 ] );
					for( size_t i = 2; i < n; i++ )
					{
						int type = IndexOf( node.words[ i ], { "1d", "2d", "3d", "cubic" } );
						if( type != -1 )
							unit.textureType = type + 1;
						else if( node.words[ i ] == "alpha" )
							unit.isAlpha = true;
						else if( node.words[ i ] == "unlimited" )
							unit.numMipmaps = -1;
						else if( isdigit( (unsigned char)node.words[ i ][ 0 ] ) )
							unit.numMipmaps = atoi( node.words[ i ].c_str() );
					}
				}
				else if( key == "anim_texture" && n > 2 )
				{
					//"anim_texture base frames duration" names the frames base_0 ... ; or the frames are listed
					unit.animationFrames.clear();
					if( n == 4 && isdigit( (unsigned char)node.words[ 2 ][ 0 ] ) )
					{
						std::string base = node.words[ 1 ], extension;
						size_t dot = base.rfind( '.' );
						if( dot != std::string::npos )
						{
							extension = base.substr( dot );
							base = base.substr( 0, dot );
						}
						for( int i = 0; i < atoi( node.words[ 2 ].c_str() ); i++ )
							unit.animationFrames.push_back( Utf8To16( base + "_" + std::to_string( i ) + extension ) );
					}
					else
						for( size_t i = 1; i + 1 < n; i++ )
							unit.animationFrames.push_back( Utf8To16( node.words[ i ] ) );
					unit.animationDuration = Float( node, n - 1 );
					unit.textureName = unit.animationFrames.empty() ? String16() : unit.animationFrames[ 0 ];
				}
				else if( key == "tex_coord_set" )
					unit.textureCoordSet = (int)Float( node, 1 );
				else if( key == "tex_address_mode" && n > 1 )
				{
					for( int i = 0; i < 3; i++ )
					{
						int mode = IndexOf( node.words[ std::min( (size_t)i + 1, n - 1 ) ], { "wrap", "mirror", "clamp", "border" } );
						if( mode != -1 )
							unit.addressingMode[ i ] = mode;
					}
				}
				else if( key == "tex_border_colour" )
					unit.borderColour = ColourOf( node, 1 );
				else if( key == "filtering" && n > 1 )
				{
					int preset = IndexOf( node.words[ 1 ], { "none", "bilinear", "trilinear", "anisotropic" } );
					static const int presets[ 4 ][ 3 ] = { { 1, 1, 0 }, { 2, 2, 1 }, { 2, 2, 2 }, { 3, 3, 2 } };
					if( n == 2 && preset != -1 )
						std::copy( presets[ preset ], presets[ preset ] + 3, unit.filtering );
					else if( n == 4 )
						for( int i = 0; i < 3; i++ )
							unit.filtering[ i ] = std::max( 0, Filter( node.words[ i + 1 ] ) );
				}
				else if( key == "scroll_anim" )
					unit.scrollAnimation = { Float( node, 1 ), Float( node, 2 ) };
				else if( key == "rotate_anim" )
					unit.rotateAnimation = Float( node, 1 );
				else if( key == "scroll" )
					unit.scroll = { Float( node, 1 ), Float( node, 2 ) };
				else if( key == "rotate" )
					unit.rotate = Float( node, 1 ) * 3.14159265f / 180; //degrees in the script
				else if( key == "scale" )
					unit.scale = { Float( node, 1 ), Float( node, 2 ) };
				else if( key == "content_type" && n > 1 )
					unit.contentType = std::max( 0, IndexOf( node.words[ 1 ], { "named", "shadow", "compositor" } ) );
				else if( key == "texture_alias" && n > 1 )
					unit.textureNameAlias = Utf8To16( node.words[ 1 ] );
				else if( key == "colour_op" && n > 1 )
					unit.colourOperation = std::max( 0, IndexOf( node.words[ 1 ], { "replace", "add", "modulate", "alpha_blend" } ) );
				else
					Warn( node, "unknown attribute \"" + key + "\" of a texture unit" );
			}
		}

		void ReadPass( const ScriptNode& block, Technique& technique )
		{
			auto pass = std::make_shared<Pass>();
			pass->root = root;
			technique.passes.push_back( pass );
			if( block.words.size() > 1 )
				pass->name = Utf8To16( block.words[ 1 ] );
			for( const ScriptNode& node : block.children )
			{
				const std::string& key = node.words[ 0 ];
				size_t n = node.words.size();
				if( key == "texture_unit" && node.block )
					ReadTextureUnit( node, *pass );
				else if( ( key == "vertex_program_ref" || key == "fragment_program_ref" ) && n > 1 )
				{
					bool vertex = key == "vertex_program_ref";
					std::shared_ptr<GpuProgramUsage>& usage = vertex ? pass->vertexProgram : pass->fragmentProgram;
					SetPassProgram( *pass, usage, Utf8To16( node.words[ 1 ] ), true, vertex ? u"vertex" : u"fragment" );
					if( usage )
						ReadParameters( node, *usage->parameters );
				}
				else if( key == "ambient" )
					pass->ambient = ColourOf( node, 1 );
				else if( key == "diffuse" )
					pass->diffuse = ColourOf( node, 1 );
				else if( key == "specular" )
				{
					//"specular r g b [a] shininess"
					pass->specular = { Float( node, 1 ), Float( node, 2 ), Float( node, 3 ), n > 5 ? Float( node, 4 ) : 1 };
					pass->shininess = Float( node, n - 1 );
				}
				else if( key == "emissive" )
					pass->selfIllumination = ColourOf( node, 1 );
				else if( key == "shininess" )
					pass->shininess = Float( node, 1 );
				else if( key == "scene_blend" && n == 2 )
				{
					static const int types[ 5 ][ 2 ] = { { 0, 0 }, { 2, 1 }, { 3, 5 }, { 7, 9 }, { 0, 1 } };
					int type = IndexOf( node.words[ 1 ], { "add", "modulate", "colour_blend", "alpha_blend", "replace" } );
					if( type != -1 )
					{
						pass->sourceBlendFactor = types[ type ][ 0 ];
						pass->destBlendFactor = types[ type ][ 1 ];
					}
				}
				else if( key == "scene_blend" && n == 3 )
				{
					pass->sourceBlendFactor = std::max( 0, BlendFactor( node.words[ 1 ] ) );
					pass->destBlendFactor = std::max( 0, BlendFactor( node.words[ 2 ] ) );
				}
				else if( key == "depth_check" )
					pass->depthCheck = On( node );
				else if( key == "depth_write" )
					pass->depthWrite = On( node );
				else if( key == "depth_bias" )
				{
					pass->depthBiasConstant = Float( node, 1 );
					pass->depthBiasSlopeScale = Float( node, 2 );
				}
				else if( key == "colour_write" )
					pass->colourWrite = On( node );
				else if( key == "lighting" )
					pass->lighting = On( node );
				else if( key == "normalise_normals" )
					pass->normaliseNormals = On( node );
				else if( key == "cull_hardware" && n > 1 )
					pass->cullingMode = 1 + std::max( 0, IndexOf( node.words[ 1 ], { "none", "clockwise", "anticlockwise" } ) );
				else if( key == "polygon_mode" && n > 1 )
					pass->polygonMode = 1 + std::max( 0, IndexOf( node.words[ 1 ], { "points", "wireframe", "solid" } ) );
				else if( key == "alpha_rejection" && n > 1 )
				{
					pass->alphaRejectFunction = std::max( 0, IndexOf( node.words[ 1 ], { "always_fail", "always_pass", "less",
						"less_equal", "equal", "not_equal", "greater_equal", "greater" } ) );
					pass->alphaRejectValue = (uint8_t)Float( node, 2 );
				}
				else if( key == "alpha_to_coverage" )
					pass->alphaToCoverage = On( node );
				else if( key == "iteration" && n > 1 )
				{
					pass->iteratePerLight = node.words[ 1 ] == "once_per_light";
					int type = n > 2 ? IndexOf( node.words[ 2 ], { "point", "directional", "spot" } ) : -1;
					pass->runOnlyForOneLightType = type != -1;
					if( type != -1 )
						pass->onlyLightType = type;
				}
				else if( key == "fog_override" )
				{
					//"fog_override true [mode r g b density start end]"
					pass->fogOverride = On( node );
					if( n > 2 )
					{
						pass->fogMode = std::max( 0, IndexOf( node.words[ 2 ], { "none", "exp", "exp2", "linear" } ) );
						pass->fogColour = { Float( node, 3 ), Float( node, 4 ), Float( node, 5 ), 1 };
						pass->fogDensity = Float( node, 6 );
						pass->fogStart = Float( node, 7 );
						pass->fogEnd = Float( node, 8 );
					}
				}
				else if( key == "illumination_stage" && n > 1 )
					pass->illuminationStage = std::max( 0, IndexOf( node.words[ 1 ], { "ambient", "per_light", "decal" } ) );
				else
					Warn( node, "unknown attribute \"" + key + "\" of a pass" );
			}
		}

		void ReadMaterial( const ScriptNode& block )
		{
			String16 name = Utf8To16( block.words[ 1 ] );
			if( root->materials.count( name ) )
			{
				Warn( block, "material \"" + block.words[ 1 ] + "\" already exists" );
				return;
			}
			std::shared_ptr<Material> material;
			//"material Name : Parent" starts as a copy of the parent
			if( block.words.size() > 3 && block.words[ 2 ] == ":" )
			{
				std::shared_ptr<Material> parent = root->GetMaterial( Utf8To16( block.words[ 3 ] ) );
				if( !parent )
				{
					Warn( block, "parent material \"" + block.words[ 3 ] + "\" not found" );
					return;
				}
				material = CloneMaterial( *parent, name );
			}
			else
			{
				material = std::make_shared<Material>();
				material->root = root;
				material->name = name;
			}
			material->origin = fileName;
			for( const ScriptNode& node : block.children )
			{
				const std::string& key = node.words[ 0 ];
				if( key == "technique" && node.block )
				{
					auto technique = std::make_shared<Technique>();
					technique->root = root;
					if( node.words.size() > 1 )
						technique->name = Utf8To16( node.words[ 1 ] );
					material->techniques.push_back( technique );
					for( const ScriptNode& child : node.children )
					{
						if( child.words[ 0 ] == "pass" && child.block )
							ReadPass( child, *technique );
						else if( child.words[ 0 ] == "scheme" && child.words.size() > 1 )
							technique->schemeName = Utf8To16( child.words[ 1 ] );
						else
							Warn( child, "unknown attribute \"" + child.words[ 0 ] + "\" of a technique" );
					}
				}
				else if( key == "receive_shadows" )
					material->receiveShadows = On( node );
				else
					Warn( node, "unknown attribute \"" + key + "\" of a material" );
			}
			root->materials[ name ] = material;
		}

		//"vertex_program Name language { ... }"; the language "asm" gives a low-level program
		void ReadProgram( const ScriptNode& block );

		bool Parse()
		{
			std::vector<ScriptNode> nodes;
			if( !ReadNodes( nodes, false ) )
				return false;
			for( const ScriptNode& node : nodes )
			{
				const std::string& key = node.words[ 0 ];
				if( key == "material" && node.block && node.words.size() > 1 )
					ReadMaterial( node );
				else if( ( key == "vertex_program" || key == "fragment_program" ) && node.block && node.words.size() > 2 )
					ReadProgram( node );
				else
					Warn( node, "unknown object \"" + key + "\"" );
			}
			return true;
		}
	};
}

void ScriptParser::ReadProgram( const ScriptNode& block )
{
	String16 name = Utf8To16( block.words[ 1 ] );
	if( root->gpuPrograms.count( name ) )
	{
		Warn( block, "program \"" + block.words[ 1 ] + "\" already exists" );
		return;
	}
	String16 language = block.words[ 2 ] == "asm" ? String16() : Utf8To16( block.words[ 2 ] );
	GpuProgramPtr program = CreateGpuProgram( root, name, language, block.words[ 0 ] == "vertex_program" ? 0 : 1 );
	program->origin = fileName;
	const ScriptNode* defaultParams = nullptr;
	for( const ScriptNode& node : block.children )
	{
		const std::string& key = node.words[ 0 ];
		std::string value = node.words.size() > 1 ? node.words[ 1 ] : std::string();
		for( size_t i = 2; i < node.words.size(); i++ )
			value += " " + node.words[ i ];
		if( key == "source" )
			program->sourceFile = Utf8To16( value );
		else if( key == "syntax" )
			program->syntaxCode = Utf8To16( value );
		else if( key == "default_params" && node.block )
			defaultParams = &node;
		else if( !program->SetParameter( key, value ) )
			Warn( node, "unknown parameter \"" + key + "\" of a program" );
	}
	root->gpuPrograms[ name ] = program;
	if( defaultParams )
	{
		program->Load();
		ReadParameters( *defaultParams, *program->defaultParameters );
	}
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// material manager

static MaterialHolder* HoldMaterial( const std::shared_ptr<Material>& material )
{
	return material ? new MaterialHolder{ material } : nullptr;
}

EXPORT void* OgreMaterialManager_getByName( void* root, const char16_t* name )
{
	return HoldMaterial( ( (Root*)root )->GetMaterial( ToString16( name ) ) );
}

EXPORT BOOLRET OgreMaterialManager_exists( void* root, const char16_t* name )
{
	return RB( ( (Root*)root )->GetMaterial( ToString16( name ) ) != nullptr );
}

// A new material has the default technique with one default pass, as in the native renderer.
EXPORT void* OgreMaterialManager_create( void* rootPointer, const char16_t* name )
{
	Root* root = (Root*)rootPointer;
	String16 materialName = ToString16( name );
	if( root->materials.count( materialName ) )
	{
		root->Log( u"Resource with the name " + materialName + u" already exists.", 3 );
		return nullptr;
	}
	auto material = std::make_shared<Material>();
	material->root = root;
	material->name = materialName;
	material->techniques.push_back( std::make_shared<Technique>() );
	material->techniques[ 0 ]->root = root;
	material->techniques[ 0 ]->passes.push_back( std::make_shared<Pass>() );
	material->techniques[ 0 ]->passes[ 0 ]->root = root;
	root->materials[ materialName ] = material;
	return HoldMaterial( material );
}

EXPORT void OgreMaterialManager_unload( void* root, const char16_t* name )
{
	std::shared_ptr<Material> material = ( (Root*)root )->GetMaterial( ToString16( name ) );
	if( material )
		material->loaded = false;
}

EXPORT void OgreMaterialManager_remove( void* root, const char16_t* name )
{
	( (Root*)root )->materials.erase( ToString16( name ) );
}

// Parses a material script (materials and GPU program declarations); false with the error when it
// cannot be read.
static bool ParseMaterialScript( Root* root, const String16& fileName, const uint8_t* data, int length, String16& error )
{
	ScriptParser parser;
	parser.root = root;
	parser.fileName = fileName;
	parser.text.assign( (const char*)data, length > 0 ? length : 0 );
	if( parser.text.compare( 0, 3, "\xef\xbb\xbf" ) == 0 )
		parser.position = 3;
	bool result = parser.Parse();
	error = parser.error;
	return result;
}

EXPORT BOOLRET OgreMaterialManager_parseScript( void* rootPointer, const char16_t* resourceName, const uint8_t* data, int length,
	void** error )
{
	String16 message;
	bool result = ParseMaterialScript( (Root*)rootPointer, ToString16( resourceName ), data, length, message );
	SetError( error, result ? String16() : message );
	return RB( result );
}

// The GPU program scripts, then the material scripts of the resource locations, as the resource groups
// are initialised. A script that fails is logged as MaterialManager.ParseFile logs it; the others are
// parsed.
void ParseMaterialScripts( Root* root )
{
	for( const char16_t* pattern : { u"*.program", u"*.material" } )
	{
		for( const String16& fileName : root->FindResources( pattern ) )
		{
			std::vector<uint8_t> data;
			if( !root->ReadResource( fileName, data ) )
				continue;
			root->Log( u"Parsing script " + fileName );
			String16 error;
			if( !ParseMaterialScript( root, fileName, data.data(), (int)data.size(), error ) )
				root->Log( u"MaterialManager: Parsing file failed \"" + fileName + u"\" (" + error + u").", 3 );
		}
	}
}

EXPORT void OgreMaterialManager_getMaterialsNotEmptyNameAndNotManuallyLoaded( void* root, void ( *callback )( const char16_t* name ) )
{
	std::vector<String16> names;
	for( auto& item : ( (Root*)root )->materials )
		if( !item.first.empty() && !item.second->manual )
			names.push_back( item.first );
	for( const String16& name : names )
		callback( name.c_str() );
}

EXPORT int OgreMaterialManager_getMaterialCount( void* root )
{
	return (int)( (Root*)root )->materials.size();
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// material

static Material* M( void* holder ) { return ( (MaterialHolder*)holder )->material.get(); }

EXPORT void OgreMaterialPtr_Delete( void* holder ) { delete (MaterialHolder*)holder; }
EXPORT void* OgreMaterialPtr_getName( void* holder ) { return OutString( M( holder )->name ); }
EXPORT void* OgreMaterialPtr_getOrigin( void* holder ) { return OutString( M( holder )->origin ); }

EXPORT void* OgreMaterialPtr_createTechnique( void* holder )
{
	M( holder )->techniques.push_back( std::make_shared<Technique>() );
	M( holder )->techniques.back()->root = M( holder )->root;
	return M( holder )->techniques.back().get();
}

EXPORT void OgreMaterialPtr_removeTechnique( void* holder, int index )
{
	auto& techniques = M( holder )->techniques;
	if( index >= 0 && index < (int)techniques.size() )
		techniques.erase( techniques.begin() + index );
}

EXPORT void OgreMaterialPtr_removeAllTechniques( void* holder ) { M( holder )->techniques.clear(); }
EXPORT int OgreMaterialPtr_getNumTechniques( void* holder ) { return (int)M( holder )->techniques.size(); }

EXPORT void* OgreMaterialPtr_getTechnique( void* holder, int index )
{
	auto& techniques = M( holder )->techniques;
	return index >= 0 && index < (int)techniques.size() ? techniques[ index ].get() : nullptr;
}

// A technique runs when the programs of all its passes compile.
static bool IsSupported( Technique* technique )
{
	for( auto& pass : technique->passes )
		for( GpuProgramUsage* usage : { pass->vertexProgram.get(), pass->fragmentProgram.get() } )
			if( usage && !usage->program->Load() )
				return false;
	return true;
}

EXPORT void OgreMaterialPtr_load( void* holder )
{
	M( holder )->loaded = true;
	for( auto& technique : M( holder )->techniques )
		IsSupported( technique.get() );
}

EXPORT void OgreMaterialPtr_touch( void* holder )
{
	if( !M( holder )->loaded )
		OgreMaterialPtr_load( holder );
}

Technique* BestTechnique( Material& material )
{
	Technique* best = nullptr;
	for( auto& technique : material.techniques )
	{
		if( !IsSupported( technique.get() ) )
			continue;
		if( technique->schemeName == u"Default" || technique->schemeName.empty() )
			return technique.get();
		if( !best )
			best = technique.get();
	}
	return best;
}

EXPORT void* OgreMaterialPtr_getBestTechnique( void* holder )
{
	return BestTechnique( *M( holder ) );
}

EXPORT BOOLRET OgreMaterialPtr_isTransparent( void* holder )
{
	for( auto& technique : M( holder )->techniques )
		if( !technique->passes.empty() && technique->passes[ 0 ]->IsTransparent() )
			return RB( true );
	return RB( false );
}

EXPORT BOOLRET OgreMaterialPtr_getReceiveShadows( void* holder ) { return RB( M( holder )->receiveShadows ); }
EXPORT void OgreMaterialPtr_setReceiveShadows( void* holder, B8 value ) { M( holder )->receiveShadows = value != 0; }

EXPORT void OgreMaterialPtr_setShadowTextureCasterMaterial( void* holder, int lightType, void* material )
{
	if( lightType >= 0 && lightType < 3 )
		M( holder )->shadowTextureCasterMaterials[ lightType ] = material ? M( material )->name : String16();
}

EXPORT BOOLRET OgreMaterialPtr_isManuallyLoaded( void* holder ) { return RB( M( holder )->manual ); }

// A copy under a new name, registered with the manager; NULL if the name is taken.
EXPORT void* OgreMaterialPtr_clone( void* holder, const char16_t* newName )
{
	Material* source = M( holder );
	Root* root = source->root;
	String16 name = ToString16( newName );
	if( root->materials.count( name ) )
	{
		root->Log( u"Resource with the name " + name + u" already exists.", 3 );
		return nullptr;
	}
	std::shared_ptr<Material> copy = CloneMaterial( *source, name );
	root->materials[ name ] = copy;
	return HoldMaterial( copy );
}

EXPORT BOOLRET OgreMaterialPtr_isExistsPassWithEnabledLighting( void* holder )
{
	for( auto& technique : M( holder )->techniques )
		for( auto& pass : technique->passes )
			if( pass->lighting )
				return RB( true );
	return RB( false );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// technique

static Technique* T( void* technique ) { return (Technique*)technique; }

EXPORT void* OgreTechnique_getName( void* technique ) { return OutString( T( technique )->name ); }
EXPORT void OgreTechnique_setName( void* technique, const char* name ) { T( technique )->name = Utf8To16( ToString8( name ) ); }
EXPORT int OgreTechnique_getNumPasses( void* technique ) { return (int)T( technique )->passes.size(); }

EXPORT void* OgreTechnique_getPass( void* technique, int index )
{
	auto& passes = T( technique )->passes;
	return index >= 0 && index < (int)passes.size() ? passes[ index ].get() : nullptr;
}

EXPORT void* OgreTechnique_createPass( void* technique )
{
	T( technique )->passes.push_back( std::make_shared<Pass>() );
	T( technique )->passes.back()->root = T( technique )->root;
	return T( technique )->passes.back().get();
}

EXPORT void OgreTechnique_removePass( void* technique, int index )
{
	auto& passes = T( technique )->passes;
	if( index >= 0 && index < (int)passes.size() )
		passes.erase( passes.begin() + index );
}

EXPORT BOOLRET OgreTechnique_isSupported( void* technique ) { return RB( IsSupported( T( technique ) ) ); }
EXPORT void* OgreTechnique_getSchemeName( void* technique ) { return OutString( T( technique )->schemeName ); }
EXPORT void OgreTechnique_setSchemeName( void* technique, const char* name ) { T( technique )->schemeName = Utf8To16( ToString8( name ) ); }
