/*
 * Names the two special mip level values sent to native code as 32-bit ints.
 */
namespace OgreInterop2
{
	internal enum MipLevel : int
	{
		/// <summary>
		/// Equal to int.MaxValue, the largest value the int base type holds.
		/// </summary>
		MIP_UNLIMITED = 2147483647,
		MIP_DEFAULT = -1,
	}
}
