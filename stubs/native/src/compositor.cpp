// Stand-in for the native renderer: compositors, read from the compositor scripts of the resource
// locations when the resource groups are initialised or made in code, with their techniques,
// texture definitions, target passes and passes; the compositor chains of viewports with their
// compositor instances and the instances' listeners. Nothing is drawn: enabling an instance makes
// its local textures (its listeners may change their sizes), a chain that changed builds the quad
// passes of its enabled instances (the listeners set up the pass materials) and each frame runs
// them after the viewport's scene (the listeners hear of each quad pass before it renders).
#include "world.h"
#include "texture.h"
#include <cstdio>

/////////////////////////////////////////////////////////////////////////////////////////////////
// compositors

struct CompositionPass
{
	enum Types { Clear, Stencil, RenderScene, RenderQuad };

	int type = RenderQuad;
	String16 materialName;
	std::map<int, String16> inputs;
	uint32_t identifier = 0;
};

struct CompositionTargetPass
{
	enum InputModes { None, Previous };

	int inputMode = None;
	String16 outputName;
	bool onlyInitial = false;
	std::string materialScheme;
	std::vector<std::unique_ptr<CompositionPass>> passes;
};

struct CompositionTextureDefinition
{
	String16 name;
	int width = 0, height = 0; //0: the size of the viewport, times the factor
	float widthFactor = 1, heightFactor = 1;
	std::vector<int> formats;
};

struct CompositionTechnique
{
	std::vector<std::unique_ptr<CompositionTextureDefinition>> textureDefinitions;
	std::vector<std::unique_ptr<CompositionTargetPass>> targetPasses;
	CompositionTargetPass outputTarget;
};

struct Compositor
{
	Root* root;
	String16 name;
	std::vector<std::unique_ptr<CompositionTechnique>> techniques;
	std::vector<CompositionTechnique*> supportedTechniques;
	bool compilationRequired = true;

	// A technique is supported when the render system can render to each format of its textures
	// and each of its quad passes has a material.
	bool IsSupported( const CompositionTechnique& technique ) const
	{
		for( auto& texture : technique.textureDefinitions )
			for( int format : texture->formats )
				if( format <= pixel::PF_UNKNOWN || format >= pixel::PF_COUNT || pixel::IsCompressed( format ) )
					return false;
		std::vector<const CompositionTargetPass*> targets;
		for( auto& target : technique.targetPasses )
			targets.push_back( target.get() );
		targets.push_back( &technique.outputTarget );
		for( const CompositionTargetPass* target : targets )
		{
			for( auto& pass : target->passes )
			{
				if( pass->type != CompositionPass::RenderQuad )
					continue;
				std::shared_ptr<Material> material = root->GetMaterial( pass->materialName );
				if( !material || material->techniques.empty() )
					return false;
			}
		}
		return true;
	}

	void Compile()
	{
		supportedTechniques.clear();
		for( auto& technique : techniques )
			if( IsSupported( *technique ) )
				supportedTechniques.push_back( technique.get() );
		compilationRequired = false;
	}

	CompositionTechnique* SupportedTechnique()
	{
		if( compilationRequired )
			Compile();
		return supportedTechniques.empty() ? nullptr : supportedTechniques[ 0 ];
	}
};

// A CompositorPtr handle: managed code deletes each one it is given.
struct CompositorHolder
{
	std::shared_ptr<Compositor> compositor;
};

static Compositor* C( void* holder ) { return ( (CompositorHolder*)holder )->compositor.get(); }

/////////////////////////////////////////////////////////////////////////////////////////////////
// compositor scripts

// The words of the lines of a script, with its blocks: a node is a line, its children the lines of
// the block that follows it.
struct ScriptNode
{
	std::vector<std::string> words;
	int line = 0;
	std::vector<ScriptNode> children;
};

static bool ReadScript( const std::string& text, std::vector<ScriptNode>& nodes, std::string& error )
{
	std::vector<std::vector<ScriptNode>*> blocks = { &nodes };
	size_t position = 0;
	int line = 0;
	while( position < text.size() )
	{
		size_t end = text.find( '\n', position );
		if( end == std::string::npos )
			end = text.size();
		std::string content = text.substr( position, end - position );
		position = end + 1;
		line++;
		size_t comment = content.find( "//" );
		if( comment != std::string::npos )
			content.erase( comment );

		std::vector<std::string> words;
		std::string word;
		bool quoted = false;
		auto flush = [&]() { if( !word.empty() ) words.push_back( word ); word.clear(); };
		for( char c : content )
		{
			if( c == '"' )
			{
				if( quoted )
					words.push_back( word ), word.clear();
				else
					flush();
				quoted = !quoted;
			}
			else if( quoted )
				word += c;
			else if( c == '{' || c == '}' )
			{
				flush();
				words.push_back( std::string( 1, c ) );
			}
			else if( c == ' ' || c == '\t' || c == '\r' )
				flush();
			else
				word += c;
		}
		flush();

		std::vector<std::string> lineWords;
		for( const std::string& w : words )
		{
			if( w == "{" )
			{
				if( !lineWords.empty() )
					blocks.back()->push_back( { lineWords, line, {} } ), lineWords.clear();
				if( blocks.back()->empty() )
				{
					error = "line " + std::to_string( line ) + ": a block that belongs to nothing";
					return false;
				}
				blocks.push_back( &blocks.back()->back().children );
			}
			else if( w == "}" )
			{
				if( !lineWords.empty() )
					blocks.back()->push_back( { lineWords, line, {} } ), lineWords.clear();
				if( blocks.size() == 1 )
				{
					error = "line " + std::to_string( line ) + ": '}' without '{'";
					return false;
				}
				blocks.pop_back();
			}
			else
				lineWords.push_back( w );
		}
		if( !lineWords.empty() )
			blocks.back()->push_back( { lineWords, line, {} } );
	}
	if( blocks.size() != 1 )
	{
		error = "unexpected end of file";
		return false;
	}
	return true;
}

static const char* const formatNames[ pixel::PF_COUNT ] = { "PF_UNKNOWN", "PF_L8", "PF_L16", "PF_A8", "PF_A4L4",
	"PF_BYTE_LA", "PF_R5G6B5", "PF_B5G6R5", "PF_A4R4G4B4", "PF_A1R5G5B5", "PF_R8G8B8", "PF_B8G8R8", "PF_A8R8G8B8",
	"PF_A8B8G8R8", "PF_B8G8R8A8", "PF_A2R10G10B10", "PF_A2B10G10R10", "PF_DXT1", "PF_DXT2", "PF_DXT3", "PF_DXT4",
	"PF_DXT5", "PF_FLOAT16_RGB", "PF_FLOAT16_RGBA", "PF_FLOAT32_RGB", "PF_FLOAT32_RGBA", "PF_X8R8G8B8", "PF_X8B8G8R8",
	"PF_R8G8B8A8", "PF_DEPTH", "PF_SHORT_RGBA", "PF_R3G3B2", "PF_FLOAT16_R", "PF_FLOAT32_R", "PF_SHORT_GR",
	"PF_FLOAT16_GR", "PF_FLOAT32_GR", "PF_SHORT_RGB", "PF_PVRTC_RGB2", "PF_PVRTC_RGBA2", "PF_PVRTC_RGB4",
	"PF_PVRTC_RGBA4" };

// Turns the nodes of a compositor script into compositors. Errors are logged with the line they
// are on; a compositor with an error is left out, the others are kept.
struct CompositorScriptParser
{
	Root* root;
	String16 fileName;
	std::string error;

	void Error( const ScriptNode& node, const std::string& text )
	{
		if( error.empty() )
			error = "line " + std::to_string( node.line ) + ": " + text;
	}

	bool ReadInt( const ScriptNode& node, size_t index, int& value )
	{
		char* end;
		if( index < node.words.size() )
		{
			long v = strtol( node.words[ index ].c_str(), &end, 10 );
			if( *end == 0 )
			{
				value = (int)v;
				return true;
			}
		}
		Error( node, "a number is expected in '" + node.words[ 0 ] + "'" );
		return false;
	}

	bool ReadOnOff( const ScriptNode& node, bool& value )
	{
		if( node.words.size() == 2 && ( node.words[ 1 ] == "on" || node.words[ 1 ] == "off" ) )
		{
			value = node.words[ 1 ] == "on";
			return true;
		}
		Error( node, "'on' or 'off' is expected in '" + node.words[ 0 ] + "'" );
		return false;
	}

	// A size of a texture: a number of pixels, target_width / target_height, or their _scaled forms
	// followed by a factor.
	bool ReadSize( const ScriptNode& node, size_t& index, const char* target, int& size, float& factor )
	{
		if( index >= node.words.size() )
		{
			Error( node, "the size of texture is missing" );
			return false;
		}
		const std::string& word = node.words[ index++ ];
		if( word == target )
			return true;
		if( word == std::string( target ) + "_scaled" )
		{
			char* end;
			if( index < node.words.size() )
			{
				factor = strtof( node.words[ index ].c_str(), &end );
				if( *end == 0 && factor > 0 )
					return ++index, true;
			}
			Error( node, "a factor is expected after " + word );
			return false;
		}
		return ReadInt( node, index - 1, size );
	}

	void ReadTexture( const ScriptNode& node, CompositionTechnique& technique )
	{
		if( node.words.size() < 5 )
			return Error( node, "texture takes a name, a width, a height and a format" );
		std::unique_ptr<CompositionTextureDefinition> texture( new CompositionTextureDefinition() );
		texture->name = Utf8To16( node.words[ 1 ] );
		size_t index = 2;
		if( !ReadSize( node, index, "target_width", texture->width, texture->widthFactor ) ||
			!ReadSize( node, index, "target_height", texture->height, texture->heightFactor ) )
			return;
		for( ; index < node.words.size(); index++ )
		{
			auto name = std::find( std::begin( formatNames ), std::end( formatNames ), node.words[ index ] );
			if( name == std::end( formatNames ) || name == std::begin( formatNames ) )
				return Error( node, "unknown pixel format '" + node.words[ index ] + "'" );
			texture->formats.push_back( (int)( name - std::begin( formatNames ) ) );
		}
		if( texture->formats.empty() )
			return Error( node, "texture " + node.words[ 1 ] + " has no format" );
		technique.textureDefinitions.push_back( std::move( texture ) );
	}

	void ReadPass( const ScriptNode& node, CompositionTargetPass& target )
	{
		static const char* const types[] = { "clear", "stencil", "render_scene", "render_quad" };
		auto type = node.words.size() == 2 ? std::find( std::begin( types ), std::end( types ), node.words[ 1 ] ) : std::end( types );
		if( type == std::end( types ) )
			return Error( node, "pass takes a type: clear, stencil, render_scene or render_quad" );
		std::unique_ptr<CompositionPass> pass( new CompositionPass() );
		pass->type = (int)( type - std::begin( types ) );
		for( const ScriptNode& child : node.children )
		{
			const std::string& key = child.words[ 0 ];
			int value;
			if( key == "material" && child.words.size() == 2 )
				pass->materialName = Utf8To16( child.words[ 1 ] );
			else if( key == "input" && child.words.size() == 3 )
			{
				if( ReadInt( child, 1, value ) )
					pass->inputs[ value ] = Utf8To16( child.words[ 2 ] );
			}
			else if( key == "identifier" && child.words.size() == 2 )
			{
				if( ReadInt( child, 1, value ) )
					pass->identifier = (uint32_t)value;
			}
			else
				Error( child, "unknown pass attribute '" + key + "'" );
		}
		target.passes.push_back( std::move( pass ) );
	}

	void ReadTarget( const ScriptNode& node, CompositionTargetPass& target )
	{
		for( const ScriptNode& child : node.children )
		{
			const std::string& key = child.words[ 0 ];
			if( key == "input" && child.words.size() == 2 && ( child.words[ 1 ] == "none" || child.words[ 1 ] == "previous" ) )
				target.inputMode = child.words[ 1 ] == "none" ? CompositionTargetPass::None : CompositionTargetPass::Previous;
			else if( key == "only_initial" )
				ReadOnOff( child, target.onlyInitial );
			else if( key == "material_scheme" && child.words.size() == 2 )
				target.materialScheme = child.words[ 1 ];
			else if( key == "pass" )
				ReadPass( child, target );
			else
				Error( child, "unknown target attribute '" + key + "'" );
		}
	}

	void ReadTechnique( const ScriptNode& node, Compositor& compositor )
	{
		std::unique_ptr<CompositionTechnique> technique( new CompositionTechnique() );
		for( const ScriptNode& child : node.children )
		{
			const std::string& key = child.words[ 0 ];
			if( key == "texture" )
				ReadTexture( child, *technique );
			else if( key == "target" && child.words.size() == 2 )
			{
				std::unique_ptr<CompositionTargetPass> target( new CompositionTargetPass() );
				target->outputName = Utf8To16( child.words[ 1 ] );
				ReadTarget( child, *target );
				technique->targetPasses.push_back( std::move( target ) );
			}
			else if( key == "target_output" && child.words.size() == 1 )
				ReadTarget( child, technique->outputTarget );
			else
				Error( child, "unknown technique attribute '" + key + "'" );
		}
		compositor.techniques.push_back( std::move( technique ) );
	}

	void Parse( const std::vector<ScriptNode>& nodes )
	{
		std::string firstError;
		for( const ScriptNode& node : nodes )
		{
			error.clear();
			if( node.words[ 0 ] != "compositor" || node.words.size() != 2 )
				Error( node, "a compositor with a name is expected" );
			else
			{
				auto compositor = std::make_shared<Compositor>();
				compositor->root = root;
				compositor->name = Utf8To16( node.words[ 1 ] );
				for( const ScriptNode& child : node.children )
				{
					if( child.words[ 0 ] == "technique" && child.words.size() == 1 )
						ReadTechnique( child, *compositor );
					else
						Error( child, "unknown compositor attribute '" + child.words[ 0 ] + "'" );
				}
				if( root->compositors.count( compositor->name ) )
					Error( node, "a compositor named \"" + node.words[ 1 ] + "\" already exists" );
				if( error.empty() )
					root->compositors[ compositor->name ] = compositor;
			}
			if( !error.empty() )
				root->Log( u"Error in compositor script " + fileName + u": " + Utf8To16( error ), 3 );
		}
	}
};

void ParseCompositorScripts( Root* root )
{
	for( const String16& fileName : root->FindResources( u"*.compositor" ) )
	{
		std::vector<uint8_t> data;
		if( !root->ReadResource( fileName, data ) )
			continue;
		std::string text( data.begin(), data.end() );
		if( text.compare( 0, 3, "\xEF\xBB\xBF" ) == 0 )
			text = text.substr( 3 );
		root->Log( u"Parsing script " + fileName );
		std::vector<ScriptNode> nodes;
		CompositorScriptParser parser = { root, fileName };
		if( !ReadScript( text, nodes, parser.error ) )
		{
			root->Log( u"Error in compositor script " + fileName + u": " + Utf8To16( parser.error ), 3 );
			continue;
		}
		parser.Parse( nodes );
	}
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// compositor manager

static void* NewHolder( const std::shared_ptr<Compositor>& compositor )
{
	return compositor ? new CompositorHolder{ compositor } : nullptr;
}

EXPORT void OgreCompositorManager_getCompositors( void* root, void ( *callback )( const char16_t* name ) )
{
	std::vector<String16> names;
	for( auto& compositor : ( (Root*)root )->compositors )
		names.push_back( compositor.first );
	for( const String16& name : names )
		callback( name.c_str() );
}

EXPORT void* OgreCompositorManager_getByName( void* rootPointer, const char16_t* name )
{
	Root* root = (Root*)rootPointer;
	auto it = root->compositors.find( ToString16( name ) );
	return it != root->compositors.end() ? NewHolder( it->second ) : nullptr;
}

// A new empty compositor; null if one of that name exists.
EXPORT void* OgreCompositorManager_create( void* rootPointer, const char16_t* name )
{
	Root* root = (Root*)rootPointer;
	String16 key = ToString16( name );
	if( root->compositors.count( key ) )
	{
		root->Log( u"Compositor " + key + u" already exists.", 3 );
		return nullptr;
	}
	auto compositor = std::make_shared<Compositor>();
	compositor->root = root;
	compositor->name = key;
	root->compositors[ key ] = compositor;
	return NewHolder( compositor );
}

EXPORT void OgreCompositorPtr_Delete( void* holder ) { delete (CompositorHolder*)holder; }
EXPORT void* OgreCompositorPtr_getName( void* holder ) { return OutString( C( holder )->name ); }
EXPORT int OgreCompositorPtr_getNumTechniques( void* holder ) { return (int)C( holder )->techniques.size(); }

EXPORT void* OgreCompositorPtr_getTechnique( void* holder, int index )
{
	auto& techniques = C( holder )->techniques;
	return index >= 0 && index < (int)techniques.size() ? techniques[ index ].get() : nullptr;
}

EXPORT void* OgreCompositorPtr_createTechnique( void* holder )
{
	Compositor* compositor = C( holder );
	compositor->techniques.emplace_back( new CompositionTechnique() );
	compositor->compilationRequired = true;
	return compositor->techniques.back().get();
}

EXPORT void OgreCompositorPtr_load( void* holder ) { C( holder )->Compile(); }

EXPORT int OgreCompositorPtr_getNumSupportedTechniques( void* holder )
{
	Compositor* compositor = C( holder );
	if( compositor->compilationRequired )
		compositor->Compile();
	return (int)compositor->supportedTechniques.size();
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// techniques, texture definitions, target passes, passes

static CompositionTechnique* T( void* technique ) { return (CompositionTechnique*)technique; }
static CompositionTextureDefinition* TD( void* definition ) { return (CompositionTextureDefinition*)definition; }
static CompositionTargetPass* TP( void* target ) { return (CompositionTargetPass*)target; }
static CompositionPass* P( void* pass ) { return (CompositionPass*)pass; }

EXPORT void* OgreCompositionTechnique_createTextureDefinition( void* technique, const char16_t* name )
{
	T( technique )->textureDefinitions.emplace_back( new CompositionTextureDefinition() );
	T( technique )->textureDefinitions.back()->name = ToString16( name );
	return T( technique )->textureDefinitions.back().get();
}

EXPORT void* OgreCompositionTechnique_createTargetPass( void* technique )
{
	T( technique )->targetPasses.emplace_back( new CompositionTargetPass() );
	return T( technique )->targetPasses.back().get();
}

EXPORT int OgreCompositionTechnique_getNumTextureDefinitions( void* technique ) { return (int)T( technique )->textureDefinitions.size(); }

EXPORT void* OgreCompositionTechnique_getTextureDefinition( void* technique, int index )
{
	auto& definitions = T( technique )->textureDefinitions;
	return index >= 0 && index < (int)definitions.size() ? definitions[ index ].get() : nullptr;
}

EXPORT int OgreCompositionTechnique_getNumTargetPasses( void* technique ) { return (int)T( technique )->targetPasses.size(); }

EXPORT void* OgreCompositionTechnique_getTargetPass( void* technique, int index )
{
	auto& targets = T( technique )->targetPasses;
	return index >= 0 && index < (int)targets.size() ? targets[ index ].get() : nullptr;
}

EXPORT void* OgreCompositionTechnique_getOutputTargetPass( void* technique ) { return &T( technique )->outputTarget; }

EXPORT void* OgreCompositionTechnique_TextureDefinition_getName( void* definition ) { return OutString( TD( definition )->name ); }
EXPORT void OgreCompositionTechnique_TextureDefinition_setName( void* definition, const char16_t* name ) { TD( definition )->name = ToString16( name ); }

EXPORT void OgreCompositionTechnique_TextureDefinition_getWidthAndHeight( void* definition, int* width, int* height )
{
	*width = TD( definition )->width;
	*height = TD( definition )->height;
}

EXPORT void OgreCompositionTechnique_TextureDefinition_setWidthAndHeight( void* definition, int width, int height )
{
	TD( definition )->width = width;
	TD( definition )->height = height;
}

EXPORT int OgreCompositionTechnique_TextureDefinition_getFormatListCount( void* definition ) { return (int)TD( definition )->formats.size(); }

EXPORT void OgreCompositionTechnique_TextureDefinition_getFormatListData( void* definition, int* list )
{
	std::copy( TD( definition )->formats.begin(), TD( definition )->formats.end(), list );
}

EXPORT void OgreCompositionTechnique_TextureDefinition_setFormatList( void* definition, const int* list, int count )
{
	TD( definition )->formats.assign( list, list + std::max( count, 0 ) );
}

EXPORT int OgreCompositionTargetPass_getInputMode( void* target ) { return TP( target )->inputMode; }
EXPORT void OgreCompositionTargetPass_setInputMode( void* target, int mode ) { TP( target )->inputMode = mode; }
EXPORT void* OgreCompositionTargetPass_getOutputName( void* target ) { return OutString( TP( target )->outputName ); }
EXPORT void OgreCompositionTargetPass_setOutputName( void* target, const char16_t* name ) { TP( target )->outputName = ToString16( name ); }
EXPORT BOOLRET OgreCompositionTargetPass_getOnlyInitial( void* target ) { return RB( TP( target )->onlyInitial ); }
EXPORT void OgreCompositionTargetPass_setOnlyInitial( void* target, B8 value ) { TP( target )->onlyInitial = value != 0; }
EXPORT int OgreCompositionTargetPass_getNumPasses( void* target ) { return (int)TP( target )->passes.size(); }

EXPORT void* OgreCompositionTargetPass_getPass( void* target, int index )
{
	auto& passes = TP( target )->passes;
	return index >= 0 && index < (int)passes.size() ? passes[ index ].get() : nullptr;
}

EXPORT void* OgreCompositionTargetPass_createPass( void* target )
{
	TP( target )->passes.emplace_back( new CompositionPass() );
	return TP( target )->passes.back().get();
}

// The scheme is set as UTF-8 and read as UTF-16.
EXPORT void* OgreCompositionTargetPass_getMaterialScheme( void* target ) { return OutString( Utf8To16( TP( target )->materialScheme ) ); }
EXPORT void OgreCompositionTargetPass_setMaterialScheme( void* target, const char* scheme ) { TP( target )->materialScheme = ToString8( scheme ); }

EXPORT int OgreCompositionPass_getType( void* pass ) { return P( pass )->type; }
EXPORT void OgreCompositionPass_setType( void* pass, int type ) { P( pass )->type = type; }
EXPORT void* OgreCompositionPass_getMaterialName( void* pass ) { return OutString( P( pass )->materialName ); }
EXPORT void OgreCompositionPass_setMaterialName( void* pass, const char16_t* name ) { P( pass )->materialName = ToString16( name ); }

// An empty name takes the input away.
EXPORT void OgreCompositionPass_setInput( void* pass, int index, const char16_t* name )
{
	if( ToString16( name ).empty() )
		P( pass )->inputs.erase( index );
	else
		P( pass )->inputs[ index ] = ToString16( name );
}

EXPORT uint32_t OgreCompositionPass_getIdentifier( void* pass ) { return P( pass )->identifier; }
EXPORT void OgreCompositionPass_setIdentifier( void* pass, uint32_t value ) { P( pass )->identifier = value; }

/////////////////////////////////////////////////////////////////////////////////////////////////
// compositor instances and the chains of viewports

struct CompositorInstanceListener
{
	void* handle;
	void ( *materialSetup )( void* handle, uint32_t passId, void* material );
	void ( *materialRender )( void* handle, uint32_t passId, void* material, bool* skipPass );
	void ( *beforeCreateTexture )( void* handle, const char16_t* definitionName, int* width, int* height );
};

struct CompositorInstance
{
	std::shared_ptr<Compositor> compositor;
	CompositionTechnique* technique;
	Viewport* viewport;
	bool enabled = false;
	std::vector<CompositorInstanceListener*> listeners;
	std::map<String16, std::pair<int, int>> textures; //the local textures while enabled: sizes by name

	// Makes the local textures; each listener may change the size of each before it is made.
	void CreateResources()
	{
		RenderTarget* target = viewport->target;
		int viewportWidth = (int)( viewport->dimensions.right * target->width );
		int viewportHeight = (int)( viewport->dimensions.bottom * target->height );
		for( auto& definition : technique->textureDefinitions )
		{
			int width = definition->width ? definition->width : (int)( viewportWidth * definition->widthFactor );
			int height = definition->height ? definition->height : (int)( viewportHeight * definition->heightFactor );
			for( CompositorInstanceListener* listener : std::vector<CompositorInstanceListener*>( listeners ) )
				listener->beforeCreateTexture( listener->handle, definition->name.c_str(), &width, &height );
			textures[ definition->name ] = { width, height };
		}
	}
};

struct CompositorChain
{
	Viewport* viewport;
	std::vector<std::unique_ptr<CompositorInstance>> instances;
	bool dirty = true;

	// The quad passes of the enabled instances, as the chain was last built.
	struct Operation
	{
		CompositorInstance* instance;
		const CompositionPass* pass;
		bool onlyInitial;
		std::shared_ptr<Material> material;
	};
	std::vector<Operation> operations;
	bool initialDone = false;

	void Build();
	void Run();
};

// The material of a quad pass, with or without inputs: a copy of the material the pass names, of its
// own and not kept by the material manager (named "c<number>/<material>"). Null if there is no such
// material.
static std::shared_ptr<Material> PassMaterial( Root* root, const CompositionPass& pass )
{
	static size_t localMaterialCounter = 0;
	std::shared_ptr<Material> material = root->GetMaterial( pass.materialName );
	if( !material )
		return material;
	String16 name = Utf8To16( "c" + std::to_string( localMaterialCounter++ ) + "/" ) + material->name;
	return CloneMaterial( *material, name );
}

// Every listener of the instance with the material: a new MaterialPtr handle for each call, which
// managed code deletes.
template<typename Call>
static void FireListeners( CompositorInstance* instance, const std::shared_ptr<Material>& material, Call call )
{
	for( CompositorInstanceListener* listener : std::vector<CompositorInstanceListener*>( instance->listeners ) )
		call( listener, new MaterialHolder{ material } );
}

void CompositorChain::Build()
{
	operations.clear();
	for( auto& instance : instances )
	{
		if( !instance->enabled )
			continue;
		std::vector<const CompositionTargetPass*> targets;
		for( auto& target : instance->technique->targetPasses )
			targets.push_back( target.get() );
		targets.push_back( &instance->technique->outputTarget );
		for( const CompositionTargetPass* target : targets )
		{
			for( auto& pass : target->passes )
			{
				if( pass->type != CompositionPass::RenderQuad )
					continue;
				std::shared_ptr<Material> material = PassMaterial( instance->compositor->root, *pass );
				if( !material )
					continue;
				operations.push_back( { instance.get(), pass.get(), target->onlyInitial, material } );
				FireListeners( instance.get(), material, [&]( CompositorInstanceListener* listener, void* holder ) {
					listener->materialSetup( listener->handle, pass->identifier, holder ); } );
			}
		}
	}
	dirty = false;
	initialDone = false;
}

// Target passes that are only initial run in the first frame after the chain is built.
void CompositorChain::Run()
{
	for( const Operation& operation : operations )
	{
		if( operation.onlyInitial && initialDone )
			continue;
		FireListeners( operation.instance, operation.material, [&]( CompositorInstanceListener* listener, void* holder ) {
			bool skip = false;
			listener->materialRender( listener->handle, operation.pass->identifier, holder, &skip ); } );
	}
	initialDone = true;
}

void RenderCompositorChain( Viewport* viewport )
{
	auto& chains = viewport->target->root->compositorChains;
	auto it = chains.find( viewport );
	if( it == chains.end() )
		return;
	std::shared_ptr<CompositorChain> chain = it->second;
	if( chain->dirty )
		chain->Build();
	chain->Run();
}

// Adds an instance of a compositor to the chain of a viewport, at a position or at the end (-1).
// Null when there is no such compositor or it has no supported technique.
EXPORT void* OgreCompositorManager_addCompositor( void* rootPointer, void* viewportPointer, const char16_t* name, int addPosition )
{
	Root* root = (Root*)rootPointer;
	Viewport* viewport = (Viewport*)viewportPointer;
	auto it = root->compositors.find( ToString16( name ) );
	if( it == root->compositors.end() )
		return nullptr;
	CompositionTechnique* technique = it->second->SupportedTechnique();
	if( !technique )
		return nullptr;

	std::shared_ptr<CompositorChain>& chain = root->compositorChains[ viewport ];
	if( !chain )
	{
		chain = std::make_shared<CompositorChain>();
		chain->viewport = viewport;
	}
	CompositorInstance* instance = new CompositorInstance();
	instance->compositor = it->second;
	instance->technique = technique;
	instance->viewport = viewport;
	auto& instances = chain->instances;
	size_t position = addPosition < 0 ? instances.size() : std::min( (size_t)addPosition, instances.size() );
	instances.emplace( instances.begin() + position, instance );
	chain->dirty = true;
	return instance;
}

static CompositorChain* FindChain( Root* root, void* viewport )
{
	auto it = root->compositorChains.find( (Viewport*)viewport );
	return it != root->compositorChains.end() ? it->second.get() : nullptr;
}

// Enables or disables the instances of a compositor in the chain of a viewport.
EXPORT void OgreCompositorManager_setCompositorEnabled( void* root, void* viewport, const char16_t* name, B8 value )
{
	CompositorChain* chain = FindChain( (Root*)root, viewport );
	if( !chain )
		return;
	bool enable = value != 0;
	for( auto& instance : chain->instances )
	{
		if( instance->compositor->name != ToString16( name ) || instance->enabled == enable )
			continue;
		if( enable )
			instance->CreateResources();
		else
			instance->textures.clear();
		instance->enabled = enable;
		chain->dirty = true;
	}
}

// Removes the first instance of a compositor from the chain of a viewport.
EXPORT void OgreCompositorManager_removeCompositor( void* root, void* viewport, const char16_t* name )
{
	CompositorChain* chain = FindChain( (Root*)root, viewport );
	if( !chain )
		return;
	auto& instances = chain->instances;
	auto it = std::find_if( instances.begin(), instances.end(),
		[&]( const std::unique_ptr<CompositorInstance>& i ) { return i->compositor->name == ToString16( name ); } );
	if( it == instances.end() )
		return;
	instances.erase( it );
	chain->dirty = true;
}

// Removes the chain of a viewport with the instances left in it.
EXPORT void OgreCompositorManager_removeCompositorChain( void* root, void* viewport )
{
	( (Root*)root )->compositorChains.erase( (Viewport*)viewport );
}

EXPORT void* OgreCompositorInstance_getTechnique( void* instance ) { return ( (CompositorInstance*)instance )->technique; }

EXPORT void OgreCompositorInstance_addListener( void* instance, void* listener )
{
	( (CompositorInstance*)instance )->listeners.push_back( (CompositorInstanceListener*)listener );
}

EXPORT void OgreCompositorInstance_removeListener( void* instance, void* listener )
{
	auto& listeners = ( (CompositorInstance*)instance )->listeners;
	listeners.erase( std::remove( listeners.begin(), listeners.end(), (CompositorInstanceListener*)listener ), listeners.end() );
}

EXPORT void* MyOgreCompositorInstanceListener_New( void* handle, void* materialSetup, void* materialRender, void* beforeCreateTexture )
{
	CompositorInstanceListener* listener = new CompositorInstanceListener();
	listener->handle = handle;
	listener->materialSetup = ( decltype( listener->materialSetup ) )materialSetup;
	listener->materialRender = ( decltype( listener->materialRender ) )materialRender;
	listener->beforeCreateTexture = ( decltype( listener->beforeCreateTexture ) )beforeCreateTexture;
	return listener;
}

EXPORT void MyOgreCompositorInstanceListener_Delete( void* listener )
{
	delete (CompositorInstanceListener*)listener;
}
