using System.Drawing.Imaging;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Defines an identifier for a render queue.
	/// </summary>
	public enum RenderQueueGroupID
	{
		Background = 0,
		SkiesEarly = 5,
		Queue1 = 10,
		Queue2 = 20,
		WorldGeometry1 = 25,
		Queue3 = 30,
		Queue4 = 40,
		Main = 50,
		Queue6 = 60,
		Queue7 = 70,
		WorldGeometry2 = 75,
		Queue8 = 80,
		Queue9 = 90,
		SkiesLate = 95,
		Overlay = 100,
	}
}
