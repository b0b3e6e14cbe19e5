// Stand-in for the native renderer: the vector, quaternion, matrix and box math of the stand-in's
// scene objects.
#include "world.h"

String16 Utf8To16( const std::string& s )
{
	String16 result;
	for( size_t i = 0; i < s.size(); )
	{
		uint32_t c = (uint8_t)s[ i ];
		int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		c &= extra == 3 ? 0x07 : extra == 2 ? 0x0F : extra == 1 ? 0x1F : 0x7F;
		i++;
		for( int n = 0; n < extra && i < s.size(); n++, i++ )
			c = ( c << 6 ) | ( (uint8_t)s[ i ] & 0x3F );
		if( c >= 0x10000 )
		{
			c -= 0x10000;
			result += (char16_t)( 0xD800 + ( c >> 10 ) );
			result += (char16_t)( 0xDC00 + ( c & 0x3FF ) );
		}
		else
			result += (char16_t)c;
	}
	return result;
}

Quat Quat::FromAxes( const Vec3& xa, const Vec3& ya, const Vec3& za )
{
	//rotation matrix with the axes as columns
	float m[ 3 ][ 3 ] = { { xa.x, ya.x, za.x }, { xa.y, ya.y, za.y }, { xa.z, ya.z, za.z } };
	float trace = m[ 0 ][ 0 ] + m[ 1 ][ 1 ] + m[ 2 ][ 2 ];
	Quat q;
	if( trace > 0 )
	{
		float root = std::sqrt( trace + 1.0f );
		q.w = 0.5f * root;
		root = 0.5f / root;
		q.x = ( m[ 2 ][ 1 ] - m[ 1 ][ 2 ] ) * root;
		q.y = ( m[ 0 ][ 2 ] - m[ 2 ][ 0 ] ) * root;
		q.z = ( m[ 1 ][ 0 ] - m[ 0 ][ 1 ] ) * root;
	}
	else
	{
		static const int next[ 3 ] = { 1, 2, 0 };
		int i = 0;
		if( m[ 1 ][ 1 ] > m[ 0 ][ 0 ] )
			i = 1;
		if( m[ 2 ][ 2 ] > m[ i ][ i ] )
			i = 2;
		int j = next[ i ], k = next[ j ];
		float root = std::sqrt( m[ i ][ i ] - m[ j ][ j ] - m[ k ][ k ] + 1.0f );
		float* xyz[ 3 ] = { &q.x, &q.y, &q.z };
		*xyz[ i ] = 0.5f * root;
		root = 0.5f / root;
		q.w = ( m[ k ][ j ] - m[ j ][ k ] ) * root;
		*xyz[ j ] = ( m[ j ][ i ] + m[ i ][ j ] ) * root;
		*xyz[ k ] = ( m[ k ][ i ] + m[ i ][ k ] ) * root;
	}
	return q.Normalized();
}

Quat Quat::RotationBetween( const Vec3& from, const Vec3& to )
{
	Vec3 v0 = from.Normalized(), v1 = to.Normalized();
	float d = v0.Dot( v1 );
	if( d >= 1.0f - 1e-6f )
		return Identity();
	if( d < -1.0f + 1e-6f )
	{
		//opposite: turn half round an axis perpendicular to from
		Vec3 axis = Vec3{ 1, 0, 0 }.Cross( v0 );
		if( axis.Length() < 1e-6f )
			axis = Vec3{ 0, 1, 0 }.Cross( v0 );
		axis = axis.Normalized();
		return { 0, axis.x, axis.y, axis.z };
	}
	float s = std::sqrt( ( 1 + d ) * 2 );
	Vec3 c = v0.Cross( v1 ) * ( 1.0f / s );
	return Quat{ s * 0.5f, c.x, c.y, c.z }.Normalized();
}

Mat4 Mat4::FromTransform( const Vec3& position, const Vec3& scale, const Quat& q )
{
	Vec3 xa = q * Vec3{ 1, 0, 0 }, ya = q * Vec3{ 0, 1, 0 }, za = q * Vec3{ 0, 0, 1 };
	Mat4 r = Identity();
	r.m[ 0 ][ 0 ] = xa.x * scale.x; r.m[ 0 ][ 1 ] = ya.x * scale.y; r.m[ 0 ][ 2 ] = za.x * scale.z;
	r.m[ 1 ][ 0 ] = xa.y * scale.x; r.m[ 1 ][ 1 ] = ya.y * scale.y; r.m[ 1 ][ 2 ] = za.y * scale.z;
	r.m[ 2 ][ 0 ] = xa.z * scale.x; r.m[ 2 ][ 1 ] = ya.z * scale.y; r.m[ 2 ][ 2 ] = za.z * scale.z;
	r.m[ 0 ][ 3 ] = position.x; r.m[ 1 ][ 3 ] = position.y; r.m[ 2 ][ 3 ] = position.z;
	return r;
}

Mat4 Mat4::Inverse() const
{
	//Gauss-Jordan elimination with partial pivoting
	float a[ 4 ][ 8 ];
	for( int i = 0; i < 4; i++ )
		for( int j = 0; j < 4; j++ )
		{
			a[ i ][ j ] = m[ i ][ j ];
			a[ i ][ j + 4 ] = i == j ? 1.0f : 0.0f;
		}
	for( int c = 0; c < 4; c++ )
	{
		int pivot = c;
		for( int r = c + 1; r < 4; r++ )
			if( std::fabs( a[ r ][ c ] ) > std::fabs( a[ pivot ][ c ] ) )
				pivot = r;
		if( std::fabs( a[ pivot ][ c ] ) < 1e-12f )
			return Identity();
		for( int j = 0; j < 8; j++ )
			std::swap( a[ c ][ j ], a[ pivot ][ j ] );
		float inv = 1.0f / a[ c ][ c ];
		for( int j = 0; j < 8; j++ )
			a[ c ][ j ] *= inv;
		for( int r = 0; r < 4; r++ )
		{
			if( r == c )
				continue;
			float f = a[ r ][ c ];
			for( int j = 0; j < 8; j++ )
				a[ r ][ j ] -= f * a[ c ][ j ];
		}
	}
	Mat4 r;
	for( int i = 0; i < 4; i++ )
		for( int j = 0; j < 4; j++ )
			r.m[ i ][ j ] = a[ i ][ j + 4 ];
	return r;
}

void Box::Merge( const Vec3& p )
{
	if( isNull )
	{
		minimum = maximum = p;
		isNull = false;
		return;
	}
	minimum = { std::min( minimum.x, p.x ), std::min( minimum.y, p.y ), std::min( minimum.z, p.z ) };
	maximum = { std::max( maximum.x, p.x ), std::max( maximum.y, p.y ), std::max( maximum.z, p.z ) };
}

void Box::Merge( const Box& b )
{
	if( b.isNull )
		return;
	Merge( b.minimum );
	Merge( b.maximum );
}

Box Box::Transformed( const Mat4& m ) const
{
	Box result;
	if( isNull )
		return result;
	for( int i = 0; i < 8; i++ )
	{
		Vec3 corner = { ( i & 1 ) ? maximum.x : minimum.x, ( i & 2 ) ? maximum.y : minimum.y, ( i & 4 ) ? maximum.z : minimum.z };
		result.Merge( m.TransformPoint( corner ) );
	}
	return result;
}

int VertexElementTypeSize( int type )
{
	//float1..4, colour, short1..4, ubyte4, colour ARGB, colour ABGR
	static const int sizes[] = { 4, 8, 12, 16, 4, 2, 4, 6, 8, 4, 4, 4 };
	return type >= 0 && type < 12 ? sizes[ type ] : 0;
}

int IndexSize( int indexType )
{
	return indexType == 0 ? 2 : 4;
}
