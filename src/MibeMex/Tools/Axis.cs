/*
 * Names the three axes X, Y and Z, valued 0, 1 and 2.
 */
namespace MibeMex.Tools
{
	public enum Axis
	{
		X,
		Y,
		Z,
	}
}
