using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;

namespace Engine.Renderer.ModelImporting
{
	public class ModelImportConfigurationManager
	{
		private static ModelImportConfigurationManager instance;
		private Dictionary<string, ModelImportConfiguration> cachedConfigurations =
			new Dictionary<string, ModelImportConfiguration>();

		///////////////////////////////////////
		// basic
		///////////////////////////////////////

		public ModelImportConfigurationManager()
		{
		}

		internal static void Initialize()
		{
			if( instance != null )
				Log.Fatal( "ModelImportConfigurationManager: Init: instance != null." );

			instance = new ModelImportConfigurationManager();
		}

		internal static void Shutdown()
		{
			instance = null;
		}

		///////////////////////////////////////
		// common
		///////////////////////////////////////

		public static ModelImportConfigurationManager Instance
		{
			get { return instance; }
		}

		///////////////////////////////////////
		// functional
		///////////////////////////////////////

		public ModelImportConfiguration Load( string virtualFileName, bool useCache )
		{
			if( useCache )
			{
				ModelImportConfiguration oldConfiguration;
				if( cachedConfigurations.TryGetValue( virtualFileName, out oldConfiguration ) )
					return oldConfiguration;
			}

			string error;
			TextBlock textBlock = TextBlockUtils.LoadFromVirtualFile( virtualFileName,
				out error );
			if( textBlock == null )
			{
				string warning = ModelImportConfiguration.LocalizeText(
					"Unable to load model import configuration \"{0}\". {1}" );
				Log.Warning( warning, virtualFileName, error );
				return null;
			}

			ModelImportConfiguration configuration =
				new ModelImportConfiguration( virtualFileName );
			if( !configuration.LoadFromTextBlock( textBlock ) )
				return null;

			if( useCache )
				cachedConfigurations.Add( virtualFileName, configuration );
			return configuration;
		}

		public void ClearCachedConfigurations()
		{
			cachedConfigurations.Clear();
		}
	}

	/// <summary>
	/// Base class for model import loaders.
	/// </summary>
	public abstract class ModelImportLoader
	{
		/// <summary>
		/// Loads resource from virtual file.
		/// </summary>
		/// <param name="virtualFileName">The virtual file name.</param>
		/// <param name="errorString">Text with error, if load fails.</param>
		/// <returns>The imported scene source or <b>null</b> if load fails.</returns>
		public abstract ModelImportSceneSource Load( string virtualFileName, out string errorString );

		/// <summary>
		/// Checks for support exporting to file with specified extension.
		/// </summary>
		/// <param name="extension">Extension (without dot) or empty string.</param>
		/// <returns><b>true</b> if class can export to specified format.</returns>
		public abstract bool IsSupportedExportToFormat( string extension );

		/// <summary>
		/// Exports a mesh to specified file.
		/// </summary>
		/// <param name="mesh">The mesh to save.</param>
		/// <param name="realFileName">The file name to save.</param>
		/// <returns><b>true</b> if operation is successful.</returns>
		public abstract bool Save( Mesh mesh, string realFileName );
	}

	[AttributeUsage( AttributeTargets.Class )]
	public class ModelImportLoaderExtensionsAttribute : Attribute
	{
		string[] extensions;

		public ModelImportLoaderExtensionsAttribute( string[] extensions )
		{
			this.extensions = extensions;
		}

		public string[] Extensions
		{
			get { return extensions; }
		}
	}

	/// <summary>
	/// The imported scene to store by <see cref="ModelImportLoader"/>.
	/// </summary>
	public class ModelImportSceneSource
	{
		List<MaterialSource> materialsList = new List<MaterialSource>();
		Dictionary<string, MaterialSource> materialsDictionary =
			new Dictionary<string, MaterialSource>();
		ReadOnlyCollection<MaterialSource> materialsReadOnlyCollection;

		List<MeshSource> meshesList = new List<MeshSource>();
		Dictionary<string, MeshSource> meshesDictionary = new Dictionary<string, MeshSource>();
		ReadOnlyCollection<MeshSource> meshesReadOnlyCollection;

		List<BoneSource> bonesList = new List<BoneSource>();
		Dictionary<string, BoneSource> bonesDictionary = new Dictionary<string, BoneSource>();
		ReadOnlyCollection<BoneSource> bonesReadOnlyCollection;

		bool hasAnimations;
		float animationFrameRate = 25;
		AnimationTrackItem[] animationTracks;

		///////////////////////////////////////
		// common
		///////////////////////////////////////

		public ModelImportSceneSource()
		{
		}

		public void AddMaterial( MaterialSource material )
		{
			materialsList.Add( material );
			materialsDictionary.Add( material.Name, material );
		}

		public void AddMesh( MeshSource mesh )
		{
			meshesList.Add( mesh );
			meshesDictionary.Add( mesh.Name, mesh );
		}

		public void AddBone( BoneSource bone )
		{
			bonesList.Add( bone );
			bonesDictionary.Add( bone.Name, bone );
		}

		/// <summary>
		/// Gets the collection of materials of imported scene.
		/// </summary>
		public IList<MaterialSource> Materials
		{
			get
			{
				if( materialsReadOnlyCollection == null )
					materialsReadOnlyCollection = materialsList.AsReadOnly();
				return materialsReadOnlyCollection;
			}
		}

		/// <summary>
		/// Gets the materials of imported scene by the name.
		/// </summary>
		/// <param name="name">Name of the material.</param>
		/// <returns>The material or <b>null</b> if the material with the specified name isn't found.</returns>
		public MaterialSource GetMaterialByName( string name )
		{
			MaterialSource material;
			if( materialsDictionary.TryGetValue( name, out material ) )
				return material;
			return null;
		}

		/// <summary>
		/// Gets the collection of meshes of imported scene.
		/// </summary>
		public IList<MeshSource> Meshes
		{
			get
			{
				if( meshesReadOnlyCollection == null )
					meshesReadOnlyCollection = meshesList.AsReadOnly();
				return meshesReadOnlyCollection;
			}
		}

		/// <summary>
		/// Gets the meshes of imported scene by the name.
		/// </summary>
		/// <param name="name">Name of the mesh.</param>
		/// <returns>The mesh or <b>null</b> if the mesh with the specified name isn't found.</returns>
		public MeshSource GetMeshByName( string name )
		{
			MeshSource mesh;
			if( meshesDictionary.TryGetValue( name, out mesh ) )
				return mesh;
			return null;
		}

		/// <summary>
		/// Gets the collection of bones of imported scene.
		/// </summary>
		public IList<BoneSource> Bones
		{
			get
			{
				if( bonesReadOnlyCollection == null )
					bonesReadOnlyCollection = bonesList.AsReadOnly();
				return bonesReadOnlyCollection;
			}
		}

		/// <summary>
		/// Gets the bones of imported scene by the name.
		/// </summary>
		/// <param name="name">Name of the bone.</param>
		/// <returns>The bone or <b>null</b> if the bone with the specified name isn't found.</returns>
		public BoneSource GetBoneByName( string name )
		{
			BoneSource bone;
			if( bonesDictionary.TryGetValue( name, out bone ) )
				return bone;
			return null;
		}

		//animation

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

		public AnimationTrackItem[] AnimationTracks
		{
			get { return animationTracks; }
			set { animationTracks = value; }
		}

		/// <summary>
		/// Represents a item of animation.
		/// </summary>
		public class AnimationTrackItem
		{
			string name;
			double from;
			double to;

			/// <summary>
			/// Initiales a new instance of the <see cref="AnimationTrackItem"/> class.
			/// </summary>
			/// <param name="name">Name of track.</param>
			/// <param name="from">Start frame of track.</param>
			/// <param name="to">End frame of track.</param>
			public AnimationTrackItem( string name, double from, double to )
			{
				this.name = name;
				this.from = from;
				this.to = to;
			}

			/// <summary>
			/// Gets the track name.
			/// </summary>
			public string Name
			{
				get { return name; }
			}

			/// <summary>
			/// Gets the start frame of track.
			/// </summary>
			public double From
			{
				get { return from; }
			}

			/// <summary>
			/// Gets the end frame of track.
			/// </summary>
			public double To
			{
				get { return to; }
			}
		}

		/// <summary>
		/// The bone to store by <see cref="ModelImportSceneSource"/>.
		/// </summary>
		public class BoneSource
		{
			string name;
			BoneSource parent;
			Vec3 position;
			Quat rotation;
			Vec3 scale;
			List<BoneVec3Key> positionKeys = new List<BoneVec3Key>();
			List<BoneQuatKey> rotationKeys = new List<BoneQuatKey>();
			List<BoneVec3Key> scalingKeys = new List<BoneVec3Key>();

			///////////////////////////////////////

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

			///////////////////////////////////////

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

			///////////////////////////////////////

			/// <summary>
			/// Initiales a new instance of the <see cref="BoneSource"/> class.
			/// </summary>
			/// <param name="name">Name of the bone.</param>
			/// <param name="parent">Parent bone.</param>
			/// <param name="position">Local position.</param>
			/// <param name="rotation">Local rotation.</param>
			/// <param name="scale">Local scale.</param>
			public BoneSource( string name, BoneSource parent, Vec3 position, Quat rotation,
				Vec3 scale )
			{
				this.name = name;
				this.parent = parent;
				this.position = position;
				this.rotation = rotation;
				this.scale = scale;
			}

			/// <summary>
			/// Gets or sets the name of the bone.
			/// </summary>
			public string Name
			{
				get { return name; }
				set { name = value; }
			}

			/// <summary>
			/// Gets the parent bone.
			/// </summary>
			public BoneSource Parent
			{
				get { return parent; }
			}

			/// <summary>
			/// Gets or sets the local position.
			/// </summary>
			public Vec3 Position
			{
				get { return position; }
				set { position = value; }
			}

			/// <summary>
			/// Gets or sets the local rotation.
			/// </summary>
			public Quat Rotation
			{
				get { return rotation; }
				set { rotation = value; }
			}

			/// <summary>
			/// Gets or sets the local scale.
			/// </summary>
			public Vec3 Scale
			{
				get { return scale; }
				set { scale = value; }
			}

			/// <summary>
			/// Gets the position animation keys.
			/// </summary>
			public List<BoneVec3Key> PositionKeys
			{
				get { return positionKeys; }
			}

			/// <summary>
			/// Gets the rotation animation keys.
			/// </summary>
			public List<BoneQuatKey> RotationKeys
			{
				get { return rotationKeys; }
			}

			/// <summary>
			/// Gets the scaling animation keys.
			/// </summary>
			public List<BoneVec3Key> ScalingKeys
			{
				get { return scalingKeys; }
			}

			/// <summary>
			/// Adds a new position key to animation.
			/// </summary>
			/// <param name="time">Animation time of the key.</param>
			/// <param name="position">Position of the key.</param>
			public void AddPositionKey( double time, Vec3 position )
			{
				positionKeys.Add( new BoneVec3Key( time, position ) );
			}

			/// <summary>
			/// Adds a new rotation key to animation.
			/// </summary>
			/// <param name="time">Animation time of the key.</param>
			/// <param name="rotation">Rotation of the key.</param>
			public void AddRotationKey( double time, Quat rotation )
			{
				rotationKeys.Add( new BoneQuatKey( time, rotation ) );
			}

			/// <summary>
			/// Adds a new scaling key to animation.
			/// </summary>
			/// <param name="time">Animation time of the key.</param>
			/// <param name="scale">Scale of the key.</param>
			public void AddScalingKey( double time, Vec3 scale )
			{
				scalingKeys.Add( new BoneVec3Key( time, scale ) );
			}
		}

		/// <summary>
		/// The material to store by <see cref="ModelImportSceneSource"/>.
		/// </summary>
		public class MaterialSource
		{
			string name = "";
			TextBlock materialParametersBlock;

			/// <summary>
			/// Initiales a new instance of the <see cref="MaterialSource"/> class.
			/// </summary>
			/// <param name="name">Name of the material.</param>
			public MaterialSource( string name )
			{
				this.name = name;
			}

			/// <summary>
			/// Gets the material name.
			/// </summary>
			public string Name
			{
				get { return name; }
			}

			/// <summary>
			/// Gets or sets the material parameters block.
			/// </summary>
			public TextBlock MaterialParametersBlock
			{
				get { return materialParametersBlock; }
				set { materialParametersBlock = value; }
			}
		}

		/// <summary>
		/// The mesh to store by <see cref="ModelImportSceneSource"/>.
		/// </summary>
		public class MeshSource
		{
			string name;
			Vertex[] vertices;
			int textureCoordsCount;
			bool hasTangents;
			bool hasVertexColor;
			int[] indices;
			MaterialSource material;
			Bounds bounds;
			Vec3 position;
			Quat rotation = Quat.Identity;
			Vec3 scale = new Vec3( 1, 1, 1 );
			BoneAssignmentItem[][] boneAssignments;

			///////////////////////////////////////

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

			///////////////////////////////////////

			/// <summary>
			/// Represents a bone assignment of vertex.
			/// </summary>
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

				public override string ToString()
				{
					return string.Format( "{0} {1}", boneIndex, weight );
				}
			}

			///////////////////////////////////////

			/// <summary>
			/// Initiales a new instance of the <see cref="MeshSource"/> class.
			/// </summary>
			/// <param name="name">Name of mesh.</param>
			/// <param name="vertices">Vertices of mesh.</param>
			/// <param name="textureCoordsCount">Count of texture coordinates per vertex.</param>
			/// <param name="hasTangents">A flag indicates existance of tangents.</param>
			/// <param name="hasVertexColor">A flag indicates existance of vertex color.</param>
			/// <param name="indices">Indices of mesh.</param>
			/// <param name="material">The material of the mesh.</param>
			/// <param name="position">Position of the mesh.</param>
			/// <param name="rotation">Rotation of the mesh.</param>
			/// <param name="scale">Scale of the mesh.</param>
			/// <param name="boneAssignments">Bone assignments of vertices.</param>
			public MeshSource( string name, Vertex[] vertices, int textureCoordsCount,
				bool hasTangents, bool hasVertexColor, int[] indices, MaterialSource material,
				Vec3 position, Quat rotation, Vec3 scale, BoneAssignmentItem[][] boneAssignments )
			{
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

				this.bounds = Bounds.Cleared;
				foreach( Vertex vertex in vertices )
					bounds.Add( vertex.position );
			}

			[LocalizedDisplayName( "_Name", "ModelImportConfiguration" )]
			[LocalizedCategory( "_General", "ModelImportConfiguration" )]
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

			[LocalizedDisplayName( "VertexCount", "ModelImportConfiguration" )]
			[LocalizedCategory( "Geometry", "ModelImportConfiguration" )]
			public int VertexCount
			{
				get { return vertices.Length; }
			}

			[Browsable( false )]
			public int[] Indices
			{
				get { return indices; }
			}

			[LocalizedDisplayName( "IndexCount", "ModelImportConfiguration" )]
			[LocalizedCategory( "Geometry", "ModelImportConfiguration" )]
			public int IndexCount
			{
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

			[LocalizedDisplayName( "Position", "ModelImportConfiguration" )]
			[LocalizedCategory( "Transform", "ModelImportConfiguration" )]
			public Vec3 Position
			{
				get { return position; }
			}

			[LocalizedDisplayName( "Rotation", "ModelImportConfiguration" )]
			[LocalizedCategory( "Transform", "ModelImportConfiguration" )]
			public Quat Rotation
			{
				get { return rotation; }
			}

			[LocalizedDisplayName( "Scale", "ModelImportConfiguration" )]
			[LocalizedCategory( "Transform", "ModelImportConfiguration" )]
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
				string text = ModelImportConfiguration.LocalizeText(
					"Source: {0}; Vertices: {1}; Indices: {2}" );
				return string.Format( text, Name, VertexCount, IndexCount );
			}
		}
	}
}
