/*
 * Defines the contract for drawing generated geometry. An implementation hands out materials and
 * blocks; callers fill a block with triangles, meshes or primitive shapes, then place blocks into
 * a scene between BeginScene and EndScene, and ClearScene empties it. Blocks are fetched by a
 * caching key or created uncached. Materials come either from a name or from a MaterialParameters
 * set. A parameter set is frozen the first time it creates a material, keeping its cached hash
 * stable so implementations can compare sets. Convenience overloads fill in identity transforms
 * and null materials before calling the abstract members.
 */
using System;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Represents dynamic mesh manager for using dynamically generated mesh for some purposes, debug drawing, visual attributes of actors.
	/// </summary>
	public abstract class DynamicMeshManager
	{
		/// <summary>
		/// Releases dynamic mesh manager.
		/// </summary>
		public abstract void Dispose();

		/// <summary>
		/// Flags defining components of vertex.
		/// </summary>
		[Flags]
		public enum VertexComponents
		{
			/// <summary>
			/// Each value is its own bit, so components combine with |: Normal | TexCoord0 is 5,
			/// and all seven flags together are 127. Position has no flag; every Vertex carries
			/// one.
			/// </summary>
			Normal = 1,
			Color = 2,
			TexCoord0 = 4,
			TexCoord1 = 8,
			TexCoord2 = 16,
			TexCoord3 = 32,
			Tangent = 64
		}

		/// <summary>
		/// Represents the created and compiled block, which can be drawn into the scene.
		/// </summary>
		public abstract class Block
		{
			/// <summary>
			/// Gets the compilation of block is completed.
			/// </summary>
			/// <returns>Is compilation of block completed.</returns>
			public abstract bool IsCompiled();

			/// <summary>
			/// Adds the triangles into dynamic mesh manager block. This structure is allowed to draw the new trangles into the existing block.
			/// </summary>
			/// <param name="allowBatching">Parameter for privileges the rendering batch.</param>
			/// <param name="vertices">Represents the array of vertices representing a set of triangles.</param>
			/// <param name="vertexComponents">Represents the components of vertex.</param>
			/// <param name="indices">Represents the array of indicies representing a set of triangles.</param>
			/// <param name="position">Represents the position of the specified triangles.</param>
			/// <param name="rotation">Represents the rotation of the specified triangles.</param>
			/// <param name="scale">Represents the scale of the specified triangles.</param>
			/// <param name="material">Represents the data of material.</param>
			public abstract void AddTriangles( bool allowBatching, Vertex[] vertices, VertexComponents vertexComponents,
				int[] indices,
				Vec3 position, Quat rotation, Vec3 scale, MaterialData material );

			/// <summary>
			/// Adds the triangles into dynamic mesh manager block. This structure is allowed to draw the new trangles into the existing block.
			/// </summary>
			/// <param name="allowBatching">Parameter for privileges the rendering batch.</param>
			/// <param name="vertices">Represents the array of vertices representing a set of triangles.</param>
			/// <param name="rotation">Represents the rotation of the specified triangles.</param>
			/// <param name="scale">Represents the scale of the specified triangles.</param>
			/// <param name="indices">Represents the array of indicies representing a set of triangles.</param>
			/// <param name="position">Represents the position of the specified triangles.</param>
			/// <param name="vertexComponents">Represents the components of vertex.</param>
			public void AddTriangles( bool allowBatching, Vertex[] vertices, VertexComponents vertexComponents,
				int[] indices,
				Vec3 position, Quat rotation, Vec3 scale )
			{
				// Passes null as the material, so a caller without a material still reaches the
				// one abstract Vertex overload every implementation supplies.
				AddTriangles( allowBatching, vertices, vertexComponents, indices, position, rotation, scale, null );
			}

			/// <summary>
			/// Adds the triangles into dynamic mesh manager block. This structure is allowed to draw the new trangles into the existing block.
			/// </summary>
			/// <param name="allowBatching">Parameter for privileges the rendering batch.</param>
			/// <param name="vertices">Represents the array of vertices representing a set of triangles.</param>
			/// <param name="indices">Represents the array of indicies representing a set of triangles.</param>
			/// <param name="vertexComponents">Represents the components of vertex.</param>
			public void AddTriangles( bool allowBatching, Vertex[] vertices, VertexComponents vertexComponents,
				int[] indices )
			{
				// Zero position, identity rotation and unit scale form the identity transform, so
				// a vertex stored at (1, 2, 3) is passed on to be placed at (1, 2, 3).
				AddTriangles( allowBatching, vertices, vertexComponents, indices, Vec3.Zero, Quat.Identity, Vec3.One, null );
			}

			/// <summary>
			/// Adds the triangles into dynamic mesh manager block. This structure is allowed to draw the new trangles into the existing block.
			/// </summary>
			/// <param name="allowBatching">Parameter for privileges the rendering batch.</param>
			/// <param name="vertices">Represents the array of position vertices representing a set of triangles.</param>
			/// <param name="indices">Represents the array of indices representing a set of triangles.</param>
			/// <param name="position">Represents the position of the specified triangles.</param>
			/// <param name="rotation">Represents the rotation of the specified triangles.</param>
			/// <param name="scale">Represents the scale of the specified triangles.</param>
			/// <param name="material">Represents the data of material.</param>
			public abstract void AddTriangles( bool allowBatching, Vec3[] vertices, int[] indices,
				Vec3 position, Quat rotation, Vec3 scale, MaterialData material );

			/// <summary>
			/// Adds the triangles into dynamic mesh manager block. This structure is allowed to draw the new trangles into the existing block.
			/// </summary>
			/// <param name="allowBatching">Parameter for privileges the rendering batch.</param>
			/// <param name="vertices">Represents the array of position vertices representing a set of triangles.</param>
			/// <param name="indices">Represents the array of indices representing a set of triangles.</param>
			/// <param name="position">Represents the position of the specified triangles.</param>
			/// <param name="rotation">Represents the rotation of the specified triangles.</param>
			/// <param name="scale">Represents the scale of the specified triangles.</param>
			public void AddTriangles( bool allowBatching, Vec3[] vertices, int[] indices,
				Vec3 position, Quat rotation, Vec3 scale )
			{
				// Mirrors the Vertex-array overloads for bare positions: the given transform is
				// kept and the material becomes null.
				AddTriangles( allowBatching, vertices, indices, position, rotation, scale, null );
			}

			/// <summary>
			/// Adds the triangles into dynamic mesh manager block. This structure is allowed to draw the new trangles into the existing block.
			/// </summary>
			/// <param name="allowBatching">Parameter for privileges the rendering batch.</param>
			/// <param name="vertices">Represents the array of position vertices representing a set of triangles.</param>
			/// <param name="indices">Represents the array of indices representing a set of triangles.</param>
			public void AddTriangles( bool allowBatching, Vec3[] vertices, int[] indices )
			{
				// Only positions reach the implementation here, with the identity transform and no
				// material. Normals, colours and texture coordinates need the Vertex overloads.
				AddTriangles( allowBatching, vertices, indices, Vec3.Zero, Quat.Identity, Vec3.One, null );
			}

			/// <summary>
			/// Adds the mesh into dynamic mesh manager block. This structure is allowed to draw the new mesh into the existing block.
			/// </summary>
			/// <param name="allowBatching">Parameter for privileges the rendering batch.</param>
			/// <param name="meshName">Represents the name of the specified mesh.</param>
			/// <param name="position">Represents the position of the specified mesh.</param>
			/// <param name="rotation">Represents the rotation of the specified mesh.</param>
			/// <param name="scale">Represents the scale of the specified mesh.</param>
			/// <param name="overrideMaterial">Represents the overrided material of the specified mesh.</param>
			public abstract void AddMesh( bool allowBatching, string meshName,
				Vec3 position, Quat rotation, Vec3 scale, MaterialData overrideMaterial );

			/// <summary>
			/// Adds the mesh into dynamic mesh manager block. This structure is allowed to draw the new mesh into the existing block.
			/// </summary>
			/// <param name="allowBatching">Parameter for privileges the rendering batch.</param>
			/// <param name="meshName">Represents the name of the specified mesh.</param>
			/// <param name="position">Represents the position of the specified mesh.</param>
			/// <param name="rotation">Represents the rotation of the specified mesh.</param>
			/// <param name="scale">Represents the scale of the specified mesh.</param>
			public void AddMesh( bool allowBatching, string meshName,
				Vec3 position, Quat rotation, Vec3 scale )
			{
				// Keeps the caller's transform and passes null as overrideMaterial.
				AddMesh( allowBatching, meshName, position, rotation, scale, null );
			}

			/// <summary>
			/// Adds the mesh into dynamic mesh manager block. This structure is allowed to draw the new mesh into the existing block.
			/// </summary>
			/// <param name="allowBatching">Parameter for privileges the rendering batch.</param>
			/// <param name="meshName">Represents the name of the specified mesh.</param>
			public void AddMesh( bool allowBatching, string meshName )
			{
				// Identity transform: the named mesh is passed at the origin, unrotated and at
				// unit scale, with null as overrideMaterial.
				AddMesh( allowBatching, meshName, Vec3.Zero, Quat.Identity, Vec3.One, null );
			}

			/// <summary>
			/// Adds the box into dynamic mesh manager block. This structure is allowed to draw the new box into the existing block.
			/// </summary>
			/// <param name="allowBatching">Parameter for privileges the rendering batch.</param>
			/// <param name="box">Represents the specified box.</param>
			/// <param name="material">Represents the data of material.</param>
			public abstract void AddBox( bool allowBatching, Box box, MaterialData material );

			/// <summary>
			/// Adds the sphere into dynamic mesh manager block. This structure is allowed to draw the new sphere into the existing block.
			/// </summary>
			/// <param name="allowBatching">Parameter for privileges the rendering batch.</param>
			/// <param name="position">Represents the position of the specified sphere.</param>
			/// <param name="rotation">Represents the rotation of the specified sphere.</param>
			/// <param name="radius">Represents the radius of the specified sphere.</param>
			/// <param name="hSegments">Represents the horizontall segments of the specified sphere.</param>
			/// <param name="vSegments">Represents the vertical segments of the specified sphere.</param>
			/// <param name="material">Represents the data of material.</param>
			public abstract void AddSphere( bool allowBatching, Vec3 position, Quat rotation, float radius,
				int hSegments, int vSegments, MaterialData material );

			/// <summary>
			/// Adds the cone into dynamic mesh manager block. This structure is allowed to draw the new cone into the existing block.
			/// </summary>
			/// <param name="allowBatching">Parameter for privileges the rendering batch.</param>
			/// <param name="position">Represents the position of the specified cone.</param>
			/// <param name="rotation">Represents the rotation of the specified cone.</param>
			/// <param name="length">Represents the length of the specified cone.</param>
			/// <param name="radius">Represents the radius of the specified cone.</param>
			/// <param name="segments">Represents the triangle count of the specified cone.</param>
			/// <param name="addSide">Represents the boolean value of side mesh genration.</param>
			/// <param name="addBottom">Represents the boolean value of bottom mesh genration.</param>
			/// <param name="material">Represents the data of material.</param>
			public abstract void AddCone( bool allowBatching, Vec3 position, Quat rotation, float length, float radius,
				int segments, bool addSide, bool addBottom, MaterialData material );

			/// <summary>
			/// Adds the capsule into dynamic mesh manager block. This structure is allowed to draw the new capsule into the existing block.
			/// </summary>
			/// <param name="allowBatching">Parameter for privileges the rendering batch.</param>
			/// <param name="position">Represents the position of the specified capsule.</param>
			/// <param name="rotation">Represents the rotation of the specified capsule.</param>
			/// <param name="length">Represents the length of the specified capsule.</param>
			/// <param name="radius">Represents the radius of the specified capsule.</param>
			/// <param name="hSegments">Represents the horizontall segments of the specified capsule.</param>
			/// <param name="vSegments">Represents the vertical segments of the specified capsule/</param>
			/// <param name="material">Represents the data of material.</param>
			public abstract void AddCapsule( bool allowBatching, Vec3 position, Quat rotation, float length,
				float radius, int hSegments, int vSegments, MaterialData material );

			/// <summary>
			/// Unlike the shapes above, cylinder and line have no shorter overloads, so every call
			/// supplies its segment counts, part flags and material itself.
			/// </summary>
			public abstract void AddCylinder( bool allowBatching, Vec3 position, Quat rotation, float height,
				float radius, int segments, bool addTop, bool addSide, bool addBottom, MaterialData material );

			public abstract void AddLine( bool allowBatching, Vec3 start, Vec3 end, float thickness,
				int segments, bool addCaps, MaterialData material );
		}

		/// <summary>
		/// Represents material creation parameters.
		/// </summary>
		public class MaterialParameters
		{
			/// <summary>
			/// Becomes true the first time CreateMaterial(MaterialParameters) receives this object,
			/// and nothing here resets it. After that each setter calls Log.Fatal, and GetHashCode
			/// returns the snapshot below instead of recomputing.
			/// </summary>
			internal bool usedForMaterialCreation;
			/// <summary>
			/// Snapshot of GetHashCodeNotUsed taken at first use; it is 0 until then. Equals reads
			/// this field directly rather than calling GetHashCode.
			/// </summary>
			internal int hashCode;

			/// <summary>
			/// Represents blending specifications.
			/// </summary>
			public enum BlendingTypes
			{
				/// <summary>
				/// Opaque is the first member and the default, so it contributes 0 to the hash;
				/// AlphaAdd and AlphaBlend contribute 1 and 2.
				/// </summary>
				Opaque,
				AlphaAdd,
				AlphaBlend
			}

			/// <summary>
			/// The defaults describe an opaque, lit, fogged, single-sided surface that receives
			/// shadows and writes and tests depth. It has a white diffuse colour, a black specular
			/// colour with shininess 20, and no diffuse map.
			/// </summary>
			BlendingTypes blending = BlendingTypes.Opaque;
			bool lighting = true;
			bool allowFog = true;
			bool doubleSided;
			bool receiveShadows = true;
			bool depthWrite = true;
			bool depthCheck = true;
			bool diffuseUseVertexColor;
			ColorValue diffuseColor = new ColorValue( 1, 1, 1 );
			ColorValue specularColor = new ColorValue( 0, 0, 0 );
			float specularShininess = 20;
			string diffuseMap = "";
			bool diffuseMapClamp;

			/// <summary>
			/// Represents blending value.
			/// </summary>
			public BlendingTypes Blending
			{
				get { return blending; }
				set
				{
					// Every setter repeats this guard: once the object has created a material, a
					// change is reported through Log.Fatal, because hashCode was fixed at that
					// moment and would no longer describe the fields.
					if( usedForMaterialCreation )
						Log.Fatal( "DynamicMeshManager: MaterialParameters: Unable to change parameters after using." );
					blending = value;
				}
			}

			/// <summary>
			/// Represents lighting value.
			/// </summary>
			public bool Lighting
			{
				get { return lighting; }
				set
				{
					if( usedForMaterialCreation )
						Log.Fatal( "DynamicMeshManager: MaterialParameters: Unable to change parameters after using." );
					lighting = value;
				}
			}


			/// <summary>
			/// Represents allow fog value.
			/// </summary>
			public bool AllowFog
			{
				get { return allowFog; }
				set
				{
					if( usedForMaterialCreation )
						Log.Fatal( "DynamicMeshManager: MaterialParameters: Unable to change parameters after using." );
					allowFog = value;
				}
			}


			/// <summary>
			/// Represents double sided value.
			/// </summary>
			public bool DoubleSided
			{
				get { return doubleSided; }
				set
				{
					if( usedForMaterialCreation )
						Log.Fatal( "DynamicMeshManager: MaterialParameters: Unable to change parameters after using." );
					doubleSided = value;
				}
			}

			/// <summary>
			/// Represents receive shadow value.
			/// </summary>
			public bool ReceiveShadows
			{
				get { return receiveShadows; }
				set
				{
					if( usedForMaterialCreation )
						Log.Fatal( "DynamicMeshManager: MaterialParameters: Unable to change parameters after using." );
					receiveShadows = value;
				}
			}

			/// <summary>
			/// Represents depth write value.
			/// </summary>
			public bool DepthWrite
			{
				get { return depthWrite; }
				set
				{
					if( usedForMaterialCreation )
						Log.Fatal( "DynamicMeshManager: MaterialParameters: Unable to change parameters after using." );
					depthWrite = value;
				}
			}

			/// <summary>
			/// Represents depth test value.
			/// </summary>
			public bool DepthTest
			{
				// The public name is DepthTest, but the value lives in depthCheck; both the hash
				// and Equals include it.
				get { return depthCheck; }
				set
				{
					if( usedForMaterialCreation )
						Log.Fatal( "DynamicMeshManager: MaterialParameters: Unable to change parameters after using." );
					depthCheck = value;
				}
			}


			/// <summary>
			/// Represents diffuse use vertex color value.
			/// </summary>
			public bool DiffuseUseVertexColor
			{
				get { return diffuseUseVertexColor; }
				set
				{
					if( usedForMaterialCreation )
						Log.Fatal( "DynamicMeshManager: MaterialParameters: Unable to change parameters after using." );
					diffuseUseVertexColor = value;
				}
			}

			/// <summary>
			/// Represents diffuse color value.
			/// </summary>
			public ColorValue DiffuseColor
			{
				get { return diffuseColor; }
				set
				{
					if( usedForMaterialCreation )
						Log.Fatal( "DynamicMeshManager: MaterialParameters: Unable to change parameters after using." );
					diffuseColor = value;
				}
			}

			/// <summary>
			/// Represents specular color value.
			/// </summary>
			public ColorValue SpecularColor
			{
				get { return specularColor; }
				set
				{
					if( usedForMaterialCreation )
						Log.Fatal( "DynamicMeshManager: MaterialParameters: Unable to change parameters after using." );
					specularColor = value;
				}
			}

			/// <summary>
			/// Represents specular shininess value.
			/// </summary>
			public float SpecularShininess
			{
				get { return specularShininess; }
				set
				{
					if( usedForMaterialCreation )
						Log.Fatal( "DynamicMeshManager: MaterialParameters: Unable to change parameters after using." );
					specularShininess = value;
				}
			}


			/// <summary>
			/// Represents diffuse map value.
			/// </summary>
			public string DiffuseMap
			{
				get { return diffuseMap; }
				set
				{
					if( usedForMaterialCreation )
						Log.Fatal( "DynamicMeshManager: MaterialParameters: Unable to change parameters after using." );
					diffuseMap = value;
				}
			}

			/// <summary>
			/// Represents diffuse map clamp value.
			/// </summary>
			public bool DiffuseMapClamp
			{
				get { return diffuseMapClamp; }
				set
				{
					if( usedForMaterialCreation )
						Log.Fatal( "DynamicMeshManager: MaterialParameters: Unable to change parameters after using." );
					diffuseMapClamp = value;
				}
			}

			internal int GetHashCodeNotUsed()
			{
				// Combines the field hashes with XOR. A bool hashes to 1 or 0 and an enum to its
				// value, so with the defaults the seven flags fold to 1 and Opaque adds 0. Turning
				// off both Lighting and AllowFog still folds to 1, so such sets share a hash and
				// Equals must tell them apart.
				int hashCode2 = blending.GetHashCode() ^
								lighting.GetHashCode() ^
								allowFog.GetHashCode() ^
								doubleSided.GetHashCode() ^
								receiveShadows.GetHashCode() ^
								depthWrite.GetHashCode() ^
								depthCheck.GetHashCode() ^
								diffuseUseVertexColor.GetHashCode() ^
								diffuseColor.GetHashCode() ^
								specularColor.GetHashCode() ^
								specularShininess.GetHashCode();
				// With no diffuse map set, neither the map name nor the clamp flag enters the
				// hash, so two sets differing only in DiffuseMapClamp hash alike. Equals still
				// compares both, so equal sets always hash equally.
				if( !string.IsNullOrEmpty( diffuseMap ) )
					hashCode2 ^= diffuseMap.GetHashCode() ^
								 diffuseMapClamp.GetHashCode();
				return hashCode2;
			}

			/// <summary>
			/// A used set returns the snapshot taken at first use. An unused set is hashed fresh
			/// from its fields on every call, so its hash follows each change.
			/// </summary>
			public override int GetHashCode()
			{
				if( usedForMaterialCreation )
					return hashCode;
				else
					return GetHashCodeNotUsed();
			}

			/// <summary>
			/// Checks the cached hashCode fields first as a quick reject, then compares each
			/// property in turn and returns false at the first difference. For two sets both used
			/// to create materials, differing snapshots end the check at once.
			/// </summary>
			public static bool Equals( MaterialParameters parameters1, MaterialParameters parameters2 )
			{
				if( parameters1.hashCode != parameters2.hashCode )
					return false;
				// The remaining checks go through the public getters, which read the same fields
				// the hash combines.
				if( parameters1.Blending != parameters2.Blending )
					return false;
				if( parameters1.Lighting != parameters2.Lighting )
					return false;
				if( parameters1.AllowFog != parameters2.AllowFog )
					return false;
				if( parameters1.DoubleSided != parameters2.DoubleSided )
					return false;
				if( parameters1.ReceiveShadows != parameters2.ReceiveShadows )
					return false;
				if( parameters1.DepthWrite != parameters2.DepthWrite )
					return false;
				if( parameters1.DepthTest != parameters2.DepthTest )
					return false;
				if( parameters1.DiffuseUseVertexColor != parameters2.DiffuseUseVertexColor )
					return false;
				if( parameters1.DiffuseColor != parameters2.DiffuseColor )
					return false;
				if( parameters1.SpecularColor != parameters2.SpecularColor )
					return false;
				// Shininess is compared exactly as a float, so 20 and 20.0001 count as different
				// parameters.
				if( parameters1.SpecularShininess != parameters2.SpecularShininess )
					return false;

				// String != compares contents, so separately built names with the same text match.
				// Null and an empty name still differ here, though the hash treats both as no map.
				if( parameters1.DiffuseMap != parameters2.DiffuseMap )
					return false;
				if( parameters1.DiffuseMapClamp != parameters2.DiffuseMapClamp )
					return false;

				return true;
			}

			/// <summary>
			/// Anything that is not a MaterialParameters, including null, gives false before the
			/// static comparison runs.
			/// </summary>
			public override bool Equals( object obj )
			{
				return obj is MaterialParameters && Equals( this, (MaterialParameters)obj );
			}
		}

		/// <summary>
		/// Structure represents dynamic mesh manager block vertex.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout( System.Runtime.InteropServices.LayoutKind.Sequential )]
		public struct Vertex
		{
			/// <summary>
			/// Sequential layout keeps the fields in declaration order in memory: position, normal,
			/// color, four texture coordinate pairs, then tangent.
			/// </summary>
			public Vec3 position;

			public Vec3 normal;

			public ColorValue color;

			public Vec2 texCoord0;

			public Vec2 texCoord1;

			public Vec2 texCoord2;

			public Vec2 texCoord3;

			//tangent (if adding parameters don't forget to change in the code)

			public Vec4 tangent;

			/// <summary>
			/// The only constructor that takes colour, the extra texture coordinate pairs and the
			/// tangent from the caller.
			/// </summary>
			public Vertex( Vec3 position, Vec3 normal, ColorValue color, Vec2 texCoord0, Vec2 texCoord1, Vec2 texCoord2, Vec2 texCoord3, Vec4 tangent )
			{
				this.position = position;
				this.normal = normal;
				this.color = color;
				this.texCoord0 = texCoord0;
				this.texCoord1 = texCoord1;
				this.texCoord2 = texCoord2;
				this.texCoord3 = texCoord3;
				this.tangent = tangent;
			}

			public Vertex( Vec3 position, Vec3 normal, Vec2 texCoord0 )
			{
				this.position = position;
				this.normal = normal;
				// The shorter constructors set colour to opaque white (1, 1, 1, 1) and fill the
				// unused texture coordinates and the tangent with zeros.
				this.color = new ColorValue( 1, 1, 1, 1 );
				this.texCoord0 = texCoord0;
				this.texCoord1 = Vec2.Zero;
				this.texCoord2 = Vec2.Zero;
				this.texCoord3 = Vec2.Zero;
				this.tangent = Vec4.Zero;
			}

			public Vertex( Vec3 position, Vec3 normal )
			{
				this.position = position;
				this.normal = normal;
				this.color = new ColorValue( 1, 1, 1, 1 );
				this.texCoord0 = Vec2.Zero;
				this.texCoord1 = Vec2.Zero;
				this.texCoord2 = Vec2.Zero;
				this.texCoord3 = Vec2.Zero;
				this.tangent = Vec4.Zero;
			}

			public Vertex( Vec3 position )
			{
				this.position = position;
				// Here even the normal is zero, so only the position carries caller data.
				this.normal = Vec3.Zero;
				this.color = new ColorValue( 1, 1, 1, 1 );
				this.texCoord0 = Vec2.Zero;
				this.texCoord1 = Vec2.Zero;
				this.texCoord2 = Vec2.Zero;
				this.texCoord3 = Vec2.Zero;
				this.tangent = Vec4.Zero;
			}
		}

		/// <summary>
		/// Represents material data to assignment at particular surface and type of primitives.
		/// </summary>
		public abstract class MaterialData
		{
			/// <summary>
			/// Represents name of material.
			/// </summary>
			public abstract string MaterialName { get; }

			/// <summary>
			/// Represents material creation parameters.
			/// </summary>
			public abstract MaterialParameters Parameters { get; }
		}

		/// <summary>
		/// Creates the material using material name.
		/// </summary>
		/// <param name="materialName">Represents of the specified material.</param>
		/// <returns>An instance of the temporary material in the class.</returns>
		public MaterialData CreateMaterial( string materialName )
		{
			// A null or empty name is reported through Log.Fatal; the name then goes unchanged to
			// the implementation's OnCreateMaterial.
			if( string.IsNullOrEmpty( materialName ) )
				Log.Fatal( "DynamicMeshManager: CreateMaterial: materialName is empty." );

			return OnCreateMaterial( materialName );
		}

		/// <summary>
		/// Creates the material using the material creation parameters.
		/// </summary>
		/// <param name="parameters">Represents the material creation parameters.</param>
		/// <returns>An instance of the temporary material in the class.</returns>
		public MaterialData CreateMaterial( MaterialParameters parameters )
		{
			if( parameters == null )
				Log.Fatal( "DynamicMeshManager: CreateMaterial: parameters == null." );

			// Freezes the set on first use and records its hash before the implementation sees it,
			// so OnCreateMaterial can rely on GetHashCode and Equals staying fixed. Passing the
			// same object again skips this and keeps the first snapshot.
			if( !parameters.usedForMaterialCreation )
			{
				parameters.usedForMaterialCreation = true;
				// The snapshot must come from GetHashCodeNotUsed, not GetHashCode: with the flag
				// already true, GetHashCode would return the still-zero field.
				parameters.hashCode = parameters.GetHashCodeNotUsed();
			}

			// Every call, first or repeated, reaches OnCreateMaterial with the same object.
			return OnCreateMaterial( parameters );
		}

		/// <summary>
		/// Creates the material by the specified color without illumination.
		/// </summary>
		/// <param name="color">Represents the specified color.</param>
		/// <returns>An instance of the temporary material in the class.</returns>
		public MaterialData CreateMaterialNoLighting( ColorValue color )
		{
			// Builds a fresh parameter set per call. Two calls with the same colour give sets that
			// are equal and hash alike, so an implementation comparing sets can match them.
			var parameters = new MaterialParameters();
			parameters.Lighting = false;
			parameters.DiffuseColor = color;
			return CreateMaterial( parameters );
		}

		/// <summary>
		/// Represents the triangle used in the new mesh, with implementation of a plurality of overloads.
		/// </summary>
		/// <returns>Instance of the specified block without any caching support.</returns>
		public Block CreateBlockWithoutCachingSupport()
		{
			// Passing null as the key is how an uncached block is requested.
			return CreateBlock( null );
		}

		/// <summary>
		/// Obtain the specified block from the specified cache.
		/// </summary>
		/// <param name="uniqueKeyForCaching">Represents the unique key for caching of the specified block.</param>
		/// <returns>Instance of the specified block in the cache.</returns>
		public Block GetBlockFromCacheOrCreate( string uniqueKeyForCaching )
		{
			// Looks in the cache first. A null result means no block is stored under this key, and
			// a new block is then created with the same key.
			var block = GetBlockFromCache( uniqueKeyForCaching );
			if( block == null )
				block = CreateBlock( uniqueKeyForCaching );
			return block;
		}

		/// <summary>
		/// Adds the specified block to the scene.
		/// </summary>
		/// <param name="block">Represents the block to add.</param>
		/// <param name="position">Represents the position of the block to add in the scene.</param>
		/// <param name="rotation">Represents the rotation of the block to add in the scene.</param>
		/// <param name="scale">Represents the scale of the block to add in the scene.</param>
		/// <param name="castShadows">Represents the boolean values of cast shadow of the block in the scene.</param>
		public void AddBlockToScene( Block block, Vec3 position, Quat rotation, Vec3 scale, bool castShadows )
		{
			// Forwards with null as the material argument, keeping the caller's transform and
			// shadow flag.
			AddBlockToScene( block, position, rotation, scale, castShadows, null );
		}

		/// <summary>
		/// Initializes the beginning of scene assembling.
		/// </summary>
		public abstract void BeginScene();

		/// <summary>
		/// Represents adding the specified block to the scene using position, rotation, scale and other specifications.
		/// </summary>
		/// <param name="block">Represents the block to add.</param>
		/// <param name="position">Represents the position of the block to add in the scene.</param>
		/// <param name="rotation">Represents the rotation of the block to add in the scene.</param>
		/// <param name="scale">Represents the scale of the block to add in the scene.</param>
		/// <param name="castShadows">Represents the boolean values of cast shadow of the block in the scene.</param>
		/// <param name="material">Represents overrided the name of material to add.</param>
		public abstract void AddBlockToScene( Block block, Vec3 position, Quat rotation, Vec3 scale, 
			bool castShadows, MaterialData material );

		/// <summary>
		/// Stops assemble the scene.
		/// </summary>
		public abstract void EndScene();

		/// <summary>
		/// Removes the created elements from the scene.
		/// </summary>
		/// <param name="clearCaches">Parameter for clearing the caches.</param>
		/// <param name="destroyMaterials">Parameter for deleting the created materials.</param>
		public abstract void ClearScene( bool clearCaches, bool destroyMaterials );

		/// <summary>
		/// Represents the boolean value of showing scnene.
		/// </summary>
		public abstract bool ShowScene
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the scene is empty.
		/// </summary>
		/// <returns>Is scene empty.</returns>
		public abstract bool IsSceneEmpty();

		/// <summary>
		/// Gets the statistics of the cache, scene objects and blocks from created scene.
		/// </summary>
		/// <param name="blocksInCache">Represents the rendered blocks in the specified cache.</param>
		/// <param name="blocksNotCached">Represents the block which are not cached.</param>
		/// <param name="sceneObjectsInScene">Represents the scene objects in the created scene.</param>
		/// <param name="freeSceneObjects">Represents the free scene objects in the created scene.</param>
		public abstract void GetStatistics( out int blocksInCache, out int blocksNotCached,
			out int sceneObjectsInScene, out int freeSceneObjects );

		/// <summary>
		/// Initializes the creation of material using material name.
		/// </summary>
		/// <param name="materialName">Represents of the specified material.</param>
		/// <returns>An instance of the temporary material in the class.</returns>
		protected abstract MaterialData OnCreateMaterial( string materialName );

		/// <summary>
		/// Initializes the creation of material using the material creation parameters.
		/// </summary>
		/// <param name="parameters">Represents the material creation parameters.</param>
		/// <returns>An instance of the temporary material in the class.</returns>
		protected abstract MaterialData OnCreateMaterial( MaterialParameters parameters );

		/// <summary>
		/// Gets the specified block from the dynamic renderer cache.
		/// </summary>
		/// <param name="uniqueKeyForCaching">Represents the unique key for caching of the specified block.</param>
		/// <returns>An instance of the specified block in the cache.</returns>
		public abstract Block GetBlockFromCache( string uniqueKeyForCaching );

		/// <summary>
		/// Represents the temporary creation of block requested in the specified unique key for caching in runtime.
		/// </summary>
		/// <param name="uniqueKeyForCaching">Represents the unique key for caching</param>
		/// <returns>An instance of the specified block which are not cached.</returns>
		public abstract Block CreateBlock( string uniqueKeyForCaching );
	}
}
