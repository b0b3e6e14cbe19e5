/*
 * Writes a particle script into a data folder made for each test, starts the renderer, and has the
 * particle system manager parse the script into named templates. The scene manager then creates
 * systems from those templates, and the tests check their values. The Save helper turns a system
 * back into script lines, writes them to a new file, parses that file and creates a system from
 * it, so the tests can compare values before and after saving. Each test parses its own file
 * before it creates systems. The constructor only writes the script and starts the renderer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Renderer;
using Xunit;

namespace Renderer.Tests
{
	//Particle scripts in a data folder made by the test, parsed into templates; systems made from them.
	[Collection( "Renderer" )]
	public class ParticleSystemTests : IDisposable
	{
		/// <summary>
		/// Smoke opens with a bare name and Sparks with particle_system, so both header forms are
		/// parsed. The tests find emitters and affectors by index, so their order here is part of
		/// what is checked: Smoke has two emitters and two affectors, Sparks has four emitters and
		/// six affectors.
		/// </summary>
		const string script = @"// smoke and sparks
Smoke
{
	material Smoke
	quota 200
	particle_width 2
	particle_height 3
	billboard_type oriented_self

	emitter Box
	{
		emission_rate 25
		width 4
		height 5
		depth 6
		time_to_live_min 1
		time_to_live_max 2
		colour 1 0.5 0.25 1
	}

	emitter Point
	{
		angle 30
	}

	affector LinearForce
	{
		force_vector 0 0 -9.5
		force_application average
	}

	affector ColourFader
	{
		red -0.25
		alpha -0.5
	}
}

particle_system Sparks
{
	emitter Ring
	{
		inner_width 0.25
		inner_height 0.75
	}
	emitter Cylinder
	{
		velocity 3
	}
	emitter Ellipsoid
	{
		position 1 2 3
	}
	emitter HollowEllipsoid
	{
		inner_depth 0.125
		duration_min 2
		duration_max 3
	}
	affector ColourFader2
	{
		green2 0.5
	}
	affector ColourInterpolator
	{
		colour2 0 1 0
		time2 0.5
	}
	affector Scaler
	{
		rate 1.5
	}
	affector Rotator
	{
		rotation_speed_range_start 90
		rotation_range_end 180
	}
	affector DirectionRandomiser
	{
		randomness 2
		keep_velocity true
	}
	affector DeflectorPlane
	{
		plane_point 0 0 1
		bounce 0.5
	}
}
";

		/// <summary>
		/// field initializers run before the constructor body, so the folder and its Particles
		/// subfolder exist by the time the script is written into them.
		/// </summary>
		DataFolder dataFolder = new DataFolder( nameof( ParticleSystemTests ), "Particles" );

		public ParticleSystemTests()
		{
			// the script lands on disk at Particles/Effects.particle, and the tests parse it
			// through the virtual path "Particles\\Effects.particle".
			File.WriteAllText( Path.Combine( dataFolder.path, "Particles", "Effects.particle" ), script );
			// if the renderer fails to start, the constructor fails, so no test runs without a
			// renderer.
			Assert.True( dataFolder.StartRenderer() );
		}

		public void Dispose()
		{
			dataFolder.Dispose();
		}

		/// <summary>
		/// the returned system only has what went through text: the system is written to lines
		/// under the given name, stored as name.particle, parsed as a new template and created
		/// again. A name that is already a template gets an "already exists" log when parsed, so
		/// each call within a test uses a new name.
		/// </summary>
		static ParticleSystem Save( ParticleSystem system, string name )
		{
			List<string> lines = new List<string>();
			ParticleSystemManager.Instance._SaveParticleSystemToLines( system, name, lines );
			// the file is written on disk under ResourceDirectoryPath, while the next line parses
			// it by its virtual path with a backslash.
			File.WriteAllLines( Path.Combine( VirtualFileSystem.ResourceDirectoryPath, "Particles", name + ".particle" ), lines );
			ParticleSystemManager.Instance.ParseFile( "Particles\\" + name + ".particle" );
			return SceneManager.Instance.CreateParticleSystem( name );
		}

		[Fact]
		public void TemplatesMakeSystemsInTheSceneThatSaveAndParseBack()
		{
			ParticleSystemManager manager = ParticleSystemManager.Instance;
			manager.ParseFile( "Particles\\Effects.particle" );
			// the names are sorted first, so the order of TemplateNames is not part of the check.
			Assert.Equal( new[] { "Smoke", "Sparks" }, manager.TemplateNames.OrderBy( n => n ).ToArray() );
			Assert.Equal( "Particles\\Effects.particle", manager.GetTemplateFileName( "Sparks" ) );

			// a camera in a viewport plus a system attached to a node gives RenderFrame a scene
			// that contains the system.
			Camera camera = SceneManager.Instance.CreateCamera( "Camera" );
			RendererWorld.Instance.RenderWindow.AddViewport( camera );
			SceneNode node = new SceneNode();
			ParticleSystem system = SceneManager.Instance.CreateParticleSystem( "Smoke" );
			node.Attach( system );
			Assert.True( RendererWorld.Instance.RenderFrame() );

			Assert.Equal( "Smoke", system.TemplateName );
			Assert.Equal( "Smoke", system.MaterialName );
			Assert.Equal( 200, system.Quota );
			Assert.Equal( new Vec2( 2, 3 ), system.Size );
			// billboard_type oriented_self reaches the renderer, which has to be a
			// BillboardParticleRenderer or the cast throws.
			Assert.Equal( Billboard.Type.OrientedSelf, ( (BillboardParticleRenderer)system.Renderer ).BillboardType );

			Assert.Equal( 2, system.Emitters.Length );
			BoxEmitter box = Assert.IsType<BoxEmitter>( system.Emitters[ 0 ] );
			Assert.Equal( 25, box.EmissionRate );
			Assert.Equal( new Vec3( 4, 5, 6 ), box.Size );
			Assert.Equal( new Range( 1, 2 ), box.TimeToLive );
			Assert.Equal( new ColorValue( 1, 0.5f, 0.25f ), box.Color.Maximum );
			// Angle is cast to float and compared to three places, so the 30 from the script may
			// come back with rounding.
			Assert.Equal( 30, (float)Assert.IsType<PointEmitter>( system.Emitters[ 1 ] ).Angle, 3 );

			Assert.Equal( 2, system.Affectors.Length );
			LinearForceAffector force = Assert.IsType<LinearForceAffector>( system.Affectors[ 0 ] );
			Assert.Equal( new Vec3( 0, 0, -9.5f ), force.ForceVector );
			Assert.Equal( LinearForceAffector.ForceApplicationType.Average, force.ForceApplication );
			// the fader's parameters fill Adjust as red, green, blue, alpha; green and blue are
			// not in the script and stay 0.
			Assert.Equal( new Vec4( -0.25f, 0, 0, -0.5f ), Assert.IsType<ColourFaderAffector>( system.Affectors[ 1 ] ).Adjust );

			//a system is a copy: a change stays with it, and is saved
			box.EmissionRate = 40;
			// the box emitter's rate was set to 40, but a new system from Smoke still has 25, so
			// the template itself did not change.
			Assert.Equal( 25, SceneManager.Instance.CreateParticleSystem( "Smoke" ).Emitters[ 0 ].EmissionRate );
			ParticleSystem copy = Save( system, "SmokeCopy" );
			Assert.Equal( "Particles\\SmokeCopy.particle", manager.GetTemplateFileName( "SmokeCopy" ) );
			Assert.Equal( "Smoke", copy.MaterialName );
			Assert.Equal( new Vec2( 2, 3 ), copy.Size );
			Assert.Equal( Billboard.Type.OrientedSelf, ( (BillboardParticleRenderer)copy.Renderer ).BillboardType );
			// the saved copy holds 40, the changed value, and not the template's 25.
			Assert.Equal( 40, copy.Emitters[ 0 ].EmissionRate );
			Assert.Equal( new Range( 1, 2 ), copy.Emitters[ 0 ].TimeToLive );
			Assert.Equal( new Vec3( 0, 0, -9.5f ), ( (LinearForceAffector)copy.Affectors[ 0 ] ).ForceVector );

			// disabling all emitters reaches the Point emitter at index 1 as well, not only the
			// box.
			system.SetEmittersEnable( false );
			Assert.False( system.Emitters[ 1 ].Enable );

			// after the unload, Exists reports false. The system is detached from its node before
			// either of them is disposed.
			manager.UnloadTemplate( "Sparks" );
			Assert.False( manager.Exists( "Sparks" ) );
			node.Detach( system );
			system.Dispose();
			node.Dispose();
		}

		//each emitter and affector type keeps what it was given through its parameters
		[Fact]
		public void EveryEmitterAndAffectorTypeSavesItsValues()
		{
			ParticleSystemManager.Instance.ParseFile( "Particles\\Effects.particle" );
			ParticleSystem sparks = SceneManager.Instance.CreateParticleSystem( "Sparks" );
			// the same checks run on the parsed system and on its saved copy, so every value has
			// to survive one save and parse.
			foreach( ParticleSystem system in new[] { sparks, Save( sparks, "SparksCopy" ) } )
			{
				ParticleEmitter[] e = system.Emitters;
				Assert.Equal( new Vec2( 0.25f, 0.75f ), Assert.IsType<RingEmitter>( e[ 0 ] ).InnerSize );
				// a single velocity value becomes a range whose minimum and maximum are both 3.
				Assert.Equal( new Range( 3, 3 ), Assert.IsType<CylinderEmitter>( e[ 1 ] ).ParticleVelocity );
				Assert.Equal( new Vec3( 1, 2, 3 ), Assert.IsType<EllipsoidEmitter>( e[ 2 ] ).Position );
				HollowEllipsoidEmitter hollow = Assert.IsType<HollowEllipsoidEmitter>( e[ 3 ] );
				// only inner_depth is in the script; the inner width and height stay at 0.5.
				Assert.Equal( new Vec3( 0.5f, 0.5f, 0.125f ), hollow.InnerSize );
				Assert.Equal( new Range( 2, 3 ), hollow.Duration );
				// with a duration range of 2 to 3, the emitter reports that it is not always
				// emitted.
				Assert.False( hollow.IsAlwaysEmitted() );

				ParticleAffector[] a = system.Affectors;
				Assert.Equal( new Vec4( 0, 0.5f, 0, 0 ), Assert.IsType<ColourFaderAffector2>( a[ 0 ] ).Adjust2 );
				ColourInterpolatorAffector interpolator = Assert.IsType<ColourInterpolatorAffector>( a[ 1 ] );
				Assert.Equal( new ColorValue( 0, 1, 0 ), interpolator.Item2Color );
				Assert.Equal( 0.5f, interpolator.Item2Time );
				Assert.Equal( 1.5f, Assert.IsType<ScaleAffector>( a[ 2 ] ).Adjust );
				RotationAffector rotation = Assert.IsType<RotationAffector>( a[ 3 ] );
				// rotation_speed_range_start sets RotationSpeed.Minimum and rotation_range_end
				// sets Rotation.Maximum; both are compared to three places.
				Assert.Equal( 90, rotation.RotationSpeed.Minimum, 3 );
				Assert.Equal( 180, rotation.Rotation.Maximum, 3 );
				DirectionRandomiserAffector randomiser = Assert.IsType<DirectionRandomiserAffector>( a[ 4 ] );
				Assert.Equal( 2, randomiser.Randomness );
				Assert.True( randomiser.KeepVelocity );
				DeflectorPlaneAffector deflector = Assert.IsType<DeflectorPlaneAffector>( a[ 5 ] );
				Assert.Equal( new Vec3( 0, 0, 1 ), deflector.PlanePoint );
				Assert.Equal( 0.5f, deflector.Bounce );
			}
		}

		//the editor adds emitters and affectors with its own starting values, and removes them
		[Fact]
		public void EditorCreatesAndDestroysEmittersAndAffectors()
		{
			ParticleSystemManager.Instance.ParseFile( "Particles\\Effects.particle" );
			ParticleSystem system = SceneManager.Instance.CreateParticleSystem( "Smoke" );

			// an emitter made by the editor starts with direction (1,0,0) and size (1,1,1), not
			// with any value from the script.
			RingEmitter ring = Assert.IsType<RingEmitter>( system._EditorCreateEmitter( typeof( RingEmitter ) ) );
			Assert.Equal( new Vec3( 1, 0, 0 ), ring.Direction );
			Assert.Equal( new Vec3( 1, 1, 1 ), ring.Size );
			DeflectorPlaneAffector deflector = (DeflectorPlaneAffector)system._EditorCreateAffector( typeof( DeflectorPlaneAffector ) );
			Assert.Equal( new Vec3( 0, 0, 1 ), deflector.PlaneNormal );

			// index 0 is the Box emitter and the LinearForce affector. Removing them leaves Point
			// and ColourFader, and the new Ring and DeflectorPlane come after them, as the saved
			// order shows.
			system._EditorDestroyEmitter( system.Emitters[ 0 ] );
			system._EditorDestroyAffector( system.Affectors[ 0 ] );
			ParticleSystem saved = Save( system, "Edited" );
			// ToString gives each emitter's and affector's script type name, so the names here
			// match the script's words.
			Assert.Equal( new[] { "Point", "Ring" }, saved.Emitters.Select( e => e.ToString() ).ToArray() );
			Assert.Equal( new[] { "ColourFader", "DeflectorPlane" }, saved.Affectors.Select( a => a.ToString() ).ToArray() );
		}

		[Fact]
		public void AnUnknownTemplateMakesNoSystem()
		{
			ParticleSystemManager manager = ParticleSystemManager.Instance;
			Assert.False( manager.Exists( "Fire" ) );
			// an unknown name gives a null system and an empty file name. Unloading it only writes
			// a log line; it does not throw.
			Assert.Null( SceneManager.Instance.CreateParticleSystem( "Fire" ) );
			Assert.Equal( "", manager.GetTemplateFileName( "Fire" ) );
			Assert.Contains( LogCapture.Lines( () => manager.UnloadTemplate( "Fire" ) ), line => line.Contains( "Unloading template \"Fire\" failed" ) );
		}

		//a template with a bad block is left out, with the line named; the others are kept
		[Fact]
		public void AScriptWithABadBlockKeepsItsGoodTemplates()
		{
			File.WriteAllText( Path.Combine( dataFolder.path, "Particles", "Bad.particle" ),
				"Good\n{\n\temitter Point\n\t{\n\t}\n}\nBad\n{\n\taffector Gravity\n\t{\n\t}\n}\nAfter\n{\n\tquota 5\n}\n" +
				"Broken\n{\n\temitter Box\n\t{\n\t\twidth wide\n\t}\n}\n" );
			List<string> log = LogCapture.Lines( () => ParticleSystemManager.Instance.ParseFile( "Particles\\Bad.particle" ) );

			Assert.Contains( log, line => line.Contains( "Parsing file failed \"Particles\\Bad.particle\"" ) && line.Contains( "line 9" ) );
			// neither Bad nor Broken becomes a template, but After is still read even though it
			// follows a bad block.
			Assert.Equal( new[] { "After", "Good" }, ParticleSystemManager.Instance.TemplateNames.OrderBy( n => n ).ToArray() );
			Assert.Equal( 5, SceneManager.Instance.CreateParticleSystem( "After" ).Quota );

			//a template that exists already is not made again
			log = LogCapture.Lines( () => ParticleSystemManager.Instance.ParseFile( "Particles\\Bad.particle" ) );
			// parsing the same file again finds Good already there and logs it.
			Assert.Contains( log, line => line.Contains( "\"Good\" already exists" ) );
		}

		[Fact]
		public void TheTemplateNameOfAFileIsItsFirstLineThatIsNoComment()
		{
			ParticleSystemManager manager = ParticleSystemManager.Instance;
			// in the Effects script the comment line is skipped, so the first template name,
			// Smoke, is returned.
			Assert.Equal( "Smoke", manager.ReadTemplateNameFromFile( "Particles\\Effects.particle" ) );
			File.WriteAllText( Path.Combine( dataFolder.path, "Particles", "Spaced.particle" ), "\n// one\n  // two\n\nFog\n{\n}\n" );
			// blank lines and comment lines, including one indented by spaces, are skipped until
			// Fog.
			Assert.Equal( "Fog", manager.ReadTemplateNameFromFile( "Particles\\Spaced.particle" ) );
			// a file that is not there gives an empty name.
			Assert.Equal( "", manager.ReadTemplateNameFromFile( "Particles\\Missing.particle" ) );
		}
	}
}
