/*
 * Holds the result of importing a model: materials, meshes and bones, plus animation settings and
 * named time ranges. A loader fills it through AddMaterial, AddMesh and AddBone, and consumers
 * either read the ordered lists or look items up by name. Meshes refer to their MaterialSource
 * objects, and bones refer to their parent BoneSource. Each bone also carries its own time-stamped
 * position, rotation and scaling keys.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Engine.MathEx;
using Engine.FileSystem;
using Engine.Utils;
using System.ComponentModel;
using Engine.Renderer.ModelImporting;

namespace Engine.Renderer.ModelImporting
{
	/// <summary>
	/// Contains data about an imported model scene.
	/// </summary>
	public class ModelImportSceneSource
	{
		/// <summary>
		/// Each list and its dictionary hold the same items: the list keeps the order of adding,
		/// and the dictionary gives lookup by name.
		/// </summary>
		List<MaterialSource> materials = new List<MaterialSource>();
		Dictionary<string, MaterialSource> materialsByName = new Dictionary<string, MaterialSource>();

		List<MeshSource> objects = new List<MeshSource>();
		Dictionary<string, MeshSource> objectsByName = new Dictionary<string, MeshSource>();

		List<BoneSource> bones = new List<BoneSource>();
		Dictionary<string, BoneSource> bonesByName = new Dictionary<string, BoneSource>();

		ReadOnlyCollection<MaterialSource> materialsReadOnly;
		ReadOnlyCollection<MeshSource> objectsReadOnly;
		ReadOnlyCollection<BoneSource> bonesReadOnly;

		//

		public ModelImportSceneSource()
		{
		}

		/// <summary>
		/// Names must be unique and non-null, since Dictionary.Add throws ArgumentException on a
		/// repeated name and ArgumentNullException on null; the same holds for meshes and bones.
		/// </summary>
		public void AddMaterial( MaterialSource material )
		{
			materials.Add( material );
			materialsByName.Add( material.Name, material );
		}

		public void AddMesh( MeshSource mesh )
		{
			objects.Add( mesh );
			objectsByName.Add( mesh.Name, mesh );
		}

		public void AddBone( BoneSource bone )
		{
			bones.Add( bone );
			bonesByName.Add( bone.Name, bone );
		}

		//

		public IList<MaterialSource> Materials
		{
			get
			{
				// The wrapper is made once and reused. It views the live list rather than copying
				// it, so items added later still appear through it, but callers cannot add or
				// remove.
				if( materialsReadOnly == null )
					materialsReadOnly = materials.AsReadOnly();
				return materialsReadOnly;
			}
		}

		public MaterialSource GetMaterialByName( string name )
		{
			MaterialSource m;
			// A name that is not present gives null rather than an exception, but a null name
			// still makes TryGetValue throw.
			if( materialsByName.TryGetValue( name, out m ) )
				return m;
			return null;
		}

		public IList<MeshSource> Meshes
		{
			get
			{
				if( objectsReadOnly == null )
					objectsReadOnly = objects.AsReadOnly();
				return objectsReadOnly;
			}
		}

		public MeshSource GetMeshByName( string name )
		{
			MeshSource o;
			if( objectsByName.TryGetValue( name, out o ) )
				return o;
			return null;
		}

		public IList<BoneSource> Bones
		{
			get
			{
				if( bonesReadOnly == null )
					bonesReadOnly = bones.AsReadOnly();
				return bonesReadOnly;
			}
		}

		public BoneSource GetBoneByName( string name )
		{
			BoneSource b;
			if( bonesByName.TryGetValue( name, out b ) )
				return b;
			return null;
		}

		//

		bool hasAnimations;
		/// <summary>
		/// Defaults to 25 until a loader sets another value. hasAnimations starts false and
		/// animationTracks starts null, so readers must allow for a null array.
		/// </summary>
		float animationFrameRate = 25;
		AnimationTrackItem[] animationTracks;

		/// <summary>
		/// Represents an item of the animation tracks array. 
		/// </summary>
		public class AnimationTrackItem
		{
			string name;
			double from;
			double to;

			/// <summary>
			/// Stores the range as given, without checking that from is not after to.
			/// </summary>
			public AnimationTrackItem( string name, double from, double to )
			{
				this.name = name;
				this.from = from;
				this.to = to;
			}

			/// <summary>
			/// Name of the track.
			/// </summary>
			public string Name
			{
				get { return name; }
			}

			/// <summary>
			/// The start time of the track.
			/// </summary>
			public double From
			{
				get { return from; }
			}

			/// <summary>
			/// The end of the track.
			/// </summary>
			public double To
			{
				get { return to; }
			}
		}

		public bool HasAnimations
		{
			get { return hasAnimations; }
			set { hasAnimations = value; }
		}

		public float AnimationFrameRate
		{
			get { return animationFrameRate; }
			set { animationFrameRate = value; }
		}

		/// <summary>
		/// Gets all estimated animation tracks.
		/// </summary>
		public AnimationTrackItem[] AnimationTracks
		{
			get { return animationTracks; }
			set { animationTracks = value; }
		}

		//

		public class BoneSource
		{
			/// <summary>
			/// Parent and used are fixed at construction, while the name and the rest transform can
			/// still be changed through their setters.
			/// </summary>
			string name;
			BoneSource parent;

			Vec3 position;
			Quat rotation;
			Vec3 scale;

			bool used;

			public struct BoneQuatKey
			{
				double time;
				Quat rotation;

				public BoneQuatKey( double time, Quat rotation )
				{
					this.time = time;
					this.rotation = rotation;
				}

				public double Time
				{
					get { return time; }
				}

				public Quat Rotation
				{
					get { return rotation; }
				}
			}

			/// <summary>
			/// Keys are kept in the order the Add methods are called. They are not sorted by time
			/// or checked for repeated times, so a loader that needs ordered keys must add them in
			/// time order.
			/// </summary>
			List<BoneQuatKey> rotationKeys = new List<BoneQuatKey>();

			public struct BoneVec3Key
			{
				double time;
				Vec3 offset;

				public BoneVec3Key( double time, Vec3 offset )
				{
					this.time = time;
					this.offset = offset;
				}

				public double Time
				{
					get { return time; }
				}

				public Vec3 Offset
				{
					get { return offset; }
				}
			}

			List<BoneVec3Key> postioningKeys = new List<BoneVec3Key>();

			List<BoneVec3Key> scalingKeys = new List<BoneVec3Key>();

			//

			public BoneSource( string name, BoneSource parent, Vec3 position, Quat rotation,
				Vec3 scale, bool used )
			{
				this.name = name;
				this.parent = parent;
				this.position = position;
				this.rotation = rotation;
				this.scale = scale;
				this.used = used;
			}

			public string Name
			{
				get { return name; }
				set { name = value; }
			}

			public BoneSource Parent
			{
				get { return parent; }
			}

			public Vec3 Position
			{
				get { return position; }
				set { position = value; }
			}

			public Quat Rotation
			{
				get { return rotation; }
				set { rotation = value; }
			}

			public Vec3 Scale
			{
				get { return scale; }
				set { scale = value; }
			}

			public bool Used
			{
				get { return used; }
			}

			/// <summary>
			/// Each key property returns the internal list itself, not a copy, so callers can add,
			/// remove or reorder keys directly.
			/// </summary>
			public List<BoneVec3Key> PositionKeys
			{
				get { return postioningKeys; }
			}

			public List<BoneQuatKey> RotationKeys
			{
				get { return rotationKeys; }
			}

			public List<BoneVec3Key> ScalingKeys
			{
				get { return scalingKeys; }
			}

			public void AddPositionKey( double time, Vec3 position )
			{
				postioningKeys.Add( new BoneVec3Key( time, position ) );
			}

			public void AddRotationKey( double time, Quat rotation )
			{
				rotationKeys.Add( new BoneQuatKey( time, rotation ) );
			}

			public void AddScalingKey( double time, Vec3 scale )
			{
				scalingKeys.Add( new BoneVec3Key( time, scale ) );
			}
		}

		//

		public class MaterialSource
		{
			/// <summary>
			/// The constructor overwrites this empty default with whatever name is passed, null
			/// included.
			/// </summary>
			string name = "";
			/// <summary>
			/// Stays null until a loader assigns a parameter block.
			/// </summary>
			TextBlock materialParametersBlock;

			public MaterialSource( string name )
			{
				this.name = name;
			}

			public string Name
			{
				get { return name; }
			}

			public TextBlock MaterialParametersBlock
			{
				get { return materialParametersBlock; }
				set { materialParametersBlock = value; }
			}
		}

		//

		public class MeshSource
		{
			string name;
			Vertex[] vertices;
			int textureCoordsCount;
			bool hasTangents;
			bool hasVertexColor;
			int[] indices;
			MaterialSource material;
			/// <summary>
			/// A jagged array of vertex index, bone index and weight entries. It is stored as
			/// given, with no range or weight checks.
			/// </summary>
			BoneAssignmentItem[][] boneAssignments;

			Vec3 position;
			Quat rotation = Quat.Identity;
			Vec3 scale = new Vec3( 1, 1, 1 );

			Bounds bounds;

			/// <summary>
			/// Every vertex carries all eight fields whether or not the source supplied them;
			/// fields that are never written keep their default value.
			/// </summary>
			public struct Vertex
			{
				public Vec3 position;
				public Vec3 normal;
				public Vec4 color;
				public Vec4 tangent;
				public Vec2 texCoord0;
				public Vec2 texCoord1;
				public Vec2 texCoord2;
				public Vec2 texCoord3;
			}

			public struct BoneAssignmentItem
			{
				int vertexIndex;
				int boneIndex;
				float weight;

				public BoneAssignmentItem( int vertexIndex, int boneIndex, float weight )
				{
					this.vertexIndex = vertexIndex;
					this.boneIndex = boneIndex;
					this.weight = weight;
				}

				public int VertexIndex
				{
					get { return vertexIndex; }
					set { vertexIndex = value; }
				}

				public int BoneIndex
				{
					get { return boneIndex; }
					set { boneIndex = value; }
				}

				public float Weight
				{
					get { return weight; }
					set { weight = value; }
				}

				/// <summary>
				/// Shows only the bone index and the weight, formatted with the current culture;
				/// for example, bone 3 with weight 0.5 gives "3 0.5" under an invariant-style
				/// culture.
				/// </summary>
				public override string ToString()
				{
					return string.Format( "{0} {1}", boneIndex, weight );
				}
			}

			//

			public MeshSource( string name, Vertex[] vertices, int textureCoordsCount,
				bool hasTangents, bool hasVertexColor, int[] indices,
				MaterialSource material, Vec3 position, Quat rotation, Vec3 scale,
				BoneAssignmentItem[][] boneAssignments )
			{
				// Arrays and the material are kept by reference, not copied, so later changes to
				// the caller's arrays change this mesh too.
				this.name = name;
				this.vertices = vertices;
				this.textureCoordsCount = textureCoordsCount;
				this.hasTangents = hasTangents;
				this.hasVertexColor = hasVertexColor;
				this.indices = indices;
				this.material = material;
				this.boneAssignments = boneAssignments;

				this.position = position;
				this.rotation = rotation;
				this.scale = scale;

				// Bounds are computed once, here; editing Vertices afterwards does not update
				// them. For example, vertices at (0,0,0) and (2,1,-1) give min (0,0,-1) and max
				// (2,1,0). With no vertices the bounds stay cleared, and a null vertex array makes
				// the loop throw NullReferenceException.
				this.bounds = Bounds.Cleared;
				foreach( Vertex v in vertices )
					bounds.Add( v.position );
			}

			/// <summary>
			/// The category and caption attributes, together with Browsable(false), decide what a
			/// property grid shows: raw arrays stay hidden, and only the name, counts and transform
			/// appear.
			/// </summary>
			[LocalizedCategory( "_General", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "_Name", "ModelImportConfiguration" )]
			public string Name
			{
				get { return name; }
			}

			[Browsable( false )]
			public Vertex[] Vertices
			{
				get { return vertices; }
			}

			[Browsable( false )]
			public int TextureCoordsCount
			{
				get { return textureCoordsCount; }
			}

			[Browsable( false )]
			public bool HasTangents
			{
				get { return hasTangents; }
			}

			[Browsable( false )]
			public bool HasVertexColor
			{
				get { return hasVertexColor; }
			}

			[LocalizedCategory( "Geometry", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "VertexCount", "ModelImportConfiguration" )]
			public int VertexCount
			{
				get { return vertices.Length; }
			}

			[Browsable( false )]
			public int[] Indices
			{
				get { return indices; }
			}

			[LocalizedCategory( "Geometry", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "IndexCount", "ModelImportConfiguration" )]
			public int IndexCount
			{
				// The constructor never reads indices, so it accepts a null array; that null then
				// fails here, and in ToString, with NullReferenceException.
				get { return indices.Length; }
			}

			[Browsable( false )]
			public MaterialSource Material
			{
				get { return material; }
			}

			[Browsable( false )]
			public Bounds Bounds
			{
				get { return bounds; }
			}

			[LocalizedCategory( "Transform", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "Position", "ModelImportConfiguration" )]
			public Vec3 Position
			{
				get { return position; }
			}

			[LocalizedCategory( "Transform", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "Rotation", "ModelImportConfiguration" )]
			public Quat Rotation
			{
				get { return rotation; }
			}

			[LocalizedCategory( "Transform", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "Scale", "ModelImportConfiguration" )]
			public Vec3 Scale
			{
				get { return scale; }
			}

			[Browsable( false )]
			public BoneAssignmentItem[][] BoneAssignments
			{
				get { return boneAssignments; }
			}

			public override string ToString()
			{
				// The format text goes through Translate first and then receives the name, vertex
				// count and index count. For example, with the untranslated text a box gives
				// "Source: Box; Vertices: 24; Indices: 36".
				string text = ModelImportConfiguration.Translate( "Source: {0}; Vertices: {1}; Indices: {2}" );
				return string.Format( text, Name, VertexCount, IndexCount );
			}
		}
	}
}
