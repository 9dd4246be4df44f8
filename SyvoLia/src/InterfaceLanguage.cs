/*
 * Lists the three interface languages a screen can be translated into.
 */
namespace SyvoLia
{
	public enum InterfaceLanguage
	{
		English,
		German,
		Spanish
	}
}
