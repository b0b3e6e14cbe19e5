// Stand-in for the native renderer: hardware buffers (kept in system memory, so a lock hands out
// writable memory that later reads see), vertex declarations, vertex buffer bindings, vertex data
// and index data.
#include "world.h"

/////////////////////////////////////////////////////////////////////////////////////////////////
// hardware buffer manager

EXPORT void* OgreHardwareBufferManager_createVertexBuffer( void* root, int vertexSize, int numVertices, int usage, B8 useShadowBuffer )
{
	if( vertexSize <= 0 || numVertices < 0 )
		return nullptr;
	auto buffer = std::make_shared<HardwareBuffer>();
	buffer->kind = HardwareBuffer::Vertex;
	buffer->usage = usage;
	buffer->shadowBuffer = useShadowBuffer != 0;
	buffer->vertexSize = vertexSize;
	buffer->numVertices = numVertices;
	buffer->data.resize( (size_t)vertexSize * numVertices );
	return new HardwareBufferHolder{ buffer };
}

EXPORT void* OgreHardwareBufferManager_createIndexBuffer( void* root, int indexType, int numIndexes, int usage, B8 useShadowBuffer )
{
	if( numIndexes < 0 )
		return nullptr;
	auto buffer = std::make_shared<HardwareBuffer>();
	buffer->kind = HardwareBuffer::Index;
	buffer->usage = usage;
	buffer->shadowBuffer = useShadowBuffer != 0;
	buffer->indexType = indexType;
	buffer->numIndexes = numIndexes;
	buffer->data.resize( (size_t)IndexSize( indexType ) * numIndexes );
	return new HardwareBufferHolder{ buffer };
}

EXPORT void* OgreHardwareBufferManager_createVertexDeclaration( void* root )
{
	return new VertexDeclaration();
}

EXPORT void OgreHardwareBufferManager_destroyVertexDeclaration( void* root, void* declaration )
{
	delete (VertexDeclaration*)declaration;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// hardware buffers and their SharedPtr handles

static HardwareBuffer* B( void* p ) { return (HardwareBuffer*)p; }
static HardwareBufferHolder* H( void* p ) { return (HardwareBufferHolder*)p; }

EXPORT int OgreHardwareBuffer_getSizeInBytes( void* buffer ) { return (int)B( buffer )->data.size(); }
EXPORT int OgreHardwareBuffer_getUsage( void* buffer ) { return B( buffer )->usage; }
EXPORT BOOLRET OgreHardwareBuffer_hasShadowBuffer( void* buffer ) { return RB( B( buffer )->shadowBuffer ); }
EXPORT BOOLRET OgreHardwareBuffer_isLocked( void* buffer ) { return RB( B( buffer )->locked ); }
// Every buffer of the stand-in lives in system memory.
EXPORT BOOLRET OgreHardwareBuffer_isSystemMemory( void* buffer ) { return RB( true ); }

EXPORT void* OgreHardwareBuffer_lock2( void* bufferPointer, int offset, int length, int options )
{
	HardwareBuffer* buffer = B( bufferPointer );
	if( buffer->locked || offset < 0 || length < 0 || (size_t)offset + length > buffer->data.size() )
		return nullptr;
	buffer->locked = true;
	//a discarding lock hands out fresh contents
	if( options == 1 )
		std::fill( buffer->data.begin() + offset, buffer->data.begin() + offset + length, 0 );
	return buffer->data.data() + offset;
}

EXPORT void* OgreHardwareBuffer_lock( void* buffer, int options )
{
	return OgreHardwareBuffer_lock2( buffer, 0, (int)B( buffer )->data.size(), options );
}

EXPORT void OgreHardwareBuffer_unlock( void* buffer )
{
	B( buffer )->locked = false;
}

EXPORT void OgreHardwareVertexBufferSharedPtr_Delete( void* holder ) { delete H( holder ); }
EXPORT void* OgreHardwareVertexBufferSharedPtr_castToHardwareBuffer( void* holder ) { return H( holder )->buffer.get(); }
EXPORT int OgreHardwareVertexBufferSharedPtr_getNumVertices( void* holder ) { return H( holder )->buffer->numVertices; }
EXPORT int OgreHardwareVertexBufferSharedPtr_getVertexSize( void* holder ) { return H( holder )->buffer->vertexSize; }

EXPORT void OgreHardwareIndexBufferSharedPtr_Delete( void* holder ) { delete H( holder ); }
EXPORT void* OgreHardwareIndexBufferSharedPtr_castToHardwareBuffer( void* holder ) { return H( holder )->buffer.get(); }
EXPORT int OgreHardwareIndexBufferSharedPtr_getType( void* holder ) { return H( holder )->buffer->indexType; }
EXPORT int OgreHardwareIndexBufferSharedPtr_getNumIndexes( void* holder ) { return H( holder )->buffer->numIndexes; }
EXPORT int OgreHardwareIndexBufferSharedPtr_getIndexSize( void* holder ) { return IndexSize( H( holder )->buffer->indexType ); }

/////////////////////////////////////////////////////////////////////////////////////////////////
// vertex elements and declarations

EXPORT int OgreVertexElement_getTypeSize( int type ) { return VertexElementTypeSize( type ); }

EXPORT int OgreVertexElement_getTypeCount( int type )
{
	//float1..4, colour, short1..4, ubyte4, colour ARGB, colour ABGR
	static const int counts[] = { 1, 2, 3, 4, 1, 1, 2, 3, 4, 4, 1, 1 };
	return type >= 0 && type < 12 ? counts[ type ] : 0;
}

EXPORT int OgreVertexElement_getBaseType( int type )
{
	if( type >= 0 && type <= 3 )
		return 0; //float1
	if( type >= 5 && type <= 8 )
		return 5; //short1
	return type;
}

EXPORT int OgreVertexElement_multiplyTypeCount( int baseType, int count )
{
	if( baseType == 0 && count >= 1 && count <= 4 )
		return count - 1;
	if( baseType == 5 && count >= 1 && count <= 4 )
		return 5 + count - 1;
	return baseType;
}

int VertexDeclaration::VertexSize( int source ) const
{
	int size = 0;
	for( const VertexElement& element : elements )
		if( element.source == source )
			size += VertexElementTypeSize( element.type );
	return size;
}

static VertexDeclaration* D( void* p ) { return (VertexDeclaration*)p; }

EXPORT void OgreVertexDeclaration_addElement( void* declaration, int source, int offset, int type, int semantic, int index )
{
	D( declaration )->elements.push_back( { source, offset, type, semantic, index } );
}

EXPORT void OgreVertexDeclaration_insertElement( void* declaration, int position, int source, int offset, int type, int semantic, int index )
{
	auto& elements = D( declaration )->elements;
	position = std::min( std::max( position, 0 ), (int)elements.size() );
	elements.insert( elements.begin() + position, { source, offset, type, semantic, index } );
}

EXPORT void OgreVertexDeclaration_modifyElement( void* declaration, int elementIndex, int source, int offset, int type, int semantic, int index )
{
	auto& elements = D( declaration )->elements;
	if( elementIndex >= 0 && elementIndex < (int)elements.size() )
		elements[ elementIndex ] = { source, offset, type, semantic, index };
}

EXPORT void OgreVertexDeclaration_removeElement( void* declaration, int elementIndex )
{
	auto& elements = D( declaration )->elements;
	if( elementIndex >= 0 && elementIndex < (int)elements.size() )
		elements.erase( elements.begin() + elementIndex );
}

EXPORT void OgreVertexDeclaration_removeElement2( void* declaration, int semantic, int index )
{
	auto& elements = D( declaration )->elements;
	elements.erase( std::remove_if( elements.begin(), elements.end(),
		[&]( const VertexElement& e ) { return e.semantic == semantic && e.index == index; } ), elements.end() );
}

EXPORT void OgreVertexDeclaration_removeAllElements( void* declaration )
{
	D( declaration )->elements.clear();
}

EXPORT int OgreVertexDeclaration_getElementCount( void* declaration )
{
	return (int)D( declaration )->elements.size();
}

EXPORT void OgreVertexDeclaration_getElement( void* declaration, int elementIndex, int* source, int* offset, int* type, int* semantic, int* index )
{
	const VertexElement& e = D( declaration )->elements.at( elementIndex );
	*source = e.source;
	*offset = e.offset;
	*type = e.type;
	*semantic = e.semantic;
	*index = e.index;
}

EXPORT int OgreVertexDeclaration_getMaxSource( void* declaration )
{
	int result = 0;
	for( const VertexElement& e : D( declaration )->elements )
		result = std::max( result, e.source );
	return result;
}

EXPORT int OgreVertexDeclaration_getVertexSize( void* declaration, int source )
{
	return D( declaration )->VertexSize( source );
}

// Orders the elements by source, then semantic, then index.
EXPORT void OgreVertexDeclaration_sort( void* declaration )
{
	auto& elements = D( declaration )->elements;
	std::stable_sort( elements.begin(), elements.end(), []( const VertexElement& a, const VertexElement& b )
	{
		if( a.source != b.source )
			return a.source < b.source;
		if( a.semantic != b.semantic )
			return a.semantic < b.semantic;
		return a.index < b.index;
	} );
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// vertex buffer binding

static VertexBufferBinding* VB( void* p ) { return (VertexBufferBinding*)p; }

EXPORT void OgreVertexBufferBinding_setBinding( void* binding, int index, void* holder )
{
	VB( binding )->bindings[ index ] = H( holder )->buffer;
}

EXPORT void OgreVertexBufferBinding_unsetBinding( void* binding, int index )
{
	VB( binding )->bindings.erase( index );
}

EXPORT void OgreVertexBufferBinding_unsetAllBindings( void* binding )
{
	VB( binding )->bindings.clear();
}

EXPORT BOOLRET OgreVertexBufferBinding_isBufferBound( void* binding, int index )
{
	return RB( VB( binding )->bindings.count( index ) != 0 );
}

EXPORT int OgreVertexBufferBinding_getBufferCount( void* binding )
{
	return (int)VB( binding )->bindings.size();
}

// A new SharedPtr handle of the bound buffer, or NULL.
EXPORT void* OgreVertexBufferBinding_getBuffer( void* binding, int index )
{
	auto it = VB( binding )->bindings.find( index );
	return it != VB( binding )->bindings.end() ? new HardwareBufferHolder{ it->second } : nullptr;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// vertex data

static HardwareBufferPtr CopyBuffer( const HardwareBufferPtr& buffer )
{
	return std::make_shared<HardwareBuffer>( *buffer );
}

VertexData* VertexData::Clone( bool copyData ) const
{
	VertexData* result = new VertexData();
	*result->declaration = *declaration;
	result->vertexStart = vertexStart;
	result->vertexCount = vertexCount;
	for( auto& pair : binding.bindings )
		result->binding.bindings[ pair.first ] = copyData ? CopyBuffer( pair.second ) : pair.second;
	return result;
}

static VertexData* VD( void* p ) { return (VertexData*)p; }

EXPORT void* OgreVertexData_New( void* root ) { return new VertexData(); }
EXPORT void OgreVertexData_Delete( void* vertexData ) { delete VD( vertexData ); }
EXPORT void* OgreVertexData_clone( void* vertexData, B8 copyData ) { return VD( vertexData )->Clone( copyData != 0 ); }
EXPORT void* OgreVertexData_getVertexDeclaration( void* vertexData ) { return VD( vertexData )->declaration; }
EXPORT void* OgreVertexData_getVertexBufferBinding( void* vertexData ) { return &VD( vertexData )->binding; }
EXPORT int OgreVertexData_getVertexStart( void* vertexData ) { return VD( vertexData )->vertexStart; }
EXPORT void OgreVertexData_setVertexStart( void* vertexData, int value ) { VD( vertexData )->vertexStart = value; }
EXPORT int OgreVertexData_getVertexCount( void* vertexData ) { return VD( vertexData )->vertexCount; }
EXPORT void OgreVertexData_setVertexCount( void* vertexData, int value ) { VD( vertexData )->vertexCount = value; }

/////////////////////////////////////////////////////////////////////////////////////////////////
// index data

IndexData* IndexData::Clone( bool copyData ) const
{
	IndexData* result = new IndexData();
	result->indexStart = indexStart;
	result->indexCount = indexCount;
	if( indexBuffer )
		result->indexBuffer = copyData ? CopyBuffer( indexBuffer ) : indexBuffer;
	return result;
}

static IndexData* ID( void* p ) { return (IndexData*)p; }

EXPORT void* OgreIndexData_New( void* root ) { return new IndexData(); }
EXPORT void OgreIndexData_Delete( void* indexData ) { delete ID( indexData ); }
EXPORT void* OgreIndexData_clone( void* indexData, B8 copyData ) { return ID( indexData )->Clone( copyData != 0 ); }
EXPORT int OgreIndexData_getIndexStart( void* indexData ) { return ID( indexData )->indexStart; }
EXPORT void OgreIndexData_setIndexStart( void* indexData, int value ) { ID( indexData )->indexStart = value; }
EXPORT int OgreIndexData_getIndexCount( void* indexData ) { return ID( indexData )->indexCount; }
EXPORT void OgreIndexData_setIndexCount( void* indexData, int value ) { ID( indexData )->indexCount = value; }
EXPORT void OgreIndexData_setIndexBuffer( void* indexData, void* holder ) { ID( indexData )->indexBuffer = H( holder )->buffer; }
EXPORT void OgreIndexData_resetIndexBuffer( void* indexData ) { ID( indexData )->indexBuffer.reset(); }

// A new SharedPtr handle of the index buffer, or NULL.
EXPORT void* OgreIndexData_getIndexBuffer( void* indexData )
{
	return ID( indexData )->indexBuffer ? new HardwareBufferHolder{ ID( indexData )->indexBuffer } : nullptr;
}
