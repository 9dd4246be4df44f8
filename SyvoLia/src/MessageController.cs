using System.Globalization;

namespace SyvoLia
{
	public class MessageController
	{
		public static readonly MessageController Instance = new MessageController();

		private MessageController()
		{
		}

		/// <summary>
		/// Tells the screen the interface language of the current UI culture: German, Spanish, or
		/// English for any other.
		/// </summary>
		public void TranslateScreen(ICustomTranslatedUI screen)
		{
			switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
			{
				case "de":
					screen.OnTranslated(InterfaceLanguage.German);
					break;
				case "es":
					screen.OnTranslated(InterfaceLanguage.Spanish);
					break;
				default:
					screen.OnTranslated(InterfaceLanguage.English);
					break;
			}
		}
	}
}
