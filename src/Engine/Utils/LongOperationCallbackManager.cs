using System;

namespace Engine.Utils
{
	/// <summary>
	/// Lets the program that hosts the engine follow long operations, such as loading many resources:
	/// the engine calls CallCallback as the work goes on, and CallCallback calls the callback the
	/// host has set (for example to keep a progress window alive).
	/// </summary>
	public static class LongOperationCallbackManager
	{
		public delegate void CallbackDelegate( string text );

		public static CallbackDelegate Callback;

		public static void CallCallback( string text )
		{
			CallbackDelegate callback = Callback;
			if( callback != null )
				callback( text );
		}
	}
}
