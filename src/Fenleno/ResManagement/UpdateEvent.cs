/*
 * Identifiers for update events; UpdateResVersion, with value zero, is the only member.
 */
namespace Fenleno.ResManagement
{
	public enum UpdateEvent
    {
        UpdateResVersion = 0,
    }
}
