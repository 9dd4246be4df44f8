/*
 * Declares a callback through which a screen receives the interface language chosen for it.
 */
namespace SyvoLia
{
	public interface ICustomTranslatedUI
	{
		void OnTranslated(InterfaceLanguage language);
	}
}
