/*
 * Holds the settings for turning an imported scene into engine meshes, skeletons, material files
 * and textures, reads and writes those settings as TextBlock data, and generates the files from a
 * ModelImportSceneSource. LoadFromTextBlock creates one ImportMesh per "mesh" block. Each
 * ImportMesh owns its Sources and AnimationItems and reads OutputScale and output directories from
 * its configuration. GenerateFiles runs in a fixed order: validation, a map of renamed materials,
 * mesh and skeleton writing (which marks the materials in use), material files (which collect
 * texture references), then textures. GetOutputVirtualFileNames repeats that chain without
 * writing, and every written file is appended to a shared createdFiles list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Reflection;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Renderer.DDSFormat;
using Engine.Utils;

namespace Engine.Renderer.ModelImporting
{
	// Store the configuration for mesh import
	public class ModelImportConfiguration
	{
		/// <summary>
		/// One output mesh built from named scene meshes (its Sources), with settings for vertex
		/// layout, pivot, LODs, skeleton and animations. GenerateMeshFiles writes its skeleton
		/// first when one is needed, then the mesh that refers to it.
		/// </summary>
		public class ImportMesh : ImportObject
		{
			//

			public class AnimationItem
			{
				string name = "";
				double frameBegin;
				double frameEnd;
				/// <summary>
				/// Skeleton is the default both here and in Save, which leaves the format attribute
				/// out for it, so a saved item with no format attribute loads back as Skeleton.
				/// </summary>
				AnimationTypes format = AnimationTypes.Skeleton;
				/// <summary>
				/// Semicolon-separated bone names; SaveSkeleton splits the text on ';' and creates
				/// no track for a skeleton bone whose name equals one of the entries exactly.
				/// </summary>
				string disableBones = "";

				////

				public AnimationItem()
				{ }

				[LocalizedDisplayName( "_Name", "ModelImportConfiguration" )]
				public string Name
				{
					get { return name; }
					set { name = value; }
				}

				[LocalizedDisplayName( "FrameBegin", "ModelImportConfiguration" ), DefaultValue( 0.0 )]
				public double FrameBegin
				{
					get { return frameBegin; }
					set { frameBegin = value; }
				}

				[LocalizedDisplayName( "FrameEnd", "ModelImportConfiguration" ), DefaultValue( 0.0 )]
				public double FrameEnd
				{
					get { return frameEnd; }
					set { frameEnd = value; }
				}

				[LocalizedDisplayName( "DisableBones", "ModelImportConfiguration" ), DefaultValue( "" )]
				[LocalizedDescription( "The list of bones for which transformation is ignored. Example: \"name1;name2;name3\".", "ModelImportConfiguration" )]
				public string DisableBones
				{
					get { return disableBones; }
					set { disableBones = value; }
				}

				public override string ToString()
				{
					return Name;
				}

				/// <summary>
				/// Reads only the attributes that are present, so missing ones keep their current
				/// values. The frame numbers use double.Parse with the current culture and throw on
				/// malformed text, while an unknown format name is caught and leaves format
				/// unchanged.
				/// </summary>
				public void Load( TextBlock block )
				{
					if( block.IsAttributeExist( "name" ) )
						name = block.GetAttribute( "name" );
					if( block.IsAttributeExist( "frameBegin" ) )
						frameBegin = double.Parse( block.GetAttribute( "frameBegin" ) );
					if( block.IsAttributeExist( "frameEnd" ) )
						frameEnd = double.Parse( block.GetAttribute( "frameEnd" ) );
					if( block.IsAttributeExist( "format" ) )
					{
						try
						{
							format = (AnimationTypes)Enum.Parse( typeof( AnimationTypes ), block.GetAttribute( "format" ) );
						}
						catch { }
					}
					if( block.IsAttributeExist( "disableBones" ) )
						disableBones = block.GetAttribute( "disableBones" );
				}

				/// <summary>
				/// Name and both frame numbers are always written; format and disableBones only
				/// when they differ from their defaults. Frame numbers are written with the current
				/// culture, the same culture Load parses them with.
				/// </summary>
				public void Save( TextBlock block )
				{
					block.SetAttribute( "name", name );
					block.SetAttribute( "frameBegin", frameBegin.ToString() );
					block.SetAttribute( "frameEnd", frameEnd.ToString() );
					if( format != AnimationTypes.Skeleton )
						block.SetAttribute( "format", format.ToString() );
					if( !string.IsNullOrEmpty( disableBones ) )
						block.SetAttribute( "disableBones", disableBones );
				}

				/// <summary>Indicates that the animation uses a skeleton.</summary>
				/// <returns>The result of the check.</returns>
				public bool IsSkeletonAnimation()
				{
					// True for Skeleton, SkeletonAndPose and SkeletonAndMorph; SaveSkeleton
					// creates skeleton animations only for items that pass this check.
					return (
						format == AnimationTypes.Skeleton ||
						format == AnimationTypes.SkeletonAndPose ||
						format == AnimationTypes.SkeletonAndMorph );
				}

				/// <summary>Indicates that the animation uses a pose.</summary>
				/// <returns>The result of the check.</returns>
				public bool IsPoseAnimation()
				{
					return (
						format == AnimationTypes.Pose ||
						format == AnimationTypes.SkeletonAndPose );
				}

				/// <summary>Indicates that the animation uses a morph.</summary>
				/// <returns>The result of the check.</returns>
				public bool IsMorphAnimation()
				{
					return (
						format == AnimationTypes.Morph ||
						format == AnimationTypes.SkeletonAndMorph );
				}

				/// <summary>Indicates that the animation is deformation - pose or morph animation.</summary>
				/// <returns>The result of the check.</returns>
				public bool IsVertexAnimation()
				{
					// Union of IsPoseAnimation and IsMorphAnimation, which covers every format
					// except plain Skeleton.
					return (
						format == AnimationTypes.Morph ||
						format == AnimationTypes.Pose ||
						format == AnimationTypes.SkeletonAndPose ||
						format == AnimationTypes.SkeletonAndMorph );
				}
			}

			/// <summary>
			/// Links one scene mesh, found by name, to its import settings: placement transform,
			/// collision, UV unwrap channel, user text pairs, material override and UV flips.
			/// SaveMesh and IsSourcesMergableAsSubMeshes read these settings, and the owner
			/// reference lets the transform setters check the mesh's createSkeleton flag.
			/// </summary>
			public sealed class Source
			{
				ImportMesh owner;
				string name = "";
				Vec3 position;
				Quat rotation = Quat.Identity;
				Vec3 scale = new Vec3( 1, 1, 1 );
				bool allowCollision = true;
				UVUnwrapChannels uvUnwrapChannel;
				/// <summary>
				/// Internal so that ImportMesh can compare two sources' dictionaries directly in
				/// AreTextUserDictionariesEqual; other code sees the same dictionary through
				/// TextUserDictionary as a collection of pairs.
				/// </summary>
				internal Dictionary<string, string> textUserDictionary = new Dictionary<string, string>();
				string overrideMaterial = "";
				bool invertUCoordinate;
				bool invertVCoordinate;

				//

				public class SourceTextUserDictionaryTypeConverter : TypeConverter
				{
					/// <summary>
					/// Shows the property grid cell as a localized "(Collection)" label, whatever
					/// the dictionary holds.
					/// </summary>
					public override object ConvertTo( ITypeDescriptorContext context, CultureInfo culture, object value, Type destType )
					{
						return LocalizeText( "(Collection)" );
					}
				}

				/// <summary>
				/// The values after None line up with texture coordinate sets: SaveMesh subtracts
				/// one from the enum value, so TexCoord0 (1) becomes unwrapped index 0 and
				/// TexCoord3 (4) becomes index 3.
				/// </summary>
				[TypeConverter( typeof( LocalizedEnumConverter ) )]
				public enum UVUnwrapChannels
				{
					[LocalizedDisplayName( "None", "ModelImportConfiguration" )]
					None,
					TexCoord0,
					TexCoord1,
					TexCoord2,
					TexCoord3,
				}

				//

				internal Source( ImportMesh owner )
				{
					this.owner = owner;
				}

				[Browsable( false )]
				public ImportMesh Owner
				{
					get { return owner; }
				}

				[Category( "Source" )]
				public string Name
				{
					get { return name; }
					set
					{
						// Null or empty names are refused with a warning and the old name is kept,
						// because the name is the key SaveMesh and IsValid use to find the scene
						// mesh.
						if( string.IsNullOrEmpty( value ) )
						{
							Log.Warning( LocalizeText( "Name can't be empty." ) );
							return;
						}

						if( name == value )
							return;

						name = value;
					}
				}

				/// <summary>
				/// When the owning mesh creates a skeleton, the transform setters below replace any
				/// value with the identity value. This fits SaveMesh, whose skeleton branch builds
				/// the vertex transform from pivot and output scale only.
				/// </summary>
				bool IsTransformEditable()
				{
					if( owner != null && owner.createSkeleton )
						return false;
					return true;
				}

				[LocalizedDisplayName( "Position", "ModelImportConfiguration" )]
				[LocalizedCategory( "Transform", "ModelImportConfiguration" )]
				[DefaultValue( typeof( Vec3 ), "0 0 0" )]
				public Vec3 Position
				{
					get { return position; }
					set
					{
						// Example: with createSkeleton on, setting (1, 2, 3) stores (0, 0, 0).
						if( !IsTransformEditable() )
							value = Vec3.Zero;
						position = value;
					}
				}

				[LocalizedDisplayName( "Rotation", "ModelImportConfiguration" )]
				[LocalizedCategory( "Transform", "ModelImportConfiguration" )]
				[DefaultValue( typeof( Quat ), "0 0 0" )]
				public Quat Rotation
				{
					get { return rotation; }
					set
					{
						if( !IsTransformEditable() )
							value = Quat.Identity;
						rotation = value;
					}
				}

				[LocalizedDisplayName( "Scale", "ModelImportConfiguration" )]
				[LocalizedCategory( "Transform", "ModelImportConfiguration" )]
				[DefaultValue( typeof( Vec3 ), "1 1 1" )]
				public Vec3 Scale
				{
					get { return scale; }
					set
					{
						if( !IsTransformEditable() )
							value = new Vec3( 1, 1, 1 );
						scale = value;
					}
				}

				[LocalizedDisplayName( "AllowCollision", "ModelImportConfiguration" )]
				[LocalizedCategory( "General", "ModelImportConfiguration" )]
				[DefaultValue( true )]
				[TypeConverter( typeof( LocalizedBooleanConverter ) )]
				public bool AllowCollision
				{
					get { return allowCollision; }
					set { allowCollision = value; }
				}

				[LocalizedDisplayName( "UVUnwrapChannel", "ModelImportConfiguration" )]
				[LocalizedCategory( "General", "ModelImportConfiguration" )]
				[DefaultValue( UVUnwrapChannels.None )]
				public UVUnwrapChannels UVUnwrapChannel
				{
					get { return uvUnwrapChannel; }
					set { uvUnwrapChannel = value; }
				}

				[LocalizedDisplayName( "TextUserDictionary", "ModelImportConfiguration" )]
				[LocalizedCategory( "General", "ModelImportConfiguration" )]
				[TypeConverter( typeof( SourceTextUserDictionaryTypeConverter ) )]
				[Editor( "Engine.Renderer.Editor.ModelImportMeshSourceCollectionEditor, Renderer.Editor", typeof( UITypeEditor ) )]
				public ICollection<KeyValuePair<string, string>> TextUserDictionary
				{
					// Returns the dictionary itself typed as a collection, so an editor that adds
					// pairs through it changes this source's pairs.
					get { return textUserDictionary; }
				}

				[LocalizedDisplayName( "OverrideMaterial", "ModelImportConfiguration" )]
				[LocalizedCategory( "Material", "ModelImportConfiguration" )]
				[DefaultValue( "" )]
				[Editor( typeof( EditorMaterialUITypeEditor ), typeof( UITypeEditor ) )]
				public string OverrideMaterial
				{
					get { return overrideMaterial; }
					set { overrideMaterial = value; }
				}

				[LocalizedDisplayName( "InvertUCoordinate", "ModelImportConfiguration" )]
				[LocalizedCategory( "Material", "ModelImportConfiguration" )]
				[DefaultValue( false )]
				[TypeConverter( typeof( LocalizedBooleanConverter ) )]
				public bool InvertUCoordinate
				{
					get { return invertUCoordinate; }
					set { invertUCoordinate = value; }
				}

				[LocalizedDisplayName( "InvertVCoordinate", "ModelImportConfiguration" )]
				[LocalizedCategory( "Material", "ModelImportConfiguration" )]
				[DefaultValue( false )]
				[TypeConverter( typeof( LocalizedBooleanConverter ) )]
				public bool InvertVCoordinate
				{
					get { return invertVCoordinate; }
					set { invertVCoordinate = value; }
				}

				/// <summary>
				/// Fields are assigned directly, bypassing the property setters, so a loaded name
				/// may be empty and a loaded transform is kept even when the owner creates a
				/// skeleton. Pairs from a textUserDictionary child are merged over existing ones;
				/// the bool, vector, quaternion and enum parsers throw on malformed text.
				/// </summary>
				public void Load( TextBlock block )
				{
					if( block.IsAttributeExist( "name" ) )
						name = block.GetAttribute( "name" );
					if( block.IsAttributeExist( "position" ) )
						position = Vec3.Parse( block.GetAttribute( "position" ) );
					if( block.IsAttributeExist( "rotation" ) )
						rotation = Quat.Parse( block.GetAttribute( "rotation" ) );
					if( block.IsAttributeExist( "scale" ) )
						scale = Vec3.Parse( block.GetAttribute( "scale" ) );
					if( block.IsAttributeExist( "allowCollision" ) )
						allowCollision = bool.Parse( block.GetAttribute( "allowCollision" ) );
					if( block.IsAttributeExist( "uvUnwrapChannel" ) )
						uvUnwrapChannel = (UVUnwrapChannels)Enum.Parse( typeof( UVUnwrapChannels ), block.GetAttribute( "uvUnwrapChannel" ) );

					TextBlock textUserDictionaryBlock = block.FindChild( "textUserDictionary" );
					if( textUserDictionaryBlock != null )
					{
						foreach( TextBlock.Attribute attribute in textUserDictionaryBlock.Attributes )
							textUserDictionary[ attribute.Name ] = attribute.Value;
					}

					if( block.IsAttributeExist( "overrideMaterial" ) )
						overrideMaterial = block.GetAttribute( "overrideMaterial" );
					if( block.IsAttributeExist( "invertUCoordinate" ) )
						invertUCoordinate = bool.Parse( block.GetAttribute( "invertUCoordinate" ) );
					if( block.IsAttributeExist( "invertVCoordinate" ) )
						invertVCoordinate = bool.Parse( block.GetAttribute( "invertVCoordinate" ) );
				}

				/// <summary>
				/// Only name is always written; every other value is written when it differs from
				/// the default its field starts with, so scale (1, 1, 1) and allowCollision true
				/// are left out. The user pairs become attributes of a textUserDictionary child,
				/// which is only created when there is at least one pair.
				/// </summary>
				public void Save( TextBlock block )
				{
					block.SetAttribute( "name", name.ToString() );
					if( position != Vec3.Zero )
						block.SetAttribute( "position", position.ToString() );
					if( rotation != Quat.Identity )
						block.SetAttribute( "rotation", rotation.ToString() );
					if( scale != new Vec3( 1, 1, 1 ) )
						block.SetAttribute( "scale", scale.ToString() );
					if( !allowCollision )
						block.SetAttribute( "allowCollision", allowCollision.ToString() );
					if( uvUnwrapChannel != UVUnwrapChannels.None )
						block.SetAttribute( "uvUnwrapChannel", uvUnwrapChannel.ToString() );

					if( textUserDictionary.Count != 0 )
					{
						TextBlock textUserDictionaryBlock = block.AddChild( "textUserDictionary" );
						foreach( KeyValuePair<string, string> item in textUserDictionary )
							textUserDictionaryBlock.SetAttribute( item.Key, item.Value );
					}

					if( !string.IsNullOrEmpty( overrideMaterial ) )
						block.SetAttribute( "overrideMaterial", overrideMaterial.ToString() );
					if( invertUCoordinate )
						block.SetAttribute( "invertUCoordinate", invertUCoordinate.ToString() );
					if( invertVCoordinate )
						block.SetAttribute( "invertVCoordinate", invertVCoordinate.ToString() );
				}

				public override string ToString()
				{
					string str = LocalizeText( "Source" );
					if( !string.IsNullOrEmpty( Name ) )
						str = str + ": " + Name;
					return (str);
				}

				/// <summary>
				/// Returns null, not an empty string, for an absent key, so a missing key can be
				/// told apart from one stored with an empty value.
				/// </summary>
				public string GetTextUserValue( string key )
				{
					string value;
					if( textUserDictionary.TryGetValue( key, out value ) )
						return (value);
					return (null);
				}

				/// <summary>
				/// Empty or null keys are refused with a warning. A null value is stored as an
				/// empty string, so GetTextUserValue returns null only for keys that are absent.
				/// </summary>
				public void SetTextUserValue( string key, string value )
				{
					if( string.IsNullOrEmpty( key ) )
					{
						Log.Warning( "ModelImportConfiguration.ImportMesh.Source: SetTextUserValue: Key is null or empty." );
						return;
					}

					if( value == null )
						value = "";

					textUserDictionary[ key ] = value;
				}

				public void RemoveTextUserValue( string key )
				{
					textUserDictionary.Remove( key );
				}

				public void RemoveAllTextUserValues()
				{
					textUserDictionary.Clear();
				}
			}

			public enum AnimationTypes
			{
				Skeleton,
				Morph,
				Pose,
				SkeletonAndMorph,
				SkeletonAndPose,
			}

			public enum DecalTypes
			{
				No,
				OnlySmall,
				All,
			}

			//

			const int lODsCountDefault = 0;
			/// <summary>
			/// OnSave leaves lodsDistance and lodsReduction out when they equal these constants, so
			/// a file saved without those attributes loads whatever these constants hold.
			/// </summary>
			const float lODsDistanceDefault = 10.0f;
			const float lODsReductionDefault = 0.3f;

			/// <summary>
			/// Private list; Sources hands out a read-only wrapper, so additions go through
			/// AddSource, which also sets the source's owner.
			/// </summary>
			List<Source> sources = new List<Source>();

			bool tangents = true;
			bool vertexColors;
			bool edgeList = true;
			bool allowMergeSubMeshes = true;

			/// <summary>
			/// The pivot transform is inverted and applied to every vertex and to the skeleton's
			/// root bones, so the pivot point becomes the output origin.
			/// </summary>
			Vec3 pivotPosition;
			Quat pivotRotation = Quat.Identity;

			/// <summary>
			/// Zero means no LOD levels are generated in SaveMesh.
			/// </summary>
			int lODsCount = lODsCountDefault;
			float lODsDistance = lODsDistanceDefault;
			float lODsReduction = lODsReductionDefault;

			/// <summary>
			/// Read by each Source to lock its transform and by the merge check; a skeleton file is
			/// only written when this is on and the scene also has bones.
			/// </summary>
			bool createSkeleton;

			List<AnimationItem> animations = new List<AnimationItem>();

			/// <summary>
			/// Divides every animation length and key time in SaveSkeleton: 2.0 halves the
			/// durations, 0.5 doubles them.
			/// </summary>
			float animationSpeed = 1.0f;

			//

			public ImportMesh( ModelImportConfiguration configuration )
				: base( configuration )
			{
			}

			[Browsable( false )]
			public IList<Source> Sources
			{
				// AsReadOnly wraps the live list, so the wrapper reflects later AddSource and
				// RemoveSource calls but refuses edits made through it.
				get { return sources.AsReadOnly(); }
			}

			[LocalizedDisplayName( "Tangents", "ModelImportConfiguration" )]
			[LocalizedCategory( "_General", "ModelImportConfiguration" )]
			[DefaultValue( true )]
			[TypeConverter( typeof( LocalizedBooleanConverter ) )]
			public bool Tangents
			{
				get { return tangents; }
				set { tangents = value; }
			}

			[LocalizedDisplayName( "VertexColors", "ModelImportConfiguration" )]
			[LocalizedCategory( "_General", "ModelImportConfiguration" )]
			[DefaultValue( false )]
			[TypeConverter( typeof( LocalizedBooleanConverter ) )]
			public bool VertexColors
			{
				get { return vertexColors; }
				set { vertexColors = value; }
			}

			[LocalizedDisplayName( "EdgeList", "ModelImportConfiguration" )]
			[LocalizedCategory( "_General", "ModelImportConfiguration" )]
			[DefaultValue( true )]
			[TypeConverter( typeof( LocalizedBooleanConverter ) )]
			public bool EdgeList
			{
				get { return edgeList; }
				set { edgeList = value; }
			}

			[LocalizedDisplayName( "AllowMergeSubMeshes", "ModelImportConfiguration" )]
			[LocalizedCategory( "_General", "ModelImportConfiguration" )]
			[DefaultValue( true )]
			[TypeConverter( typeof( LocalizedBooleanConverter ) )]
			public bool AllowMergeSubMeshes
			{
				get { return allowMergeSubMeshes; }
				set { allowMergeSubMeshes = value; }
			}

			[LocalizedDisplayName( "PivotPosition", "ModelImportConfiguration" )]
			[LocalizedCategory( "_Transform", "ModelImportConfiguration" )]
			[DefaultValue( typeof( Vec3 ), "0 0 0" )]
			public Vec3 PivotPosition
			{
				get { return pivotPosition; }
				set { pivotPosition = value; }
			}

			[LocalizedDisplayName( "PivotRotation", "ModelImportConfiguration" )]
			[LocalizedCategory( "_Transform", "ModelImportConfiguration" )]
			[DefaultValue( typeof( Quat ), "0 0 0" )]
			public Quat PivotRotation
			{
				get { return pivotRotation; }
				set { pivotRotation = value; }
			}

			[LocalizedDisplayName( "LODsCount", "ModelImportConfiguration" )]
			[LocalizedCategory( "LODs", "ModelImportConfiguration" )]
			[DefaultValue( 0 )]
			public int LODsCount
			{
				get { return lODsCount; }
				set { lODsCount = value; }
			}

			/// <summary>
			/// Spacing of LOD switch distances: with 3 LODs and a distance of 10, SaveMesh asks for
			/// levels at 10, 20 and 30.
			/// </summary>
			[LocalizedDisplayName( "LODsDistance", "ModelImportConfiguration" )]
			[LocalizedCategory( "LODs", "ModelImportConfiguration" )]
			[DefaultValue( 10.0f )]
			public float LODsDistance
			{
				get { return lODsDistance; }
				set { lODsDistance = value; }
			}

			[LocalizedDisplayName( "LODsReduction", "ModelImportConfiguration" )]
			[LocalizedCategory( "LODs", "ModelImportConfiguration" )]
			[DefaultValue( 0.3f )]
			public float LODsReduction
			{
				// Passed to GenerateLodLevels as the proportional vertex reduction for the levels.
				get { return lODsReduction; }
				set { lODsReduction = value; }
			}

			//

			[LocalizedDisplayName( "CreateSkeleton", "ModelImportConfiguration" )]
			[LocalizedCategory( "Animation", "ModelImportConfiguration" )]
			[DefaultValue( false )]
			[TypeConverter( typeof( LocalizedBooleanConverter ) )]
			public bool CreateSkeleton
			{
				get { return createSkeleton; }
				set { createSkeleton = value; }
			}

			[LocalizedDisplayName( "Animations", "ModelImportConfiguration" )]
			[LocalizedCategory( "Animation", "ModelImportConfiguration" )]
			[TypeConverter( typeof( CollectionTypeConverter ) )]
			public List<AnimationItem> Animations
			{
				// Returns the live list, so items added through the property grid become part of
				// this mesh.
				get { return animations; }
			}

			[LocalizedDisplayName( "AnimationSpeed", "ModelImportConfiguration" ), DefaultValue( 1.0f )]
			[LocalizedDescription( "Animation speed multiplier.", "ModelImportConfiguration" )]
			[LocalizedCategory( "Animation", "ModelImportConfiguration" )]
			public float AnimationSpeed
			{
				get { return animationSpeed; }
				set { animationSpeed = value; }
			}

			//

			public override void OnLoad( TextBlock block )
			{
				// The base call reads the name first. Sources and animations are appended to the
				// existing lists; LoadFromTextBlock always loads into a newly created ImportMesh,
				// so there they start empty.
				base.OnLoad( block );

				TextBlock sourcesBlock = block.FindChild( "sources" );
				if( sourcesBlock != null )
				{
					foreach( TextBlock sourceBlock in sourcesBlock.Children )
					{
						// Every child of the sources block becomes one Source regardless of its
						// block name; OnSave names them "item".
						Source source = new Source( this );
						source.Load( sourceBlock );
						sources.Add( source );
					}
				}

				if( block.IsAttributeExist( "tangents" ) )
					tangents = bool.Parse( block.GetAttribute( "tangents" ) );
				if( block.IsAttributeExist( "vertexColors" ) )
					vertexColors = bool.Parse( block.GetAttribute( "vertexColors" ) );
				if( block.IsAttributeExist( "edgeList" ) )
					edgeList = bool.Parse( block.GetAttribute( "edgeList" ) );
				if( block.IsAttributeExist( "allowMergeSubMeshes" ) )
					allowMergeSubMeshes = bool.Parse( block.GetAttribute( "allowMergeSubMeshes" ) );
				if( block.IsAttributeExist( "pivotPosition" ) )
					pivotPosition = Vec3.Parse( block.GetAttribute( "pivotPosition" ) );
				if( block.IsAttributeExist( "pivotRotation" ) )
					pivotRotation = Quat.Parse( block.GetAttribute( "pivotRotation" ) );
				if( block.IsAttributeExist( "lodsCount" ) )
					lODsCount = int.Parse( block.GetAttribute( "lodsCount" ) );
				if( block.IsAttributeExist( "lodsDistance" ) )
					lODsDistance = float.Parse( block.GetAttribute( "lodsDistance" ) );
				if( block.IsAttributeExist( "lodsReduction" ) )
					lODsReduction = float.Parse( block.GetAttribute( "lodsReduction" ) );

				if( block.IsAttributeExist( "createSkeleton" ) )
					createSkeleton = bool.Parse( block.GetAttribute( "createSkeleton" ) );

				TextBlock animationsBlock = block.FindChild( "animations" );
				if( animationsBlock != null )
				{
					foreach( TextBlock animationBlock in animationsBlock.Children )
					{
						var animation = new AnimationItem();
						animation.Load( animationBlock );
						animations.Add( animation );
					}
				}
				if( block.IsAttributeExist( "animationSpeed" ) )
					animationSpeed = float.Parse( block.GetAttribute( "animationSpeed" ) );
			}

			public override void OnSave( TextBlock block )
			{
				// The sources child is always written, even with no sources, whereas the
				// animations child only when there is at least one item; the flags and numbers are
				// written only when they differ from their field initializers.
				base.OnSave( block );

				TextBlock sourcesBlock = block.AddChild( "sources" );
				foreach( var source in Sources )
				{
					var sourceBlock = sourcesBlock.AddChild( "item" );
					source.Save( sourceBlock );
				}

				if( !tangents )
					block.SetAttribute( "tangents", tangents.ToString() );
				if( vertexColors )
					block.SetAttribute( "vertexColors", vertexColors.ToString() );
				if( !edgeList )
					block.SetAttribute( "edgeList", edgeList.ToString() );
				if( !allowMergeSubMeshes )
					block.SetAttribute( "allowMergeSubMeshes", allowMergeSubMeshes.ToString() );
				if( pivotPosition != Vec3.Zero )
					block.SetAttribute( "pivotPosition", pivotPosition.ToString() );
				if( pivotRotation != Quat.Identity )
					block.SetAttribute( "pivotRotation", pivotRotation.ToString() );
				if( lODsCount != 0 )
					block.SetAttribute( "lodsCount", lODsCount.ToString() );
				if( lODsDistance != lODsDistanceDefault )
					block.SetAttribute( "lodsDistance", lODsDistance.ToString() );
				if( lODsReduction != lODsReductionDefault )
					block.SetAttribute( "lodsReduction", lODsReduction.ToString() );
				if( createSkeleton )
					block.SetAttribute( "createSkeleton", createSkeleton.ToString() );

				if( animations.Count != 0 )
				{
					TextBlock animationsBlock = block.AddChild( "animations" );

					foreach( var animation in animations )
					{
						var animationBlock = animationsBlock.AddChild( "item" );
						animation.Save( animationBlock );
					}
				}

				if( animationSpeed != 1.0f )
					block.SetAttribute( "animationSpeed", animationSpeed.ToString() );
			}

			////

			private static bool HasAllVertexComponents( Mesh mesh )
			{
				// True only when every submesh's vertex declaration has both texture coordinates
				// and normals, reading the shared vertex data for submeshes that use it. A mesh
				// without submeshes gives true. SaveMesh checks this before calling
				// BuildTangentVectors.
				foreach( SubMesh subMesh in mesh.SubMeshes )
				{
					VertexData vertexData = subMesh.UseSharedVertices ? mesh.SharedVertexData : subMesh.VertexData;
					var declaration = vertexData.VertexDeclaration;

					if( declaration.FindElementBySemantic( VertexElementSemantic.TextureCoordinates ) == -1 )
						return false;
					if( declaration.FindElementBySemantic( VertexElementSemantic.Normal ) == -1 )
						return false;
				}
				return true;
			}

			////

			public override string ToString()
			{
				return LocalizeText( "Mesh" ) + ": " + Name;
			}

			//

			public Source AddSource( string sourceName )
			{
				// Creates the source with this mesh as its owner. An empty sourceName makes the
				// Name setter warn and keep "", yet the source is still added.
				Source source = new Source( this );
				source.Name = sourceName;
				sources.Add( source );
				return source;
			}

			public void RemoveSource( Source source )
			{
				sources.Remove( source );
			}

			////

			private bool AreTextUserDictionariesEqual( Dictionary<string, string> a, Dictionary<string, string> b )
			{
				// Equal counts plus every key of a present in b with the same value means both
				// hold exactly the same pairs, since dictionary keys are unique. Values are
				// compared with the string != operator, which is ordinal and case-sensitive.
				if( a.Count != b.Count )
					return false;

				foreach( KeyValuePair<string, string> pair in a )
				{
					string value;
					if( !b.TryGetValue( pair.Key, out value ) )
						return false;
					if( pair.Value != value )
						return false;
				}
				return true;
			}

			private bool IsSourcesMergableAsSubMeshes( ModelImportSceneSource sceneSource, Source a, Source b )
			{
				// Two sources may share a submesh only when everything that becomes per-submesh
				// state matches: collision flag, unwrap channel, override material, user text, and
				// the vertex layout parts SaveMesh takes from the first scene mesh of a group.
				// Transforms are not compared because SaveMesh transforms each source's vertices
				// separately.
				if( a.AllowCollision != b.AllowCollision )
					return false;

				if( a.UVUnwrapChannel != b.UVUnwrapChannel )
					return false;

				if( a.OverrideMaterial != b.OverrideMaterial )
					return false;

				if( !AreTextUserDictionariesEqual( a.textUserDictionary, b.textUserDictionary ) )
					return false;

				var meshA = sceneSource.GetMeshByName( a.Name );
				var meshB = sceneSource.GetMeshByName( b.Name );

				// Tangent and color presence only matter when the output writes them; with
				// Tangents off, meshes that differ in tangents may still merge.
				if( Tangents && meshA.HasTangents != meshB.HasTangents )
					return false;
				if( VertexColors && meshA.HasVertexColor != meshB.HasVertexColor )
					return false;

				// check layers
				if( meshA.TextureCoordsCount != meshB.TextureCoordsCount )
					return false;

				// check material
				if( string.IsNullOrEmpty( a.OverrideMaterial ) && string.IsNullOrEmpty( b.OverrideMaterial ) )
				{
					// Reached with both overrides equal. When both are empty each submesh takes
					// the material of the group's first scene mesh, so the two scene materials
					// must also be equal.
					if( meshA.Material != meshB.Material )
						return false;
				}

				// check boneAssignments
				if( createSkeleton )
				{
					// With a skeleton, a source that has bone assignments is never merged, and
					// neither is any source paired with one.
					if( meshA.BoneAssignments != null || meshB.BoneAssignments != null )
						return false;
				}

				// check animations
				if( animations.Count > 0 )
					return false;

				// Any animation item returns false just above, so merging only ever happens for
				// meshes without animations.
				return true;
			}

			// Merge sources to lists that can be converted to one submesh
			private List<List<Source>> CollectSourcesForSubMeshes( ModelImportSceneSource sceneSource )
			{
				// Greedy grouping in Sources order: each source joins the first group whose first
				// member it can merge with, otherwise it starts a new group. Only the first member
				// of a group is compared. Example: sources A, B, C where B merges with A and C
				// with neither give [[A, B], [C]].
				var list = new List<List<Source>>();

				foreach( Source s in Sources )
				{
					// search for similar source
					bool added = false;
					foreach( List<Source> list2 in list )
					{
						if( IsSourcesMergableAsSubMeshes( sceneSource, list2[ 0 ], s ) )
						{
							list2.Add( s );
							added = true;
							break;
						}
					}

					if( !added )
					{
						// not found similar source, create new
						var list3 = new List<Source>();
						list3.Add( s );
						list.Add( list3 );
					}
				}

				return list;
			}

			/////////////////////

			private double[] GetKeyFrameTimesForOptimizedAnimationTracks( ModelImportSceneSource.BoneSource.BoneVec3Key[] positionKeys, ModelImportSceneSource.BoneSource.BoneQuatKey[] rotationKeys, ModelImportSceneSource.BoneSource.BoneVec3Key[] scalingKeys, double from, double to )
			{
				// Collects the key times that lie strictly inside (from, to) across the position,
				// rotation and scale keys, then adds from and to. SortedDictionary keys give
				// ascending times without duplicates. Example: from 0, to 10, position keys at 0,
				// 5, 12 and rotation keys at 5, 7 give 0, 5, 7, 10.
				SortedDictionary<double, int> times = new SortedDictionary<double, int>();

				// position
				for( int i = 0; i < positionKeys.Length; i++ )
				{
					if( from < positionKeys[ i ].Time && positionKeys[ i ].Time < to )
						times[ positionKeys[ i ].Time ] = 0;
				}

				// rotation
				for( int i = 0; i < rotationKeys.Length; i++ )
				{
					if( from < rotationKeys[ i ].Time && rotationKeys[ i ].Time < to )
						times[ rotationKeys[ i ].Time ] = 0;
				}

				// scaling
				for( int i = 0; i < scalingKeys.Length; i++ )
				{
					if( from < scalingKeys[ i ].Time && scalingKeys[ i ].Time < to )
						times[ scalingKeys[ i ].Time ] = 0;
				}

				// first and last frame
				times[ from ] = 0;
				times[ to ] = 0;

				return new List<double>( times.Keys ).ToArray();
			}

			/// <summary>
			/// Linear scan for the left key of the interval that contains time: the last key whose
			/// successor starts after it. Times before the second key give 0 and times at or after
			/// the last key give Length - 1. Example: key times 0, 4, 8 with time 5 give 1, with
			/// time 8 give 2. An empty array gives 0, so callers check the length first.
			/// </summary>
			int GetKeyFrameIndex( double time, ModelImportSceneSource.BoneSource.BoneVec3Key[] keys )
			{
				int index;

				for( index = 0; index < keys.Length - 1; index++ )
				{
					if( keys[ index + 1 ].Time > time )
						break;
				}

				return index;
			}

			/// <summary>
			/// Same scan as the Vec3 overload, for rotation keys.
			/// </summary>
			int GetKeyFrameIndex( double time, ModelImportSceneSource.BoneSource.BoneQuatKey[] keys )
			{
				int index;

				for( index = 0; index < keys.Length - 1; index++ )
				{
					if( keys[ index + 1 ].Time > time )
						break;
				}

				return index;
			}

			Vec3 Lerp( double time, ModelImportSceneSource.BoneSource.BoneVec3Key leftKey, ModelImportSceneSource.BoneSource.BoneVec3Key rightKey )
			{
				// Blends the two offsets by how far time lies between the key times. Example: keys
				// at 2 and 6 with time 3 give a factor of 0.25, so the result is 0.75 of the left
				// offset plus 0.25 of the right.
				double scale = rightKey.Time - leftKey.Time;
				float lerpFactor = (float)( ( time - leftKey.Time ) / scale );
				return ( 1.0f - lerpFactor ) * leftKey.Offset + lerpFactor * rightKey.Offset;
			}

			Quat Slerp( double time, ModelImportSceneSource.BoneSource.BoneQuatKey leftKey, ModelImportSceneSource.BoneSource.BoneQuatKey rightKey )
			{
				// Uses the same factor as Lerp, passed to Quat.Slerp between the two key
				// rotations.
				double scale = rightKey.Time - leftKey.Time;
				float lerpFactor = (float)( ( time - leftKey.Time ) / scale );
				return Quat.Slerp( leftKey.Rotation, rightKey.Rotation, lerpFactor );
			}

			/// <summary>
			/// Builds a temporary Skeleton from the scene bones, adds one animation per
			/// skeleton-type AnimationItem, moves the root bones into pivot space, scales them by
			/// OutputScale, and saves it to the real path of skeletonName. The temporary skeleton
			/// is disposed on each return; on success the saved file is appended to createdFiles.
			/// </summary>
			private bool SaveSkeleton( ModelImportSceneSource sceneSource, string skeletonName, List<CreatedFileItem> createdFiles )
			{
				var tempSkeletonName = MeshManager.Instance.GetUniqueName( "_TempSkeletonName" );

				//create temp
				Skeleton skel = SkeletonManager.Instance.Create( tempSkeletonName );

				// Maps each created bone name to its accumulated rotation, the parent's
				// accumulated rotation times the local one. Scene bones must arrive parent first:
				// a parent not yet created makes the method log an internal error and return
				// false.
				var outputBones = new Dictionary<string, Quat>();

				// create bones
				foreach( ModelImportSceneSource.BoneSource sourceBone in sceneSource.Bones )
				{
					Bone parentBone = null;
					ModelImportSceneSource.BoneSource sourceParentBone = null;

					if( sourceBone.Parent != null )
					{
						parentBone = skel.GetBone( sourceBone.Parent.Name );
						if( parentBone == null )
						{
							Log.Warning( "ERROR: Internal error: SaveSkeleton: parentBone == null." );
							skel.Dispose();
							return (false);
						}

						sourceParentBone = sceneSource.GetBoneByName( sourceBone.Parent.Name );
						if( sourceParentBone == null )
						{
							Log.Warning( "ERROR: Internal error: SaveSkeleton: sourceParentBone == null." );
							skel.Dispose();
							return (false);
						}
					}

					var pos = sourceBone.Position;
					var qut = sourceBone.Rotation;
					var scale = sourceBone.Scale;
					Quat parentQut = Quat.Identity;
					if( sourceParentBone != null )
						parentQut = outputBones[ sourceParentBone.Name ];

					Bone bone = skel.CreateBone( parentBone, sourceBone.Name );
					bone.Position = pos;
					bone.Rotation = qut;
					bone.Scale = scale;

					// Dictionary.Add throws if two scene bones share a name.
					outputBones.Add( bone.Name, parentQut * qut );
				}

				// The bone transforms set above become the binding pose; the keyframes below are
				// stored relative to them.
				skel.SetBindingPose();

				//create animations
				float animationFrameTime = 1.0f / sceneSource.AnimationFrameRate;
				// animationFrameTime is the duration of one frame, for example 1/30 with an
				// AnimationFrameRate of 30.
				foreach( var animationItem in animations )
				{
					// skip if animation is not skeleton
					if( !animationItem.IsSkeletonAnimation() )
						continue;

					//create disableBones
					var disableBones = new Set<string>();
					// Entries are matched exactly against bone names without trimming, so "a; b"
					// disables bones named "a" and " b".
					foreach( var str in animationItem.DisableBones.Split( ';' ) )
						disableBones.Add( str );

					// Frames covered times frame duration, divided by speed. Example: frames 10 to
					// 40 at 30 frames per unit and speed 1 give 30 × 1/30 = 1; speed 2 gives 0.5.
					float length = (float)( animationItem.FrameEnd - animationItem.FrameBegin ) * animationFrameTime / animationSpeed;
					Animation animation = skel.CreateAnimation( animationItem.Name, length );

					var timeBegin = animationItem.FrameBegin;
					var timeEnd = animationItem.FrameEnd;

					var bonesDisabled = new bool[ skel.Bones.Count ];
					for( int n = 0; n < skel.Bones.Count; n++ )
					{
						if( disableBones.Contains( skel.Bones[ n ].Name ) )
							bonesDisabled[ n ] = true;
					}

					////

					for( int n = 0; n < skel.Bones.Count; n++ )
					{
						if( !bonesDisabled[ n ] )
						{
							// Finds the scene bone by name; each skeleton bone was created above
							// from a scene bone with the same name.
							ModelImportSceneSource.BoneSource sourceBone = null;
							foreach( ModelImportSceneSource.BoneSource boneTemp in sceneSource.Bones )
							{
								if( boneTemp.Name == skel.Bones[ n ].Name )
								{
									sourceBone = boneTemp;
									break;
								}
							}

							var positionKeys = sourceBone.PositionKeys.ToArray();
							var rotationKeys = sourceBone.RotationKeys.ToArray();
							var scalingKeys = sourceBone.ScalingKeys.ToArray();

							//only animation keys
							double[] times = GetKeyFrameTimesForOptimizedAnimationTracks( positionKeys, rotationKeys, scalingKeys, timeBegin, timeEnd );
							// times holds timeBegin, timeEnd and every key time strictly between
							// them, so each enabled bone gets a track with keys at the clip's
							// first and last frame.
							if( times.Length != 0 )
							{
								//create node track
								NodeAnimationTrack animationTrack = animation.CreateNodeTrack( skel.Bones[ n ].Handle, skel.Bones[ n ] );

								//create keyframes
								foreach( double time in times )
								{
									// Key time relative to the clip start, scaled like the length:
									// frame 25 in a clip starting at frame 10, at 30 frames per
									// unit and speed 1, lands at 0.5.
									float animTime = (float)( time - timeBegin ) * animationFrameTime / animationSpeed;

									//interpolate
									Vec3 position;
									// A key time that matches a key exactly, or lies at or past
									// the last key, takes that key's value; times between keys are
									// interpolated. With no position keys the bind position is
									// used, which gives a zero offset below.
									if( positionKeys.Length > 0 )
									{
										var index = GetKeyFrameIndex( time, positionKeys );
										if( index < positionKeys.Length - 1 && positionKeys[ index ].Time != time )
										{
											var leftKey = positionKeys[ index ];
											var rightKey = positionKeys[ index + 1 ];
											position = Lerp( time, leftKey, rightKey );
										}
										else
											position = positionKeys[ index ].Offset;
									}
									else
										position = sourceBone.Position;

									Quat rotation;
									if( rotationKeys.Length > 0 )
									{
										var index = GetKeyFrameIndex( time, rotationKeys );
										if( index < rotationKeys.Length - 1 && rotationKeys[ index ].Time != time )
										{
											var leftKey = rotationKeys[ index ];
											var rightKey = rotationKeys[ index + 1 ];
											rotation = Slerp( time, leftKey, rightKey );
										}
										else
											rotation = rotationKeys[ index ].Rotation;
									}
									else
										rotation = sourceBone.Rotation;

									Vec3 scale;
									if( scalingKeys.Length > 0 )
									{
										var index = GetKeyFrameIndex( time, scalingKeys );
										if( index < scalingKeys.Length - 1 && scalingKeys[ index ].Time != time )
										{
											var leftKey = scalingKeys[ index ];
											var rightKey = scalingKeys[ index + 1 ];
											scale = Lerp( time, leftKey, rightKey );
										}
										else
											scale = scalingKeys[ index ].Offset;
									}
									else
										scale = sourceBone.Scale;

									/////////////////////////////////////

									var outputPos = position - sourceBone.Position;
									// Keys are stored relative to the binding pose: position as a
									// difference, rotation as the inverse bind rotation times the
									// sampled rotation, scale as sampled scale divided by bind
									// scale. A sample equal to the bind pose gives zero, identity
									// and (1, 1, 1).
									var outputRot = sourceBone.Rotation.GetInverse() * rotation;
									var outputScl = scale / sourceBone.Scale;

									/////////////////////////////////////

									//create keyframe
									TransformKeyFrame keyFrame = animationTrack.CreateNodeKeyFrame( animTime );
									keyFrame.Position = outputPos;
									keyFrame.Rotation = outputRot;
									keyFrame.Scale = outputScl;
								}

								animationTrack.Optimize();
							}
						}
					}
				}

				////

				var multiplier = Configuration.OutputScale;

				// Only root bones are changed; child bones keep their transforms relative to their
				// parents. Example: a pivot at (0, 0, 1) with identity rotation moves a root bone
				// at (0, 0, 1) to the origin. Root scale is multiplied by OutputScale.
				Quat invPivotRotation = pivotRotation.GetInverse();

				foreach( Bone rootBone in skel.RootBones )
				{
					rootBone.Position = invPivotRotation * ( rootBone.Position - pivotPosition );
					rootBone.Rotation = invPivotRotation * rootBone.Rotation;
					rootBone.Scale *= multiplier;
				}

				////write skeleton

				var realSkeletonFileName = VirtualFileSystem.GetRealPathByVirtual( skeletonName );
				// Existence is checked before Save overwrites the file and is passed to
				// CreatedFileItem as its changed flag.
				var realSkeletonFileSystemExists = File.Exists( realSkeletonFileName );
				if( !skel.Save( realSkeletonFileName ) )
				{
					Log.Warning( "Skeleton saving failed \"{0}\".", realSkeletonFileName );
					skel.Dispose();
					return (false);
				}
				createdFiles.Add( new CreatedFileItem( realSkeletonFileName, realSkeletonFileSystemExists ) );

				skel.Dispose();
				return (true);
			}

			/// <summary>
			/// Widens bounds and radius to cover animated vertex positions. It disables the enabled
			/// states, remembering the last one found, then for each state samples 40 evenly spaced
			/// times, updates the animation and adds every vertex from the shared and per-subobject
			/// animation bindings. Afterwards the remembered state alone is enabled again at its
			/// old time. Nothing happens when meshObj is null or has no animation states.
			/// </summary>
			private void SaveMeshObjectBoundsAndRadius( MeshObject meshObj, ref Bounds bounds, ref float radius )
			{
				List<Vec3> positions = null;
				if( meshObj != null && meshObj.AnimationStates != null )
				{
					MeshObject.AnimationState preservedState = null;
					var preservedStateTimePos = 0f;
					foreach( MeshObject.AnimationState state in meshObj.AnimationStates )
					{
						if( state.Enable )
						{
							preservedState = state;
							preservedStateTimePos = state.TimePosition;
							state.Enable = false;
						}
					}

					foreach( MeshObject.AnimationState state in meshObj.AnimationStates )
					{
						state.Enable = true;
						state.Weight = 1;

						const int maxFrames = 40;
						for( int i = 0; i < maxFrames; i++ )
						{
							// Example: a state of length 2 is sampled at 0, 0.05, up to 1.95; the
							// end time itself is never sampled.
							var timePosition = i / (float)maxFrames * state.Length;

							state.TimePosition = timePosition;

							meshObj._UpdateAnimation( true );

							VertexData vertexData = meshObj.GetSharedVerticesVertexDataAnimationBinding();
							if( vertexData != null )
							{
								vertexData.GetSomeGeometry( ref positions );

								foreach( Vec3 position in positions )
								{
									bounds.Add( position );

									// Radius is the largest distance from the mesh origin, not
									// from the centre of the bounds.
									var distance = position.Length();
									if( distance > radius )
										radius = distance;
								}
							}

							foreach( MeshObject.SubObject subObject in meshObj.SubObjects )
							{
								vertexData = subObject.GetVertexDataAnimationBinding();

								if( vertexData != null )
								{
									vertexData.GetSomeGeometry( ref positions );

									foreach( Vec3 position in positions )
									{
										bounds.Add( position );

										var distance = position.Length();
										if( distance > radius )
											radius = distance;
									}
								}
							}
						}

						state.Enable = false;
					}

					if( preservedState != null )
					{
						preservedState.Enable = true;
						preservedState.TimePosition = preservedStateTimePos;
					}
				}
			}

			/// <summary>
			/// Mirrors a coordinate inside the unit range, so U 0.2 becomes 0.8; values outside
			/// 0..1 are mirrored the same way, 1.5 becoming -0.5.
			/// </summary>
			private Vec2 InvertCoords( Vec2 retVal, bool invertU, bool invertV )
			{
				if( invertU )
					retVal.X = 1 - retVal.X;
				if( invertV )
					retVal.Y = 1 - retVal.Y;
				return retVal;
			}

			/// <summary>
			/// Builds a manual mesh from the grouped sources, one submesh per group with its own
			/// interleaved vertex buffer, then adds bone assignments, reorganizes buffers,
			/// generates LODs, tangents, edge list and bounds, and saves it to realMeshFileName.
			/// Bounds start from the static vertex positions and are widened by animated samples.
			/// The temporary mesh is disposed after the save attempt; on success the file goes into
			/// createdFiles.
			/// </summary>
			private unsafe bool SaveMesh( ModelImportSceneSource sceneSource, string realMeshFileName, string skeletonName, Dictionary<ModelImportSceneSource.MaterialSource, MaterialGenerationData> generatedMaterials, List<CreatedFileItem> createdFiles )
			{
				Bounds bounds = Bounds.Cleared;
				// Starts below zero so the first vertex sets it; a mesh that ends with no positive
				// distance gets the 0.1 fallback further down.
				float radius = -1;

				var tempMeshName = MeshManager.Instance.GetUniqueName( "_TempMeshName" );
				Mesh mesh = MeshManager.Instance.CreateManual( tempMeshName );
				// DataSource records the configuration file; GenerateFiles reads it back through
				// GetFileSourceForMesh to decide whether an existing mesh may be overwritten.
				mesh.DataSource = Configuration.FileName;
				if( skeletonName != null )
					mesh.SkeletonName = skeletonName;

				// Scene tangents are copied only when every source has them; otherwise no submesh
				// gets a tangent element and tangents are rebuilt after the LODs, if the mesh has
				// texture coordinates and normals.
				bool sourcesHaveTangents = true;
				foreach( var source in Sources )
				{
					// IsValid, which GenerateFiles runs before any mesh is saved, checks that each
					// source name resolves to a scene mesh.
					var sceneSourceMesh = sceneSource.GetMeshByName( source.Name );
					if( !sceneSourceMesh.HasTangents )
					{
						sourcesHaveTangents = false;
						break;
					}
				}

				// create submeshes
				List<List<Source>> sourcesForSubMeshes;
				// With merging off each source becomes its own one-element group, so the loop
				// below handles both cases alike.
				if( AllowMergeSubMeshes )
					sourcesForSubMeshes = CollectSourcesForSubMeshes( sceneSource );
				else
				{
					sourcesForSubMeshes = new List<List<Source>>();
					foreach( var source in Sources )
					{
						var list = new List<Source>();
						list.Add( source );
						sourcesForSubMeshes.Add( list );
					}
				}

				foreach( var sourcesForSubMesh in sourcesForSubMeshes )
				{
					var sceneMeshes = new ModelImportSceneSource.MeshSource[ sourcesForSubMesh.Count ];
					for( int n = 0; n < sceneMeshes.Length; n++ )
						sceneMeshes[ n ] = sceneSource.GetMeshByName( sourcesForSubMesh[ n ].Name );

					// Per-submesh settings and the vertex layout come from the group's first
					// source and scene mesh; CollectSourcesForSubMeshes only groups sources whose
					// such settings match.
					var source = sourcesForSubMesh[ 0 ];
					var sceneMesh = sceneMeshes[ 0 ];

					// At most four coordinate sets are written, one for each texCoord field of a
					// scene vertex.
					var maxTextureCoords = Math.Min( sceneMesh.TextureCoordsCount, 4 );

					SubMesh subMesh = mesh.CreateSubMesh();
					subMesh.UseSharedVertices = false;
					subMesh.AllowCollision = source.AllowCollision;

					// get material for submesh
					if( !string.IsNullOrEmpty( source.OverrideMaterial ) )
						subMesh.MaterialName = source.OverrideMaterial;
					else if( sceneMesh.Material != null )
					{
						// Using a scene material marks it for generation; GenerateFiles later
						// writes only materials whose needGenerate is set.
						var data = generatedMaterials[ sceneMesh.Material ];
						subMesh.MaterialName = data.newName;
						data.needGenerate = true;
					}
					else
						subMesh.MaterialName = "";

					if( source.UVUnwrapChannel != Source.UVUnwrapChannels.None )
						subMesh.UnwrappedTexCoordIndex = (int)source.UVUnwrapChannel - 1;

					// User text comes from the first source only; merged sources were required to
					// hold identical pairs.
					foreach( var item in source.TextUserDictionary )
						subMesh.SetTextUserValue( item.Key, item.Value );

					//build vertex and index data
					var vertexPositionOffset = 0;
					var vertexNormalOffset = 0;
					var vertexColorOffset = 0;
					var vertexTexCoordOffset = new int[ maxTextureCoords ];
					var vertexTangentOffset = 0;

					VertexDeclaration vertexDeclaration = HardwareBufferManager.Instance.CreateVertexDeclaration();
					// Each element is appended to stream 0 at the current vertex size, so an
					// offset equals the sum of the earlier element sizes. Example, with 4-byte
					// floats and a 4-byte color: position 0, normal 12, color 24, first texture
					// coordinate 28.
					vertexPositionOffset = vertexDeclaration.GetVertexSizeInBytes( 0 );
					vertexDeclaration.AddElement( 0, vertexDeclaration.GetVertexSizeInBytes( 0 ), VertexElementType.Float3, VertexElementSemantic.Position );

					vertexNormalOffset = vertexDeclaration.GetVertexSizeInBytes( 0 );
					vertexDeclaration.AddElement( 0, vertexDeclaration.GetVertexSizeInBytes( 0 ), VertexElementType.Float3, VertexElementSemantic.Normal );

					// Color is included only when enabled and the group's first scene mesh has
					// colors; the per-vertex write below repeats this test against that same first
					// mesh.
					if( VertexColors && sceneMesh.HasVertexColor )
					{
						vertexColorOffset = vertexDeclaration.GetVertexSizeInBytes( 0 );
						vertexDeclaration.AddElement( 0, vertexDeclaration.GetVertexSizeInBytes( 0 ), VertexElementType.ColorARGB, VertexElementSemantic.Diffuse );
					}

					for( int texCoordIndex = 0; texCoordIndex < maxTextureCoords; texCoordIndex++ )
					{
						vertexTexCoordOffset[ texCoordIndex ] = vertexDeclaration.GetVertexSizeInBytes( 0 );
						vertexDeclaration.AddElement( 0, vertexDeclaration.GetVertexSizeInBytes( 0 ), VertexElementType.Float2, VertexElementSemantic.TextureCoordinates, texCoordIndex );
					}

					if( Tangents )
						if( sourcesHaveTangents )
						{
							vertexTangentOffset = vertexDeclaration.GetVertexSizeInBytes( 0 );
							vertexDeclaration.AddElement( 0, vertexDeclaration.GetVertexSizeInBytes( 0 ), VertexElementType.Float4, VertexElementSemantic.Tangent );
						}

					// Stride of one interleaved vertex: position, normal, two texture coordinate
					// sets and a tangent give 12 + 12 + 8 + 8 + 16 = 56 bytes.
					var vertexSize = vertexDeclaration.GetVertexSizeInBytes( 0 );

					int totalVertexCount = 0;
					int totalIndexCount = 0;
					foreach( var sceneMesh2 in sceneMeshes )
					{
						totalVertexCount += sceneMesh2.Vertices.Length;
						totalIndexCount += sceneMesh2.Indices.Length;
					}

					// One native block holds every vertex of the group and is freed once
					// VertexData.CreateFromArray has returned.
					var vertexData = NativeUtils.Alloc( NativeMemoryAllocationType.General, totalVertexCount * vertexSize );
					var indicesArray = new int[ totalIndexCount ];

					byte* pVertexData = (byte*)vertexData;
					var vertexCounter = 0;
					var indexCounter = 0;

					for( var nSource = 0; nSource < sourcesForSubMesh.Count; nSource++ )
					{
						var sourceNext = sourcesForSubMesh[ nSource ];
						var sceneMeshNext = sceneMeshes[ nSource ];

						var multiplier = Configuration.OutputScale;

						Mat4 transform;
						Quat normalRotation;

						// With a skeleton, vertices get only the output scale and then the inverse
						// pivot transform; without one, each vertex is scaled, rotated and placed
						// by its source, moved into pivot space, then scaled by OutputScale. With
						// the matrix applied as transform * position, the rightmost factor acts on
						// the vertex first.
						if( skeletonName != null )
						{
							transform = new Mat4( pivotRotation.ToMat3(), pivotPosition ).GetInverse() *
										Mat3.FromScale( new Vec3( multiplier, multiplier, multiplier ) ).ToMat4();
							// Normals and tangents take only this rotation, no scale or
							// translation, and are renormalized after it.
							normalRotation = pivotRotation.GetInverse();
						}
						else
						{
							transform = Mat3.FromScale( new Vec3( multiplier, multiplier, multiplier ) ).ToMat4() *
										new Mat4( pivotRotation.ToMat3(), pivotPosition ).GetInverse() *
										new Mat4( sourceNext.Rotation.ToMat3() * Mat3.FromScale( sourceNext.Scale ), sourceNext.Position );
							normalRotation = pivotRotation.GetInverse() * sourceNext.Rotation;
						}

						// Index of this source's first vertex in the shared buffer; it is added to
						// the source's own indices. Example: when the first source has 100
						// vertices, index 5 of the second source becomes 105.
						var startVertexIndex = vertexCounter;

						for( var v = 0; v < sceneMeshNext.Vertices.Length; v++ )
						{
							var vertex = sceneMeshNext.Vertices[ v ];

							Vec3 position = transform * vertex.position;

							*(Vec3*)( pVertexData + vertexPositionOffset ) = position;

							*(Vec3*)( pVertexData + vertexNormalOffset ) = ( normalRotation * vertex.normal ).GetNormalize();

							if( VertexColors && sceneMesh.HasVertexColor )
							{
								// Byte 0 gets Z, byte 1 Y, byte 2 X and byte 3 W, each multiplied
								// by 255 and truncated, so 1.0 becomes 255 and 0.5 becomes 127.
								byte* pColorData = pVertexData + vertexColorOffset;
								*( pColorData + 3 ) = (byte)( vertex.color.W * 255 );
								*( pColorData + 2 ) = (byte)( vertex.color.X * 255 );
								*( pColorData + 1 ) = (byte)( vertex.color.Y * 255 );
								*( pColorData ) = (byte)( vertex.color.Z * 255 );
							}

							for( int texCoordIndex = 0; texCoordIndex < maxTextureCoords; texCoordIndex++ )
							{
								var texCoord = new Vec2();
								switch( texCoordIndex )
								{
								case 0:
									texCoord = vertex.texCoord0;
									break;
								case 1:
									texCoord = vertex.texCoord1;
									break;
								case 2:
									texCoord = vertex.texCoord2;
									break;
								case 3:
									texCoord = vertex.texCoord3;
									break;
								}
								// Flips are applied per source, so merged sources may flip
								// differently within one submesh.
								texCoord = InvertCoords( texCoord, sourceNext.InvertUCoordinate, sourceNext.InvertVCoordinate );

								*(Vec2*)( pVertexData + vertexTexCoordOffset[ texCoordIndex ] ) = texCoord;
							}

							if( Tangents )
								if( sourcesHaveTangents )
								{
									*(Vec4*)( pVertexData + vertexTangentOffset ) = new Vec4(
										( normalRotation * vertex.tangent.ToVec3() ).GetNormalize(),
										vertex.tangent.W );
								}

							// Moves to the next vertex; every element offset is relative to the
							// start of the current vertex.
							pVertexData += vertexSize;

							vertexCounter++;

							////////////////////////////////////////////////////////////

							bounds.Add( position );

							var distance = position.Length();
							if( distance > radius )
								radius = distance;
						}

						//indices
						for( var n = 0; n < sceneMeshNext.Indices.Length; n++ )
						{
							// An index that points past the group's total vertex count is logged
							// and not stored.
							if( startVertexIndex + sceneMeshNext.Indices[ n ] >= totalVertexCount )
							{
								Log.Warning( LocalizeText( "Model Import Configuration: Save mesh: Vertex index too larger than vertex count." ) );
								continue;
							}

							indicesArray[ indexCounter++ ] = startVertexIndex + sceneMeshNext.Indices[ n ];
						}
					}

					subMesh.VertexData = VertexData.CreateFromArray( vertexDeclaration, vertexData, totalVertexCount * vertexSize );
					HardwareBufferManager.Instance.DestroyVertexDeclaration( vertexDeclaration );
					NativeUtils.Free( vertexData );

					subMesh.IndexData = IndexData.CreateFromArray( indicesArray, 0, indicesArray.Length, true );

					//BoneAssignments
					if( skeletonName != null )
					{
						// Bone assignments use the same running vertex start as the vertex pass. A
						// vertex that gets no assignment is bound with weight 1 to bone index 0,
						// so every vertex ends up assigned.
						var startVertexIndex = 0;
						for( var nSource = 0; nSource < sourcesForSubMesh.Count; nSource++ )
						{
							var sceneMeshNext = sceneMeshes[ nSource ];

							var assignedVertices = new bool[ sceneMeshNext.VertexCount ];
							for( int n = 0; n < sceneMeshNext.VertexCount; n++ )
								assignedVertices[ n ] = false;

							if( sceneMeshNext.BoneAssignments != null )
							{
								for( int n = 0; n < sceneMeshNext.BoneAssignments.Length; n++ )
								{
									var boneGroup = sceneMeshNext.BoneAssignments[ n ];
									foreach( ModelImportSceneSource.MeshSource.BoneAssignmentItem item in boneGroup )
									{
										if( startVertexIndex + item.VertexIndex >= totalVertexCount )
										{
											Log.Warning( LocalizeText( "Model Import Configuration: Save mesh: Bone assignment vertex index larger than vertex count." ) );
											continue;
										}

										subMesh.AddBoneAssignment( startVertexIndex + item.VertexIndex, item.BoneIndex, item.Weight );
										assignedVertices[ item.VertexIndex ] = true;
									}
								}
							}

							for( int n = 0; n < sceneMeshNext.VertexCount; n++ )
							{
								if( !assignedVertices[ n ] )
									subMesh.AddBoneAssignment( startVertexIndex + n, 0, 1.0f );
							}

							// Advances by the vertex count, matching the order vertices were
							// written into the buffer.
							startVertexIndex += sceneMeshNext.Vertices.Length;
						}
					}
				}

				//reorganize submesh buffers
				foreach( SubMesh subMesh in mesh.SubMeshes )
					subMesh.VertexData._ReorganizeBuffers( skeletonName != null, false );

				//create LODs
				if( LODsCount > 0 )
				{
					// Example: 3 LODs at distance 10 give 10, 20 and 30.
					float[] distances = new float[ lODsCount ];

					for( int n = 0; n < lODsCount; n++ )
						distances[ n ] = lODsDistance * ( n + 1 );

					mesh.GenerateLodLevels( distances, ProgressiveMeshVertexReductionQuota.Proportional, lODsReduction );
				}

				//create tangents
				if( Tangents && !sourcesHaveTangents && HasAllVertexComponents( mesh ) )
					mesh.BuildTangentVectors( VertexElementSemantic.Tangent, 0, 0, true );

				//EdgeList
				mesh.EdgeList = EdgeList;

				//create bounds and radius
				{
					// A temporary scene object lets the animation states deform the vertices for
					// bounds sampling; it is disposed right after.
					var meshObj = SceneManager.Instance.CreateMeshObject( mesh.Name );
					SaveMeshObjectBoundsAndRadius( meshObj, ref bounds, ref radius );
					meshObj.Dispose();

					// Fallbacks for a mesh without usable vertices: a cube from -0.1 to 0.1 on
					// each axis and a radius of 0.1.
					if( bounds.IsCleared() )
						bounds = new Bounds( new Vec3( -0.1f, -0.1f, -0.1f ), new Vec3( 0.1f, 0.1f, 0.1f ) );

					if( radius <= 0 )
						radius = 0.1f;

					mesh.SetBoundsAndRadius( bounds, radius );
				}

				//save mesh
				var realMeshFileSystemExists = File.Exists( realMeshFileName );
				// Existence was captured before Save, so the CreatedFileItem changed flag reflects
				// the state before writing.
				if( !mesh.Save( realMeshFileName ) )
				{
					Log.Warning( LocalizeText( "Model Import: Unable to save mesh \"{0}\"." ), realMeshFileName );
					mesh.Dispose();
					return (false);
				}
				createdFiles.Add( new CreatedFileItem( realMeshFileName, realMeshFileSystemExists ) );

				mesh.Dispose();
				return (true);
			}

			/// <summary>
			/// Dry-run counterpart of GenerateMeshFiles: adds the mesh path and, when a skeleton
			/// would be written, the skeleton path, and marks the scene materials of sources
			/// without an override for generation so GetOutputVirtualFileNames can list material
			/// files. It writes nothing, and it skips sources whose scene mesh is not found.
			/// </summary>
			internal void CollectMeshOutputPaths( ModelImportSceneSource sceneSource, Dictionary<ModelImportSceneSource.MaterialSource, MaterialGenerationData> generatedMaterials, List<string> outputFiles )
			{
				//mesh
				string dir;
				if( !string.IsNullOrEmpty( Configuration.OverrideMeshDirectory ) )
					dir = Configuration.OverrideMeshDirectory;
				else
					dir = Path.GetDirectoryName( Configuration.FileName );
				// Example: Name "Car" with the configuration in directory "Models" gives
				// Path.Combine("Models", "Car.mesh").
				var virtualFileName = Path.Combine( dir, Name + ".mesh" );

				outputFiles.Add( virtualFileName );

				//mark used materials
				foreach( var source in sources )
				{
					if( string.IsNullOrEmpty( source.OverrideMaterial ) )
					{
						var sceneMesh = sceneSource.GetMeshByName( source.Name );
						if( sceneMesh != null && sceneMesh.Material != null )
						{
							var material = generatedMaterials[ sceneMesh.Material ];
							material.needGenerate = true;
						}
					}
				}

				//skeleton
				if( createSkeleton && sceneSource.Bones.Count > 0 )
				{
					var virtualSkeletonName = Path.Combine( dir, Name + ".skeleton" );
					outputFiles.Add( virtualSkeletonName );
				}
			}

			/// <summary>
			/// Resolves the mesh and skeleton paths as CollectMeshOutputPaths does, writes the
			/// skeleton first when createSkeleton is on and the scene has bones, then the mesh
			/// referring to it by virtual name. Returns false at the first failed write, so the
			/// skeleton may already be on disk when the mesh fails.
			/// </summary>
			internal bool GenerateMeshFiles( ModelImportSceneSource sceneSource, Dictionary<ModelImportSceneSource.MaterialSource, MaterialGenerationData> generatedMaterials, bool overwriteManuallyUpdatedFiles, List<CreatedFileItem> createdFiles )
			{
				string dir;
				if( !string.IsNullOrEmpty( Configuration.OverrideMeshDirectory ) )
					dir = Configuration.OverrideMeshDirectory;
				else
					dir = Path.GetDirectoryName( Configuration.FileName );
				var meshName = Path.Combine( dir, Name + ".mesh" );
				var realMeshFileName = VirtualFileSystem.GetRealPathByVirtual( meshName );

				// Stays null without a skeleton, which makes SaveMesh apply source transforms and
				// add no bone assignments.
				string skeletonName = null;
				if( createSkeleton && sceneSource.Bones.Count > 0 )
				{
					skeletonName = Path.Combine( dir, Name + ".skeleton" );

					// save skeleton
					if( !SaveSkeleton( sceneSource, skeletonName, createdFiles ) )
						return (false);
				}

				// save mesh
				if( !SaveMesh( sceneSource, realMeshFileName, skeletonName, generatedMaterials, createdFiles ) )
					return (false);

				return (true);
			}
		}

		////

		/// <summary>Implements the mesh import configuration object.</summary>
		public abstract class ImportObject
		{
			/// <summary>
			/// Owning configuration; ImportMesh reads OutputScale, FileName and
			/// OverrideMeshDirectory through it.
			/// </summary>
			ModelImportConfiguration configuration;
			string name;

			public ImportObject( ModelImportConfiguration configuration )
			{
				this.configuration = configuration;
			}

			[Browsable( false )]
			public ModelImportConfiguration Configuration
			{
				get { return configuration; }
			}

			[LocalizedDisplayName( "Name", "ModelImportConfiguration" )]
			[LocalizedCategory( "_General", "ModelImportConfiguration" )]
			public string Name
			{
				get { return name; }
				// Same rule as Source.Name: empty values warn and leave the name unchanged. OnLoad
				// assigns the field directly, so a loaded name can be empty, and without a name
				// attribute it stays null.
				set
				{
					if( string.IsNullOrEmpty( value ) )
					{
						Log.Warning( ModelImportConfiguration.LocalizeText( "Name can't be empty." ) );
						return;
					}

					if( name == value )
						return;

					name = value;
				}
			}

			/// <summary>
			/// Reads only the name; ImportMesh.OnLoad calls this first and then reads its own
			/// attributes.
			/// </summary>
			public virtual void OnLoad( TextBlock block )
			{
				if( block.IsAttributeExist( "name" ) )
					name = block.GetAttribute( "name" );
			}

			public virtual void OnSave( TextBlock block )
			{
				block.SetAttribute( "name", name );
			}
		}

		////

		internal class MaterialGenerationData
		{
			/// <summary>
			/// Per-material state shared across one generation run: newName is the output name
			/// after renaming, and needGenerate is set by meshes that use the material and read
			/// when material files are written.
			/// </summary>
			public bool needGenerate;
			public string newName;
		}

		public class RenameMaterialItem
		{
			/// <summary>
			/// An entry takes effect only when both names are non-empty; for a repeated original
			/// name the last entry wins, because the rename maps are filled by indexer assignment.
			/// </summary>
			string originalName = "";
			string newName = "";

			public string OriginalName
			{
				get { return originalName; }
				set { originalName = value; }
			}

			public string NewName
			{
				get { return newName; }
				set { newName = value; }
			}

			public override string ToString()
			{
				return string.Format( LocalizeText( "From \"{0}\" to \"{1}\"" ), originalName, newName );
			}
		}

		internal class TextureGenerationData
		{
			/// <summary>
			/// newVirtualFileName is where the texture is written; normalMap makes conversion use
			/// NormalMapFormat instead of BaseMapFormat.
			/// </summary>
			public string newVirtualFileName;
			public bool normalMap;
		}

		/// <summary>
		/// Original keeps the referenced file's extension; the other values pick an output
		/// extension in GetFileExtensionByMapFormat and, for the DDS values, the compression in
		/// SaveTextureFile.
		/// </summary>
		[TypeConverter( typeof( LocalizedEnumConverter ) )]
		public enum MapFormats
		{
			[LocalizedDisplayName( "Original", "ModelImportConfiguration" )]
			Original,
			TGA,
			JPG,
			PNG,
			DDS_DXT1,
			DDS_DXT5,
			DDS_3DC,
			DDS_ARGB,
		}

		////

		public class CreatedFileItem
		{
			/// <summary>
			/// Records a written file by its real path. The changed flag is filled from File.Exists
			/// just before writing, so true means an existing file was replaced.
			/// </summary>
			string realPath;
			bool changed;

			public CreatedFileItem( string realPath, bool changed )
			{
				this.realPath = realPath;
				this.changed = changed;
			}

			public string RealPath
			{
				get { return realPath; }
				set { realPath = value; }
			}

			public bool Changed
			{
				get { return changed; }
				set { changed = value; }
			}
		}

		//

		const MapFormats baseMapFormatDefault = MapFormats.Original;
		const MapFormats normalMapFormatDefault = MapFormats.Original;

		/// <summary>
		/// sourceFile holds the path passed to the constructor and is exposed as FileName; the
		/// SourceFile property reads and writes rootfile instead.
		/// </summary>
		string sourceFile = "";
		string rootfile = "";
		float outputScale = 1.0f;
		List<ImportObject> objects = new List<ImportObject>();
		string overrideMeshDirectory = "";
		bool generateMaterials = true;
		string overrideMaterialDirectory = "";

		List<RenameMaterialItem> renameMaterials = new List<RenameMaterialItem>();

		bool generateTextures;
		string overrideTextureDirectory = "";
		MapFormats baseMapFormat = baseMapFormatDefault;
		MapFormats normalMapFormat = normalMapFormatDefault;

		////

		internal ModelImportConfiguration( string fileName )
		{
			this.sourceFile = fileName;
		}

		[Browsable( false )]
		public string FileName
		{
			get { return sourceFile; }
		}

		[LocalizedDisplayName( "SourceFile", "ModelImportConfiguration" )]
		[LocalizedCategory( "_General", "ModelImportConfiguration" )]
		[Editor( typeof( Editor3DModelSourceUITypeEditor ), typeof( UITypeEditor ) )]
		public string SourceFile
		{
			get { return rootfile; }
			set { rootfile = value; }
		}

		[LocalizedDisplayName( "OutputScale", "ModelImportConfiguration" )]
		[LocalizedCategory( "Transform", "ModelImportConfiguration" )]
		[DefaultValue( 1.0f )]
		public float OutputScale
		{
			get { return outputScale; }
			set { outputScale = value; }
		}

		[Browsable( false )]
		public IList<ImportObject> Objects
		{
			get { return objects.AsReadOnly(); }
		}

		////

		Type GetImportObjectTypeByName( string text )
		{
			// Only "mesh" is registered; any other block name gives null and LoadFromTextBlock
			// skips that object with a warning.
			if( text == "mesh" )
				return (typeof( ImportMesh ));
			return (null);
		}

		string GetBlockNameByImportObject( ImportObject importObject )
		{
			// Inverse of GetImportObjectTypeByName; any other ImportObject subtype logs a fatal
			// error.
			if( importObject is ImportMesh )
				return ("mesh");

			Log.Fatal( "ModelImportConfiguration: GetBlockNameByImportObject: Not implemented type." );
			return (null);
		}

		/// <summary>
		/// Clears the objects and rename entries first, but other settings keep their current
		/// values when their attribute is absent. Unknown map format names are ignored, while other
		/// malformed values throw from their parsers. Returns true whenever it does not throw.
		/// </summary>
		public bool LoadFromTextBlock( TextBlock block )
		{
			RemoveAllObjects();
			renameMaterials.Clear();

			if( block.IsAttributeExist( "sourceFile" ) )
				rootfile = block.GetAttribute( "sourceFile" );
			if( block.IsAttributeExist( "outputScale" ) )
				outputScale = float.Parse( block.GetAttribute( "outputScale" ) );
			if( block.IsAttributeExist( "overrideMeshDirectory" ) )
				overrideMeshDirectory = block.GetAttribute( "overrideMeshDirectory" );
			if( block.IsAttributeExist( "generateMaterials" ) )
				generateMaterials = bool.Parse( block.GetAttribute( "generateMaterials" ) );
			if( block.IsAttributeExist( "overrideMaterialDirectory" ) )
				overrideMaterialDirectory = block.GetAttribute( "overrideMaterialDirectory" );

			var renameMaterialsBlock = block.FindChild( "renameMaterials" );
			if( renameMaterialsBlock != null )
			{
				foreach( TextBlock itemBlock in renameMaterialsBlock.Children )
				{
					var item = new RenameMaterialItem();
					item.OriginalName = itemBlock.GetAttribute( "originalName" );
					item.NewName = itemBlock.GetAttribute( "newName" );
					renameMaterials.Add( item );
				}
			}

			if( block.IsAttributeExist( "generateTextures" ) )
				generateTextures = bool.Parse( block.GetAttribute( "generateTextures" ) );
			if( block.IsAttributeExist( "overrideTextureDirectory" ) )
				overrideTextureDirectory = block.GetAttribute( "overrideTextureDirectory" );
			if( block.IsAttributeExist( "baseMapFormat" ) )
			{
				try
				{
					baseMapFormat = (MapFormats)Enum.Parse( typeof( MapFormats ), block.GetAttribute( "baseMapFormat" ) );
				}
				catch { }
			}
			if( block.IsAttributeExist( "normalMapFormat" ) )
			{
				try
				{
					normalMapFormat = (MapFormats)Enum.Parse( typeof( MapFormats ), block.GetAttribute( "normalMapFormat" ) );
				}
				catch { }
			}

			var objectsBlock = block.FindChild( "objects" );
			if( objectsBlock != null )
			{
				foreach( TextBlock objectBlock in objectsBlock.Children )
				{
					string name = objectBlock.Name;

					Type type = GetImportObjectTypeByName( name );
					if( type == null )
					{
						string hint = string.Format( "Unable to load model import configuration \"{0}\". Object class name is not registered \"{1}\".", FileName, name );
						Log.Warning( hint );
						continue;
					}

					object[] parameters = new object[ 1 ];
					parameters[ 0 ] = this;
					// Creates the object through reflection, passing this configuration to its
					// constructor; NonPublic in the flags allows a non-public constructor as well.
					ImportObject importObject = (ImportObject)type.InvokeMember( "",
						BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance,
						null, null, parameters );

					// Loaded before being added, so an exception in OnLoad leaves the object out
					// of the list.
					importObject.OnLoad( objectBlock );

					objects.Add( importObject );
				}
			}

			return (true);
		}

		/// <summary>
		/// Mirrors LoadFromTextBlock: sourceFile and the objects child are always written and other
		/// settings only when they differ from their initial values, so loading the result into a
		/// new configuration restores the same values.
		/// </summary>
		public void SaveToTextBlock( TextBlock block )
		{
			block.SetAttribute( "sourceFile", rootfile );
			if( outputScale != 1.0f )
				block.SetAttribute( "outputScale", outputScale.ToString() );
			if( !string.IsNullOrEmpty( overrideMeshDirectory ) )
				block.SetAttribute( "overrideMeshDirectory", overrideMeshDirectory );
			if( !generateMaterials )
				block.SetAttribute( "generateMaterials", generateMaterials.ToString() );
			if( !string.IsNullOrEmpty( overrideMaterialDirectory ) )
				block.SetAttribute( "overrideMaterialDirectory", overrideMaterialDirectory );

			if( renameMaterials.Count != 0 )
			{
				var renameMaterialsBlock = block.AddChild( "renameMaterials" );

				foreach( RenameMaterialItem item in renameMaterials )
				{
					var itemBlock = renameMaterialsBlock.AddChild( "item" );
					itemBlock.SetAttribute( "originalName", item.OriginalName );
					itemBlock.SetAttribute( "newName", item.NewName );
				}
			}

			if( generateTextures )
				block.SetAttribute( "generateTextures", generateTextures.ToString() );
			if( !string.IsNullOrEmpty( overrideTextureDirectory ) )
				block.SetAttribute( "overrideTextureDirectory", overrideTextureDirectory );
			if( baseMapFormat != MapFormats.Original )
				block.SetAttribute( "baseMapFormat", baseMapFormat.ToString() );
			if( normalMapFormat != MapFormats.Original )
				block.SetAttribute( "normalMapFormat", normalMapFormat.ToString() );

			{
				var objectsBlock = block.AddChild( "objects" );

				foreach( var importObject in objects )
				{
					string name = GetBlockNameByImportObject( importObject );
					var objectBlock = objectsBlock.AddChild( name );
					importObject.OnSave( objectBlock );
				}
			}
		}

		public ImportMesh CreateMeshObject()
		{
			var retVal = new ImportMesh( this );
			objects.Add( retVal );
			return (retVal);
		}

		public void RemoveObject( ImportObject importObject )
		{
			objects.Remove( importObject );
		}

		/// <summary>
		/// Removes from the end of the list through RemoveObject, one object at a time.
		/// </summary>
		public void RemoveAllObjects()
		{
			while( objects.Count != 0 )
				RemoveObject( objects[ objects.Count - 1 ] );
		}

		[Editor( "Engine.Renderer.Editor.ModelImportConfigurationChooseDirectoryUITypeEditor, Renderer.Editor", typeof( UITypeEditor ) )]
		[LocalizedDisplayName( "OverrideMeshDirectory", "ModelImportConfiguration" )]
		[DefaultValue( "" )]
		[LocalizedCategory( "Meshes", "ModelImportConfiguration" )]
		public string OverrideMeshDirectory
		{
			get { return overrideMeshDirectory; }
			set { overrideMeshDirectory = value; }
		}

		[LocalizedDisplayName( "GenerateMaterials", "ModelImportConfiguration" )]
		[LocalizedCategory( "Materials", "ModelImportConfiguration" )]
		[DefaultValue( true )]
		[TypeConverter( typeof( LocalizedBooleanConverter ) )]
		public bool GenerateMaterials
		{
			get { return generateMaterials; }
			set { generateMaterials = value; }
		}

		[Editor( "Engine.Renderer.Editor.ModelImportConfigurationChooseDirectoryUITypeEditor, Renderer.Editor", typeof( UITypeEditor ) )]
		[LocalizedDisplayName( "OverrideMaterialDirectory", "ModelImportConfiguration" )]
		[DefaultValue( "" )]
		[LocalizedCategory( "Materials", "ModelImportConfiguration" )]
		public string OverrideMaterialDirectory
		{
			get { return overrideMaterialDirectory; }
			set { overrideMaterialDirectory = value; }
		}

		[LocalizedDisplayName( "RenameMaterials", "ModelImportConfiguration" )]
		[LocalizedCategory( "Materials", "ModelImportConfiguration" )]
		public List<RenameMaterialItem> RenameMaterials
		{
			get { return renameMaterials; }
		}

		[LocalizedDisplayName( "GenerateTextures", "ModelImportConfiguration" )]
		[LocalizedCategory( "Textures", "ModelImportConfiguration" )]
		[DefaultValue( false )]
		[TypeConverter( typeof( LocalizedBooleanConverter ) )]
		public bool GenerateTextures
		{
			get { return generateTextures; }
			set { generateTextures = value; }
		}

		[LocalizedDisplayName( "OverrideTextureDirectory", "ModelImportConfiguration" )]
		[Editor( "Engine.Renderer.Editor.ModelImportConfigurationChooseDirectoryUITypeEditor, Renderer.Editor", typeof( UITypeEditor ) )]
		[LocalizedCategory( "Textures", "ModelImportConfiguration" )]
		[DefaultValue( "" )]
		public string OverrideTextureDirectory
		{
			get { return overrideTextureDirectory; }
			set { overrideTextureDirectory = value; }
		}

		[LocalizedDisplayName( "BaseMapFormat", "ModelImportConfiguration" ), DefaultValue( MapFormats.Original )]
		[LocalizedDescription( "The most appropriate format is DXT1 for non-transparent and DXT5 for transparent textures.", "ModelImportConfiguration" )]
		[LocalizedCategory( "Textures", "ModelImportConfiguration" )]
		public MapFormats BaseMapFormat
		{
			get { return baseMapFormat; }
			set { baseMapFormat = value; }
		}

		[LocalizedDisplayName( "NormalMapFormat", "ModelImportConfiguration" )]
		[DefaultValue( MapFormats.Original )]
		[LocalizedDescription( "The most appropriate format for Normal Map is 3Dc.", "ModelImportConfiguration" )]
		[LocalizedCategory( "Textures", "ModelImportConfiguration" )]
		public MapFormats NormalMapFormat
		{
			get { return normalMapFormat; }
			set { normalMapFormat = value; }
		}

		string GetFileExtensionByMapFormat( MapFormats format )
		{
			// All four DDS variants share "dds", and Original gives "" since it forces no
			// extension; GetVirtualFileNameForHighLevelTexture only calls this for formats other
			// than Original.
			switch( format )
			{
			case MapFormats.TGA:
				return ("tga");
			case MapFormats.JPG:
				return ("jpg");
			case MapFormats.PNG:
				return ("png");
			case MapFormats.DDS_DXT1:
			case MapFormats.DDS_DXT5:
			case MapFormats.DDS_3DC:
			case MapFormats.DDS_ARGB:
				return ("dds");
			}
			return ("");
		}

		public override string ToString()
		{
			return LocalizeText( "Configuration" ) + ": " + rootfile;
		}

		/// <summary>
		/// Checks in order and stops at the first problem: at least one object, every mesh has
		/// sources, every source name exists in the scene, and a mesh that creates a skeleton has
		/// scene bones. error is null on success and a localized message otherwise.
		/// </summary>
		public bool IsValid( ModelImportSceneSource sceneSource, out string error )
		{
			if( Objects.Count == 0 )
			{
				error = LocalizeText( "No objects in current configuration." );
				return (false);
			}

			foreach( var importObject in Objects )
			{
				var importMesh = importObject as ImportMesh;
				if( importMesh != null )
				{
					if( importMesh.Sources.Count == 0 )
					{
						error = string.Format( LocalizeText( "Mesh \"{0}\" has no sources." ), importMesh.Name );
						return (false);
					}

					foreach( var source in importMesh.Sources )
					{
						if( sceneSource.GetMeshByName( source.Name ) == null )
						{
							error = string.Format( LocalizeText( "Source \"{0}\" is not available." ), source.Name );
							return (false);
						}
					}

					if( importMesh.CreateSkeleton && sceneSource.Bones.Count == 0 )
					{
						error = LocalizeText( "There are no bones in the scene for write a skeleton file." );
						return (false);
					}
				}
			}

			error = null;
			return (true);
		}

		/// <summary>
		/// Maps a texture reference to its output path: keeps only the file name, switches the
		/// extension for formats other than Original, and places it in the override texture
		/// directory or else the configuration's directory. Example: "maps/wood.tga" with DDS_DXT1,
		/// no override and the configuration in "Models" gives Path.Combine("Models", "wood.dds").
		/// </summary>
		string GetVirtualFileNameForHighLevelTexture( string fileName, MapFormats mapFormat )
		{
			// remove first "./"
			var file = Path.GetFileName( fileName );
			if( file.Length >= 2 && file.Substring( 0, 2 ) == "./" )
				file = file.Substring( 2 );

			// change extension
			if( mapFormat != MapFormats.Original )
				file = Path.ChangeExtension( file, "." + GetFileExtensionByMapFormat( mapFormat ) );

			string dir;
			if( !string.IsNullOrEmpty( OverrideTextureDirectory ) )
				dir = OverrideTextureDirectory;
			else
				dir = Path.GetDirectoryName( FileName );

			return (Path.Combine( dir, file ));
		}

		/// <summary>
		/// Recursively copies baseBlock's children and attributes into sourceBlock, rewriting
		/// attribute values that contain a &lt;BASE_MAP&gt; or &lt;NORMAL_MAP&gt; marker into the
		/// output texture path. Each referenced texture is registered once in generatedTextures,
		/// keyed by the reference without its marker; the first registration fixes its output name
		/// and normal-map flag.
		/// </summary>
		void AddTextBlockToGenerateTextures( TextBlock sourceBlock, TextBlock baseBlock, Dictionary<string, TextureGenerationData> generatedTextures )
		{
			// add children blocks
			foreach( TextBlock sub in baseBlock.Children )
			{
				var block2 = sourceBlock.AddChild( sub.Name, sub.Data );
				AddTextBlockToGenerateTextures( block2, sub, generatedTextures );
			}

			//add attributes
			foreach( TextBlock.Attribute baseAttribute in baseBlock.Attributes )
			{
				var propValue = baseAttribute.Value;
				var retValue = propValue;

				if( propValue.Contains( "<BASE_MAP>" ) || propValue.Contains( "<NORMAL_MAP>" ) )
				{
					var propValue2 = propValue;
					var normalMap = false;
					// The marker is taken to start the value, since Substring drops that many
					// leading characters. Example: "<NORMAL_MAP>bump.png" gives "bump.png" with
					// normalMap true. A value holding both markers is handled as a base map.
					if( propValue2.Contains( "<BASE_MAP>" ) )
						propValue2 = propValue2.Substring( "<BASE_MAP>".Length );
					else if( propValue2.Contains( "<NORMAL_MAP>" ) )
					{
						propValue2 = propValue2.Substring( "<NORMAL_MAP>".Length );
						normalMap = true;
					}

					retValue = GetVirtualFileNameForHighLevelTexture( propValue2, normalMap ? NormalMapFormat : BaseMapFormat );

					//add generated texture process
					if( !generatedTextures.ContainsKey( propValue2 ) )
					{
						TextureGenerationData data = new TextureGenerationData();
						data.newVirtualFileName = retValue;
						data.normalMap = normalMap;
						generatedTextures.Add( propValue2, data );
					}
				}

				sourceBlock.SetAttribute( baseAttribute.Name, retValue );
			}
		}

		/// <summary>
		/// Dry-run counterpart of SaveMaterialFile: adds the material's output path and runs the
		/// same block copy so referenced textures are registered, then discards the built block.
		/// </summary>
		void CollectMaterialOutputFileName( ModelImportSceneSource.MaterialSource source, MaterialGenerationData data, Dictionary<string, TextureGenerationData> generatedTextures, List<string> outputFiles )
		{
			var generatedFile = new TextBlock();

			//headline
			var generatedBlock = generatedFile.AddChild( "highLevelMaterial", data.newName );
			generatedBlock.SetAttribute( "dataSource", FileName );

			//file name
			string dir;
			if( !string.IsNullOrEmpty( OverrideMaterialDirectory ) )
				dir = OverrideMaterialDirectory;
			else
				dir = Path.GetDirectoryName( FileName );
			string virtualFileName = Path.Combine( dir, data.newName + ".highMaterial" );

			outputFiles.Add( virtualFileName );

			// material data
			AddTextBlockToGenerateTextures( generatedBlock, source.MaterialParametersBlock, generatedTextures );
		}

		/// <summary>
		/// Writes a highLevelMaterial block named newName, tagged with this configuration as
		/// dataSource, with the scene material's parameters copied and texture references
		/// rewritten. GenerateFiles reads that dataSource back to decide whether the file may be
		/// overwritten. IO errors throw to the catch in GenerateFiles.
		/// </summary>
		bool SaveMaterialFile( ModelImportSceneSource.MaterialSource source, MaterialGenerationData data, Dictionary<string, TextureGenerationData> generatedTextures, List<CreatedFileItem> createdFiles )
		{
			var generatedFile = new TextBlock();

			//headline
			var generatedBlock = generatedFile.AddChild( "highLevelMaterial", data.newName );
			generatedBlock.SetAttribute( "dataSource", FileName );

			// material data
			AddTextBlockToGenerateTextures( generatedBlock, source.MaterialParametersBlock, generatedTextures );

			//file name
			string dir;
			if( !string.IsNullOrEmpty( OverrideMaterialDirectory ) )
				dir = OverrideMaterialDirectory;
			else
				dir = Path.GetDirectoryName( FileName );
			var virtualFileName = Path.Combine( dir, data.newName + ".highMaterial" );
			var realFileName = VirtualFileSystem.GetRealPathByVirtual( virtualFileName );

			var alreadyExists = File.Exists( realFileName );

			//save
			using( var stream = new StreamWriter( realFileName ) )
				stream.Write( generatedFile.DumpToString() );
			createdFiles.Add( new CreatedFileItem( realFileName, alreadyExists ) );

			return (true);
		}

		/// <summary>
		/// Finds the source image as an existing rooted path or else by file name next to the
		/// configuration, then copies it when the extension is unchanged or decodes and re-encodes
		/// it otherwise. TGA, JPG and PNG outputs go through ImageManager.Save; DDS output is
		/// rebuilt as 4-byte pixels and compressed with the format chosen by the normal-map flag.
		/// Returns false with a warning on a missing file, failed load or save, unsupported pixel
		/// format or unknown extension.
		/// </summary>
		bool SaveTextureFile( string fileName, TextureGenerationData data, List<CreatedFileItem> createdFiles )
		{
			string origFileName = null;

			//find original file
			if( Path.IsPathRooted( fileName ) && File.Exists( fileName ) )
				origFileName = fileName;
			if( origFileName == null )
			{
				var name = fileName;
				if( name.Length >= 2 && name.Substring( 0, 2 ) == "./" )
					name = name.Substring( 2 );
				var nameOnly = Path.GetFileName( name );
				var realName = VirtualFileSystem.GetRealPathByVirtual(
					Path.Combine( Path.GetDirectoryName( FileName ), nameOnly ) );

				if( File.Exists( realName ) )
					origFileName = realName;
			}

			if( origFileName == null )
			{
				Log.Warning( LocalizeText( "Model Import Configuration \"{0}\": File is not exists \"{1}\"." ), FileName, fileName );
				return (false);
			}

			var outFileName = VirtualFileSystem.GetRealPathByVirtual( data.newVirtualFileName );

			//copy
			var origExtension = Path.GetExtension( origFileName ).ToLower();
			var extension = Path.GetExtension( outFileName ).ToLower();
			if( origExtension == extension )
			{
				//check if save to the same file
				if( origFileName.ToLower().Replace( '/', '\\' ) != outFileName.ToLower().Replace( '/', '\\' ) )
				{
					bool alreadyExists = File.Exists( outFileName );
					File.Copy( origFileName, outFileName, true );

					createdFiles.Add( new CreatedFileItem( outFileName, alreadyExists ) );
				}
			}
			//convert
			else
			{
				//load
				var fileData = File.ReadAllBytes( origFileName );
				var extension2 = origExtension;
				// Strips the leading dot, so ".png" becomes "png" for ImageManager.LoadFromBuffer.
				if( extension2.Length > 0 && extension2[ 0 ] == '.' )
					extension2 = extension2.Substring( 1 );
				byte[] platformImageData;
				Vec2i size;
				int mipMapCount;
				PixelFormat pixelFormat;
				int bytesPerPixel;
				int numFaces;
				string error;
				if( !ImageManager.LoadFromBuffer( fileData, extension2, out platformImageData,
						out size, out mipMapCount, out pixelFormat, out bytesPerPixel, out numFaces, out error ) )
				{
					Log.Warning( LocalizeText( "Model Import Configuration \"{0}\": Loading image \"{1}\" failed. {2}." ), FileName, origFileName, error );
					return (false);
				}

				if( extension == ".tga" || extension == ".jpg" || extension == ".png" )
				{
					bool alreadyExists = File.Exists( outFileName );

					string saveError;
					if( !ImageManager.Save( outFileName, platformImageData, size, 1, pixelFormat, 1, 0, out saveError ) )
					{
						Log.Warning( LocalizeText( "Model Import Configuration \"{0}\": Saving image \"{1}\" failed. {2}." ), FileName, origFileName, saveError );
						return (false);
					}
					createdFiles.Add( new CreatedFileItem( outFileName, alreadyExists ) );
				}
				else if( extension == ".dds" )
				{
					// Target buffer holds 4 bytes per pixel in R, G, B, A order for
					// DDSImageManager.Generate.
					byte[] imageData = new byte[ size.X * size.Y * 4 ];
					if( pixelFormat != PixelFormat.R8G8B8A8 )
					{
						// Here x walks rows up to size.Y and y walks columns, so x * width + y is
						// the row-major pixel index. Example: width 4, row 1, column 2 gives pixel
						// 6, at byte 18 in 3-byte sources and byte 24 in 4-byte ones.
						for( int x = 0; x < size.Y; x++ )
						{
							for( int y = 0; y < size.X; y++ )
							{
								byte r, g, b;
								byte a = 255;

								switch( pixelFormat )
								{
								case PixelFormat.R8G8B8:
									{
										int index = ( x * size.X + y ) * 3;
										// Source pixels are laid out B, G, R (then A) in memory,
										// so red is read from the highest of the colour bytes.
										r = platformImageData[ index + 2 ];
										g = platformImageData[ index + 1 ];
										b = platformImageData[ index + 0 ];
									}
									break;

								case PixelFormat.X8R8G8B8:
									{
										int index = ( x * size.X + y ) * 4;
										r = platformImageData[ index + 2 ];
										g = platformImageData[ index + 1 ];
										b = platformImageData[ index + 0 ];
									}
									break;

								case PixelFormat.A8R8G8B8:
									{
										int index = ( x * size.X + y ) * 4;
										a = platformImageData[ index + 3 ];
										r = platformImageData[ index + 2 ];
										g = platformImageData[ index + 1 ];
										b = platformImageData[ index + 0 ];
									}
									break;

								// Any other pixel format stops the conversion before anything is
								// written.
								default:
									Log.Warning( LocalizeText( "Model Import Configuration \"{0}\": Conversion from \"{1}\" to \"DDS\" format is not supported." ), FileName, pixelFormat );
									return (false);
								}

								int index2 = ( x * size.X + y ) * 4;
								imageData[ index2 + 0 ] = r;
								imageData[ index2 + 1 ] = g;
								imageData[ index2 + 2 ] = b;
								imageData[ index2 + 3 ] = a;
							}
						}
					}
					else
					{
						// R8G8B8A8 is packed from the high bits down, so its bytes run alpha, blue,
						// green, red.
						for( int index = 0; index < imageData.Length; index += 4 )
						{
							imageData[ index + 0 ] = platformImageData[ index + 3 ];
							imageData[ index + 1 ] = platformImageData[ index + 2 ];
							imageData[ index + 2 ] = platformImageData[ index + 1 ];
							imageData[ index + 3 ] = platformImageData[ index + 0 ];
						}
					}

					var mapFormat = data.normalMap ? NormalMapFormat : BaseMapFormat;
					// DXT1 remains the choice when the selected map format is not one of the DDS
					// variants.
					DDSImage.FormatTypes dxtFormat = DDSImage.FormatTypes.DXT1;

					switch( mapFormat )
					{
					case MapFormats.DDS_DXT1:
						dxtFormat = DDSImage.FormatTypes.DXT1;
						break;
					case MapFormats.DDS_DXT5:
						dxtFormat = DDSImage.FormatTypes.DXT5;
						break;
					case MapFormats.DDS_3DC:
						dxtFormat = DDSImage.FormatTypes.ThreeDC;
						break;
					case MapFormats.DDS_ARGB:
						dxtFormat = DDSImage.FormatTypes.A8R8G8B8;
						break;
					}

					//generate dds
					var generator = DDSImageManager.Instance.Generate( imageData, size, dxtFormat, true );

					//save
					bool alreadyExists = File.Exists( outFileName );
					// FileMode.Create truncates an existing file before the DDS data is written.
					using( var stream = new FileStream( outFileName, FileMode.Create ) )
						DDSImageManager.WriteFile( stream, generator );
					createdFiles.Add( new CreatedFileItem( outFileName, alreadyExists ) );
				}
				else
				{
					Log.Warning( LocalizeText( "Model Import Configuration \"{0}\": Invalid output extension \"{1}\"." ), FileName, extension );
					return (false);
				}
			}

			return (true);
		}

		/// <summary>
		/// Returns a mesh's DataSource, from the loaded resource when there is one or else by
		/// loading the mesh and disposing it; a missing mesh or any exception gives "".
		/// GenerateFiles treats a non-empty result as a generated mesh that may be overwritten.
		/// </summary>
		private static string GetFileSourceForMesh( string meshName )
		{
			string sourceFile = "";

			try
			{
				// Search loaded resource
				Mesh mesh = MeshManager.Instance.GetByName( meshName );
				if( mesh != null )
				{
					sourceFile = mesh.DataSource;
				}
				else
				{
					// Search from file
					mesh = MeshManager.Instance.Load( meshName );
					if( mesh != null )
					{
						sourceFile = mesh.DataSource;
						mesh.Dispose();
					}
				}
			}
			catch { }

			return (sourceFile);
		}

		/// <summary>
		/// Lists the distinct final material names, after renaming, for sources without an override
		/// whose scene mesh has a material. Returns an empty list when GenerateMaterials is off.
		/// </summary>
		public List<string> GetOutputMaterialNames( ModelImportSceneSource sceneSource )
		{
			var set = new Set<string>();
			if( GenerateMaterials )
			{
				//mapping "originalName" to "newName"
				var mapNameToNewName = new Dictionary<string, string>();
				foreach( var item in RenameMaterials )
				{
					if( !string.IsNullOrEmpty( item.OriginalName ) && !string.IsNullOrEmpty( item.NewName ) )
						mapNameToNewName[ item.OriginalName ] = item.NewName;
				}

				foreach( var importObject in Objects )
				{
					var importMesh = importObject as ImportMesh;
					if( importMesh != null )
					{
						foreach( var source in importMesh.Sources )
						{
							if( string.IsNullOrEmpty( source.OverrideMaterial ) )
							{
								var sceneSourceMesh = sceneSource.GetMeshByName( source.Name );
								if( sceneSourceMesh != null && sceneSourceMesh.Material != null )
								{
									var materialName = sceneSourceMesh.Material.Name;

									//rename material
									string newMaterialName;
									if( mapNameToNewName.TryGetValue( materialName, out newMaterialName ) )
										materialName = newMaterialName;

									set.AddWithCheckAlreadyContained( materialName );
								}
							}
						}
					}
				}
			}
			return (new List<string>( set ));
		}

		/// <summary>
		/// Predicts every virtual path GenerateFiles could write, in the same order: mesh and
		/// skeleton paths, then material files for materials marked by meshes, then texture files
		/// collected from those materials. Unlike GenerateFiles it lists paths whether or not
		/// existing files would be skipped, and it writes nothing.
		/// </summary>
		public List<string> GetOutputVirtualFileNames( ModelImportSceneSource sceneSource )
		{
			var retVal = new List<string>();

			var mapNameToNewName = new Dictionary<string, string>();
			foreach( var item in renameMaterials )
			{
				if( !string.IsNullOrEmpty( item.OriginalName ) && !string.IsNullOrEmpty( item.NewName ) )
					mapNameToNewName[ item.OriginalName ] = item.NewName;
			}

			//materials
			var materialToGeneratedMaterial = new Dictionary<ModelImportSceneSource.MaterialSource, MaterialGenerationData>();
			foreach( var material in sceneSource.Materials )
			{
				var data = new MaterialGenerationData();

				//newName
				data.newName = material.Name;
				//rename material
				string newMaterialName;
				if( mapNameToNewName.TryGetValue( data.newName, out newMaterialName ) )
					data.newName = newMaterialName;

				materialToGeneratedMaterial.Add( material, data );
			}

			//meshes
			foreach( var importObject in Objects )
			{
				var importMesh = importObject as ImportMesh;
				if( importMesh != null )
					importMesh.CollectMeshOutputPaths( sceneSource, materialToGeneratedMaterial, retVal );
			}

			//textures
			var textures = new Dictionary<string, TextureGenerationData>();
			if( GenerateMaterials )
			{
				//material files
				foreach( var pair in materialToGeneratedMaterial )
				{
					var source = pair.Key;
					var data = pair.Value;
					if( data.needGenerate )
						CollectMaterialOutputFileName( source, data, textures, retVal );
				}
			}

			//texture files
			if( GenerateTextures )
			{
				// Texture paths are only known after the material blocks have been processed, so
				// with GenerateMaterials off no textures are listed.
				foreach( var texture in textures )
					retVal.Add( texture.Value.newVirtualFileName );
			}

			return (retVal);
		}

		/// <summary>
		/// Validates, builds the renamed material map, then writes meshes (which mark the materials
		/// they use), material files (which collect texture references) and textures, in that order
		/// since each step feeds the next. An existing file is rewritten only when overwriting is
		/// requested, the file is absent, or it carries a non-empty data source. Any exception is
		/// logged and gives false; files written before a failure stay in createdFiles.
		/// </summary>
		public bool GenerateFiles( ModelImportSceneSource sceneSource, bool overwriteManuallyUpdatedFiles, List<CreatedFileItem> createdFiles )
		{
			string error;
			if( !IsValid( sceneSource, out error ) )
			{
				Log.Warning( LocalizeText( "Model Import Configuration \"{0}\": Configuration is not valid. {1}." ), FileName, error );
				return (false);
			}

			try
			{
				//process material renaming
				var mapNameToNewName = new Dictionary<string, string>();
				foreach( var item in renameMaterials )
				{
					if( !string.IsNullOrEmpty( item.OriginalName ) && !string.IsNullOrEmpty( item.NewName ) )
						mapNameToNewName[ item.OriginalName ] = item.NewName;
				}

				//materials
				var materialToGeneratedMaterial = new Dictionary<ModelImportSceneSource.MaterialSource, MaterialGenerationData>();
				// Every scene material gets an entry even if no mesh uses it; only entries marked
				// needGenerate are written later.
				foreach( var material in sceneSource.Materials )
				{
					var data = new MaterialGenerationData();

					{
						//newName
						data.newName = material.Name;
						//rename material
						string newMaterialName;
						if( mapNameToNewName.TryGetValue( data.newName, out newMaterialName ) )
							data.newName = newMaterialName;
					}

					materialToGeneratedMaterial.Add( material, data );
				}

				//generate meshes
				string dir;
				if( !string.IsNullOrEmpty( OverrideMeshDirectory ) )
					dir = OverrideMeshDirectory;
				else
					dir = Path.GetDirectoryName( FileName );

				foreach( var importObject in Objects )
				{
					var importMesh = importObject as ImportMesh;
					if( importMesh != null )
					{
						var meshName = Path.Combine( dir, importMesh.Name + ".mesh" );
						// A mesh whose existing file has an empty DataSource, or cannot be loaded,
						// is left alone unless overwriteManuallyUpdatedFiles is set, and then its
						// materials are not marked by it either.
						if( overwriteManuallyUpdatedFiles || !VirtualFile.Exists( meshName ) || GetFileSourceForMesh( meshName ) != "" )
						{
							var realMeshDirectory = VirtualFileSystem.GetRealPathByVirtual( dir );
							if( !Directory.Exists( realMeshDirectory ) )
							{
								Log.Warning( LocalizeText( "Model Import Configuration \"{0}\": Directory is not exists \"{1}\"." ), FileName, realMeshDirectory );
								return (false);
							}

							if( !importMesh.GenerateMeshFiles( sceneSource, materialToGeneratedMaterial, overwriteManuallyUpdatedFiles, createdFiles ) )
								return (false);
						}
					}
				}

				//generate material files
				var textures = new Dictionary<string, TextureGenerationData>();
				if( GenerateMaterials )
				{
					string materialDir;
					if( !string.IsNullOrEmpty( OverrideMaterialDirectory ) )
						materialDir = OverrideMaterialDirectory;
					else
						materialDir = Path.GetDirectoryName( FileName );

					foreach( var pair in materialToGeneratedMaterial )
					{
						var source = pair.Key;
						var data = pair.Value;
						if( data.needGenerate )
						{
							var materialFileName = Path.Combine( materialDir, data.newName + ".highMaterial" );
							// Same rule as for meshes, using the dataSource read from the existing
							// material file.
							if( overwriteManuallyUpdatedFiles || !VirtualFile.Exists( materialFileName ) || HighLevelMaterialManager.Instance.ReadMaterialDataSourceFromFile( materialFileName ) != "" )
							{
								var realMaterialDirectory = VirtualFileSystem.GetRealPathByVirtual( materialDir );
								if( !Directory.Exists( realMaterialDirectory ) )
								{
									Log.Warning( LocalizeText( "Model Import Configuration \"{0}\": Directory is not exists \"{1}\"." ), FileName, realMaterialDirectory );
									return (false);
								}

								if( !SaveMaterialFile( source, data, textures, createdFiles ) )
									return (false);
							}
						}
					}
				}

				//generate texture files
				if( GenerateTextures && textures.Count != 0 )
				{
					// Textures come only from materials written in this run; skipped materials
					// contribute none.
					string textureDir;
					if( !string.IsNullOrEmpty( OverrideTextureDirectory ) )
						textureDir = OverrideTextureDirectory;
					else
						textureDir = Path.GetDirectoryName( FileName );

					var realTextureDirectory = VirtualFileSystem.GetRealPathByVirtual( textureDir );
					if( !Directory.Exists( realTextureDirectory ) )
					{
						Log.Warning( LocalizeText( "Model Import Configuration \"{0}\": Directory is not exists \"{1}\"." ), FileName, realTextureDirectory );
						return (false);
					}

					try
					{
						// DDSImageManager is initialized around the texture loop and shut down in
						// finally, also when a texture fails or throws.
						DDSImageManager.Init();
						foreach( var texture in textures )
						{
							if( !SaveTextureFile( texture.Key, texture.Value, createdFiles ) )
								return (false);
						}
					}
					finally
					{
						DDSImageManager.Shutdown();
					}
				}
			}
			catch( Exception e )
			{
				Log.Warning( LocalizeText( "Model Import Configuration \"{0}\": {1}." ), FileName, e.Message );
				return (false);
			}

			return (true);
		}

		/// <summary>
		/// Translates through the ModelImportConfiguration section of the tool localization; every
		/// nested type calls this for its messages and labels.
		/// </summary>
		internal static string LocalizeText( string text )
		{
			return (ToolsLocalization.Translate( "ModelImportConfiguration", text ));
		}
	}
}
