/*
 * Declares a public class that has no members of its own.
 */
namespace SyvoLia
{
	public class LocalizedControl
	{
	}
}
