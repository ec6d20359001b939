/*
 * Stick targets: Null is zero and the default, followed by Planet and NavMesh.
 */
namespace Torrevan.Data
{
	public enum StickType
	{		
		Null = 0,
		Planet,
		NavMesh,
	}
}
