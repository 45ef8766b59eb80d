// The game's namespace for extension methods. The files that import it use none of its own yet.
namespace Ext
{
	public static class Extensions
	{
	}
}
