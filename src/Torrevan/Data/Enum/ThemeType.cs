/*
 * Theme kinds; Main is the only member, so TotalCount equals one.
 */
namespace Torrevan.Data.Enum
{
	public enum ThemeType
	{
		Main,
		TotalCount,
	}	
}
