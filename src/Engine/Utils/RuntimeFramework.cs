using System;

namespace Engine.Utils
{
	/// <summary>
	/// Tells which .NET runtime runs the program.
	/// </summary>
	public static class RuntimeFramework
	{
		public enum RuntimeType
		{
			Net,
			Mono,
		}

		static RuntimeType runtime = Type.GetType( "Mono.Runtime" ) != null ? RuntimeType.Mono : RuntimeType.Net;

		public static RuntimeType Runtime
		{
			get { return runtime; }
		}
	}
}
