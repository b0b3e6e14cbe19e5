// Stand-in for the native renderer: the root that owns the render system, the render targets, the
// scene managers and the managers; the log and its listeners; the archive factories through which
// native resource loading reads files; the resource locations and the render queue groups.
#include "world.h"
#include <cstdio>

Root::Root()
{
	memset( &capabilities, 0, sizeof( capabilities ) );

	//the materials every Ogre material manager starts with
	for( const char16_t* name : { u"BaseWhite", u"BaseWhiteNoLighting" } )
	{
		auto material = std::make_shared<Material>();
		material->root = this;
		material->name = name;
		material->techniques.emplace_back( new Technique() );
		material->techniques[ 0 ]->root = this;
		material->techniques[ 0 ]->passes.emplace_back( new Pass() );
		material->techniques[ 0 ]->passes[ 0 ]->root = this;
		material->techniques[ 0 ]->passes[ 0 ]->lighting = String16( name ) == u"BaseWhite";
		materials[ name ] = material;
	}
}

Root::~Root()
{
	for( SceneManager* sceneManager : std::vector<SceneManager*>( sceneManagers ) )
		delete sceneManager;
	for( RenderTarget* target : std::vector<RenderTarget*>( renderTargets ) )
		delete target;
}

void Root::Log( const String16& message, int level )
{
	for( LogListener* listener : logListeners )
		listener->messageLogged( message.c_str(), level, false );
}

bool Root::RenderSystemIsLoaded() const
{
	return !RenderSystemName().empty();
}

std::string Root::RenderSystemName() const
{
	for( const std::string& plugin : plugins )
	{
		if( plugin.find( "RenderSystem_Direct3D9" ) == 0 )
			return "Direct3D9 Rendering Subsystem";
		if( plugin.find( "RenderSystem_GL" ) == 0 )
			return "OpenGL Rendering Subsystem";
	}
	return std::string();
}

std::shared_ptr<Material> Root::GetMaterial( const String16& name )
{
	auto it = materials.find( name );
	return it != materials.end() ? it->second : nullptr;
}

/////////////////////////////////////////////////////////////////////////////////////////////////

EXPORT void* OgreRoot_New( const char16_t* nativeLibrariesDirectory )
{
	Root* root = new Root();
	root->nativeLibrariesDirectory = ToString16( nativeLibrariesDirectory );
	return root;
}

EXPORT void OgreRoot_Delete( void* root )
{
	delete (Root*)root;
}

EXPORT void OgreRoot_loadPlugin( void* rootPointer, const char* pluginName, void** error )
{
	Root* root = (Root*)rootPointer;
	std::string name = ToString8( pluginName );
	//a plugin name may carry the debug suffix or the library extension
	std::string baseName = name;
	for( const char* suffix : { ".dll", ".so", "_d" } )
	{
		size_t length = strlen( suffix );
		if( baseName.size() > length && baseName.compare( baseName.size() - length, length, suffix ) == 0 )
			baseName.erase( baseName.size() - length );
	}
	if( baseName != "RenderSystem_GL" && baseName != "RenderSystem_Direct3D9" )
	{
		String16 text = u"Could not load dynamic library " + Utf8To16( name );
		root->Log( text, 3 );
		SetError( error, text );
		return;
	}
	root->plugins.insert( baseName );
	root->Log( u"Installing plugin: " + Utf8To16( root->RenderSystemName() ) );
	SetError( error, String16() );
}

EXPORT void OgreRoot_initialise( void* rootPointer )
{
	Root* root = (Root*)rootPointer;
	root->initialised = true;
	root->Log( u"*-*-* OGRE Initialising" );
}

EXPORT void OgreRoot_setTimerMilliseconds( void* root, uint32_t milliseconds )
{
	( (Root*)root )->timerMilliseconds = milliseconds;
}

EXPORT void OgreRoot_setEnableTimeProgress( void* root, B8 enable )
{
	( (Root*)root )->timeProgress = enable != 0;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// log

EXPORT void* MyOgreLogListener_New( MessageLoggedFn messageLogged )
{
	return new LogListener{ messageLogged };
}

EXPORT void MyOgreLogListener_Delete( void* listener )
{
	delete (LogListener*)listener;
}

EXPORT void OgreLogManager_getDefaultLog_addListener( void* root, void* listener )
{
	( (Root*)root )->logListeners.push_back( (LogListener*)listener );
}

EXPORT void OgreLogManager_getDefaultLog_removeListener( void* root, void* listener )
{
	auto& listeners = ( (Root*)root )->logListeners;
	listeners.erase( std::remove( listeners.begin(), listeners.end(), (LogListener*)listener ), listeners.end() );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// archives and resource locations

EXPORT void* MyOgreVirtualArchiveFactory_New( void* root, void* open, void* close, void* read, void* skip,
	void* seek, void* tell, void* find, void* findFileInfo, void* fileExists )
{
	ArchiveFactory* factory = new ArchiveFactory();
	factory->root = (Root*)root;
	factory->open = ( decltype( factory->open ) )open;
	factory->close = ( decltype( factory->close ) )close;
	factory->read = ( decltype( factory->read ) )read;
	factory->skip = ( decltype( factory->skip ) )skip;
	factory->seek = ( decltype( factory->seek ) )seek;
	factory->tell = ( decltype( factory->tell ) )tell;
	factory->find = ( decltype( factory->find ) )find;
	factory->findFileInfo = ( decltype( factory->findFileInfo ) )findFileInfo;
	factory->fileExists = ( decltype( factory->fileExists ) )fileExists;
	return factory;
}

EXPORT void MyOgreVirtualArchiveFactory_Delete( void* factoryPointer )
{
	ArchiveFactory* factory = (ArchiveFactory*)factoryPointer;
	auto& factories = factory->root->archiveFactories;
	factories.erase( std::remove( factories.begin(), factories.end(), factory ), factories.end() );
	delete factory;
}

EXPORT void OgreArchiveManager_addArchiveFactory( void* factoryPointer )
{
	ArchiveFactory* factory = (ArchiveFactory*)factoryPointer;
	factory->root->archiveFactories.push_back( factory );
}

// The archive factory over the engine's virtual file system registers this location type.
static const char* const VirtualArchiveType = "VirtualFileSystem";

EXPORT void OgreResourceGroupManager_addResourceLocation( void* rootPointer, const char* name, const char* locationType, B8 recursive )
{
	Root* root = (Root*)rootPointer;
	std::string type = ToString8( locationType );
	if( type != VirtualArchiveType || root->archiveFactories.empty() )
	{
		root->Log( u"Cannot find an archive factory to deal with archive of type " + Utf8To16( type ), 3 );
		return;
	}
	root->resourceLocations.push_back( { ToString8( name ), type, recursive != 0 } );
	root->Log( u"Added resource location '" + Utf8To16( ToString8( name ) ) + u"' of type '" + Utf8To16( type ) + u"'" );
}

// Reads a resource through the archive factories: the first that has the file gives its bytes.
bool Root::ReadResource( const String16& name, std::vector<uint8_t>& data )
{
	if( resourceLocations.empty() )
		return false;
	for( ArchiveFactory* factory : archiveFactories )
	{
		if( !factory->fileExists( name.c_str() ) )
			continue;
		char stream; //the token managed code knows the open file by
		int size = 0;
		bool fileNotFound = false;
		if( !factory->open( &stream, name.c_str(), &size, &fileNotFound ) )
			continue;
		data.resize( size );
		int done = 0;
		while( done < size )
		{
			int count = factory->read( &stream, data.data() + done, size - done );
			if( count <= 0 )
				break;
			done += count;
		}
		factory->close( &stream );
		data.resize( done );
		return true;
	}
	return false;
}

bool WriteFile( const char16_t* fileName, const std::vector<uint8_t>& data, void** error )
{
	FILE* file = fopen( Utf16To8( ToString16( fileName ) ).c_str(), "wb" );
	bool written = file && fwrite( data.data(), 1, data.size(), file ) == data.size();
	if( file && fclose( file ) != 0 )
		written = false;
	SetError( error, written ? String16() : u"Cannot write the file " + ToString16( fileName ) + u"." );
	return written;
}

// Lists the files the archive factories find for a pattern: each factory's find hands the names it
// finds to the list it is given.
std::vector<String16> Root::FindResources( const String16& pattern )
{
	std::vector<String16> names;
	if( resourceLocations.empty() )
		return names;
	for( ArchiveFactory* factory : archiveFactories )
		factory->find( pattern.c_str(), true, false, &names );
	return names;
}

EXPORT void MyOgreVirtualArchiveFactory_addFoundFile( void* list, const char16_t* name )
{
	( (std::vector<String16>*)list )->push_back( ToString16( name ) );
}

EXPORT void OgreResourceGroupManager_initialiseAllResourceGroups( void* rootPointer, void** error )
{
	Root* root = (Root*)rootPointer;
	if( !root->initialised )
	{
		SetError( error, u"Root is not initialised." );
		return;
	}
	root->resourceGroupsInitialised = true;
	root->Log( u"Initialising resource groups" );
	ParseMaterialScripts( root );
	ParseCompositorScripts( root );
	SetError( error, String16() );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// name value lists (UTF-8)

EXPORT void* OgreNameValuePairList_New()
{
	return new NameValuePairList();
}

EXPORT void OgreNameValuePairList_Delete( void* list )
{
	delete (NameValuePairList*)list;
}

EXPORT void OgreNameValuePairList_insert( void* list, const char* name, const char* value )
{
	( *(NameValuePairList*)list )[ ToString8( name ) ] = ToString8( value );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// render queue

EXPORT void OgreRenderQueue_registerQueueGroup( void* root, int groupId )
{
	( (Root*)root )->renderQueueGroups.insert( groupId );
}
