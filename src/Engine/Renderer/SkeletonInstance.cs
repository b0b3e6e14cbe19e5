/*
 * Skeleton subclass that passes a null native skeleton and the instance's skeleton view to the
 * base constructor; Skeleton.Dispose reports instances through Log.Fatal.
 */
namespace Engine.Renderer
{
	public sealed unsafe class SkeletonInstance : Skeleton
	{
		OgreInterop2.SkeletonInstanceInterop* native;

		internal SkeletonInstance( OgreInterop2.SkeletonInstanceInterop* native )
			: base( null, (OgreInterop2.SkeletonInterop*)OgreInterop2.SkeletonInstanceInterop.castToSkeleton( native ) )
		{
			this.native = native;
		}
	}
}
