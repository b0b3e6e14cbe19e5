using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Engine.MathEx;
using Engine.Renderer;
using Xunit;

namespace Renderer.Tests
{
	[Collection( "Renderer" )]
	public class ManualRendererTests
	{
		//collects the failed assertions
		class FailListener : TraceListener
		{
			public List<string> failures = new List<string>();
			public override void Write( string message ) { }
			public override void WriteLine( string message ) { }
			public override void Fail( string message, string detailMessage ) { failures.Add( message ); }
		}

		[Fact]
		public void TheManualRendererIsThereAfterTheStartAndRefusesToRender()
		{
			using( Form form = new Form() )
			{
				Assert.True( TestRenderer.Start( form, new Vec2i( 320, 240 ), new TestRenderer.Timer() ) );
				FailListener listener = new FailListener();
				Trace.Listeners.Add( listener );
				try
				{
					ManualRenderer renderer = ManualRenderer.Instance;
					Assert.NotNull( renderer );
					renderer.BeginRender( Mat4.Identity, Mat4.Identity );
					renderer.RenderVertexBuffer( new List<Vec3> { Vec3.Zero, new Vec3( 1, 0, 0 ), new Vec3( 0, 1, 0 ) }, true, true, true );
					renderer.EndRender();
					Assert.Equal( 3, listener.failures.Count );
				}
				finally
				{
					Trace.Listeners.Remove( listener );
					RendererWorld.Shutdown();
				}
				Assert.Null( ManualRenderer.Instance );
			}
		}
	}
}
