/*
 * Holds three integer coordinates as a value type; the default instance is all zero.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace App
{
	public struct Point3D
	{
		public int X, Y, Z;
	}
}
