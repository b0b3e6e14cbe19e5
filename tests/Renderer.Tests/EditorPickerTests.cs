using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms;
using Engine.Renderer;
using Engine.Utils;
using Xunit;

namespace Renderer.Tests
{
	//The pickers of a host editor's property grid: each hands the choice to the host's resource dialog.
	[Collection( "Renderer" )]
	public class EditorPickerTests : IDisposable
	{
		//an object of the host's game with resource properties, as the editor shows it
		public class Entity
		{
			[Editor( typeof( EditorMaterialUITypeEditor ), typeof( UITypeEditor ) )]
			public string Material { get; set; }

			[Editor( typeof( EditorTextureUITypeEditor ), typeof( UITypeEditor ) )]
			public Texture Texture { get; set; }

			[Editor( typeof( EditorTextureUITypeEditor ), typeof( UITypeEditor ) )]
			[EditorTextureType( Texture.Type.CubeMap )]
			public string Sky { get; set; }

			[Editor( typeof( EditorParticleUITypeEditor ), typeof( UITypeEditor ) )]
			public string Particle { get; set; }

			[Editor( typeof( EditorSkeletonUITypeEditor ), typeof( UITypeEditor ) )]
			public string Skeleton { get; set; }

			[Editor( typeof( EditorAnimationTreeUITypeEditor ), typeof( UITypeEditor ) )]
			public string AnimationTree { get; set; }
		}

		//a high-level material class and a compositor's parameters of the host, named in Renderer.config
		public class PickerTestMaterial : HighLevelMaterial
		{
		}

		[CompositorName( "PickerBlur" )]
		public class BlurParameters : CompositorParameters
		{
		}

		public class UnnamedParameters : CompositorParameters
		{
		}

		//the host editor's resource dialog: offers what it is handed, answers with the user's choice
		class Dialog
		{
			public string type;
			public string offered;
			public Predicate<string> filter;
			public string choice;
			public bool chosen = true;

			public bool Show( string resourceType, ref string resourceName, Predicate<string> filter )
			{
				type = resourceType;
				offered = resourceName;
				this.filter = filter;
				//a cancelled dialog may have moved its selection
				resourceName = choice;
				return chosen;
			}
		}

		DataFolder dataFolder = new DataFolder( nameof( EditorPickerTests ), "Materials", "Textures", "Particles" );
		PropertyGrid grid = new PropertyGrid();
		Entity entity = new Entity();
		Dialog dialog = new Dialog();

		public EditorPickerTests()
		{
			File.WriteAllText( Path.Combine( dataFolder.path, "Materials", "Rocks.material" ),
				"// rocks\nmaterial Rock\n{\n}\n\nmaterial\tMoss\n{\n}\n" );
			File.WriteAllText( Path.Combine( dataFolder.path, "Particles", "Effects.particle" ),
				"// fire\nFire\n{\n\temitter Point\n\t{\n\t}\n}\n" );
			using( Bitmap bitmap = new Bitmap( 2, 2 ) )
			{
				bitmap.Save( Path.Combine( dataFolder.path, "Textures", "Grass.png" ), System.Drawing.Imaging.ImageFormat.Png );
				foreach( string face in new[] { "rt", "lf", "up", "dn", "fr", "bk" } )
					bitmap.Save( Path.Combine( dataFolder.path, "Textures", "Sky_" + face + ".png" ), System.Drawing.Imaging.ImageFormat.Png );
			}
			dataFolder.WriteRendererConfig( typeof( Entity ).Assembly.Location, "highLevelMaterialClassAssemblies",
				"compositorInstanceClassAssemblies" );
			File.WriteAllText( Path.Combine( dataFolder.path, "Materials", "Shiny.highMaterial" ),
				"highLevelMaterial Shiny\n{\n\ttemplate = PickerTestMaterial\n}\n" );
			Assert.True( dataFolder.StartRenderer() );
			//the host loads its particle scripts; the start parsed the material script
			ParticleSystemManager.Instance.ParseFile( "Particles/Effects.particle" );

			ResourceUtils.DoUITypeEditorEditValueDelegate = dialog.Show;
			grid.Parent = dataFolder.Form;
			grid.SelectedObject = entity;
		}

		public void Dispose()
		{
			ResourceUtils.DoUITypeEditorEditValueDelegate = null;
			dataFolder.Dispose();
		}

		static GridItem Find( GridItem item, string name )
		{
			if( item.PropertyDescriptor != null && item.PropertyDescriptor.Name == name )
				return item;
			foreach( GridItem child in item.GridItems )
			{
				GridItem found = Find( child, name );
				if( found != null )
					return found;
			}
			return null;
		}

		//the "..." button of a row: the row's editor edits its value, the grid stores the result
		object Pick( string property, string choice )
		{
			GridItem root = grid.SelectedGridItem;
			while( root.Parent != null )
				root = root.Parent;
			GridItem item = Find( root, property );
			ITypeDescriptorContext context = (ITypeDescriptorContext)item;
			UITypeEditor editor = (UITypeEditor)item.PropertyDescriptor.GetEditor( typeof( UITypeEditor ) );
			Assert.Equal( UITypeEditorEditStyle.Modal, editor.GetEditStyle( context ) );

			dialog.choice = choice;
			object value = editor.EditValue( context, (IServiceProvider)context, item.Value );
			item.PropertyDescriptor.SetValue( context.Instance, value );
			return value;
		}

		[Fact]
		public void PickersOfAPropertyGridTurnTheHostsChoiceIntoTheValue()
		{
			//a material file gives the first material it defines; a high-level material file its name
			Assert.Equal( "Rock", Pick( "Material", "Materials\\Rocks.material" ) );
			Assert.Equal( "Material", dialog.type );
			Assert.Equal( "", dialog.offered );
			Assert.Equal( "Shiny", Pick( "Material", "Materials\\Shiny.highMaterial" ) );
			Assert.Equal( "Materials\\Rocks.material", dialog.offered );
			Assert.Equal( "Shiny", entity.Material );
			//the material of a high-level material offers the high-level material's file
			Pick( "Material", "Materials\\Shiny.highMaterial" );
			Assert.Equal( "Materials\\Shiny.highMaterial", dialog.offered );

			//a texture property gets the texture loaded from the chosen file
			Texture grass = (Texture)Pick( "Texture", "Textures\\Grass.png" );
			Assert.Equal( "Texture", dialog.type );
			Assert.Null( dialog.filter );
			Assert.Same( TextureManager.Instance.GetByName( "Textures\\Grass.png" ), grass );
			Assert.Same( grass, entity.Texture );
			Pick( "Texture", "Textures\\Grass.png" );
			Assert.Equal( "Textures\\Grass.png", dialog.offered );

			//a particle file gives its template; the file of the current template is offered next time
			Assert.Equal( "Fire", Pick( "Particle", "Particles\\Effects.particle" ) );
			Assert.Equal( "ParticleSystem", dialog.type );
			Pick( "Particle", "Particles\\Effects.particle" );
			Assert.Equal( "Particles\\Effects.particle", dialog.offered );

			//skeletons and animation trees take the chosen path
			Assert.Equal( "Models\\Man.skeleton", Pick( "Skeleton", "Models\\Man.skeleton" ) );
			Assert.Equal( "Skeleton", dialog.type );
			Assert.Equal( "Models\\Man.animationTree", Pick( "AnimationTree", "Models\\Man.animationTree" ) );
			Assert.Equal( "AnimationTree", dialog.type );

			//so does the font of a font definition
			TrueTypeFontDefinition font = new TrueTypeFontDefinition( "Fonts\\Sans.fontDefinition" );
			grid.SelectedObject = font;
			Pick( "TrueTypeFontName", "Fonts\\Sans.ttf" );
			Assert.Equal( "TrueTypeFont", dialog.type );
			Assert.Equal( "Fonts\\Sans.ttf", font.TrueTypeFontName );
		}

		[Fact]
		public void CancellingTheDialogKeepsTheOldValue()
		{
			entity.Material = "Rock";
			entity.Texture = TextureManager.Instance.Load( "Textures\\Grass.png" );
			entity.Sky = "Textures\\Sky.png";
			entity.Particle = "Fire";
			entity.Skeleton = "Models\\Man.skeleton";
			entity.AnimationTree = "Models\\Man.animationTree";
			dialog.chosen = false;
			foreach( PropertyDescriptor property in TypeDescriptor.GetProperties( entity ) )
			{
				object old = property.GetValue( entity );
				Assert.Same( old, Pick( property.Name, "Other" ) );
			}
			TrueTypeFontDefinition font = new TrueTypeFontDefinition( "Fonts\\Sans.fontDefinition" );
			font.TrueTypeFontName = "Fonts\\Sans.ttf";
			grid.SelectedObject = font;
			Assert.Equal( "Fonts\\Sans.ttf", Pick( "TrueTypeFontName", "Other" ) );
		}

		[Fact]
		public void AChoiceOfNothingGivesNoResource()
		{
			File.WriteAllText( Path.Combine( dataFolder.path, "Materials", "Empty.material" ), "// no materials yet\n" );
			foreach( string choice in new[] { "", "Materials\\Empty.material" } )
			{
				entity.Material = "Rock";
				Assert.Equal( "", Pick( "Material", choice ) );
			}
			entity.Particle = "Fire";
			Assert.Equal( "", Pick( "Particle", "" ) );
			entity.Texture = TextureManager.Instance.Load( "Textures\\Grass.png" );
			Assert.Null( Pick( "Texture", "" ) );
			entity.Sky = "Textures\\Sky.png";
			Assert.Equal( "", Pick( "Sky", null ) );
		}

		[Fact]
		public void ACubeMapPickerOffersAFaceAndTakesTheCubeMapOfTheChosenFace()
		{
			entity.Sky = "Textures/Sky.png";
			Assert.Equal( "Textures\\Sky.png", Pick( "Sky", "Textures\\Sky_bk.png" ) );
			Assert.Equal( "Textures\\Sky_fr.png", dialog.offered );
			Assert.True( dialog.filter( "Textures\\Sky_UP.png" ) );
			Assert.False( dialog.filter( "Textures\\Grass.png" ) );

			//a face is offered as it is
			entity.Sky = "Textures\\Sky_dn.png";
			Pick( "Sky", "Textures\\Sky_dn.png" );
			Assert.Equal( "Textures\\Sky_dn.png", dialog.offered );
		}

		[Fact]
		public void ATextureConverterGivesNoTextureForAnUnknownNameAndWarnsOnce()
		{
			TypeConverter converter = TypeDescriptor.GetProperties( entity )[ "Texture" ].Converter;
			Assert.IsType<TextureConverter>( converter );

			//a conversion made while the warning is logged adds no warning of its own
			Warnings warnings = new Warnings { converter = converter };
			using( warnings )
				Assert.Null( converter.ConvertFrom( "Textures\\Missing.png" ) );
			Assert.True( warnings.converted );
			Assert.Equal( 1, warnings.count );
		}

		//counts the failed loads the log tells of; converts again while the first is logged
		class Warnings : LogCapture
		{
			public TypeConverter converter;
			public int count;
			public bool converted;

			public override void WriteLine( string message )
			{
				if( !message.Contains( "Loading failed \"Textures\\Missing.png\"" ) )
					return;
				count++;
				if( !converted )
				{
					converted = true;
					Assert.Null( converter.ConvertFrom( "Textures\\Missing.png" ) );
				}
			}
		}

		[Fact]
		public void ACompositorClassOfAnAssemblyOfTheConfigIsFoundByItsCompositorName()
		{
			Assert.Equal( typeof( BlurParameters ), CompositorManager.Instance.GetCompositorParametersType( "PickerBlur" ) );
			Assert.Equal( typeof( CompositorParameters ), CompositorManager.Instance.GetCompositorParametersType( "UnnamedParameters" ) );
		}
	}
}
