/*
 * Picks the UI language from the device's system language, falling back to English. A choice
 * stored as a single byte in a file under persistentDataPath overrides it. The result is cached
 * after the first read, and SetLanguage writes the file, updates the cache and raises
 * LanguageChanged.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace aldetor {
	public class LanguageManager {
		private static Dictionary< SystemLanguage , SupportedLanguages > languageLUT;

		public static event Action LanguageChanged;

		static LanguageManager()
		{
			languageLUT = new Dictionary<SystemLanguage, SupportedLanguages>();
			languageLUT.Add(SystemLanguage.English, SupportedLanguages.EN);
			languageLUT.Add(SystemLanguage.German, SupportedLanguages.DE);
			languageLUT.Add(SystemLanguage.French, SupportedLanguages.FR);
			languageLUT.Add(SystemLanguage.Italian, SupportedLanguages.IT);
			languageLUT.Add(SystemLanguage.Spanish, SupportedLanguages.ES_ES);
			languageLUT.Add(SystemLanguage.Russian, SupportedLanguages.RU);
			languageLUT.Add(SystemLanguage.Portuguese, SupportedLanguages.PT_BR);
		}
	
		private static string getFileName() {
			return Application.persistentDataPath + "/lang.dat";
		}

		private static bool languageDetected = false;
		private static SupportedLanguages currentLanguage;

		/// <summary>
		/// Detection runs once; later calls return the cached value even if the file changes on
		/// disk.
		/// </summary>
		private static SupportedLanguages getLanguage() {
			if(languageDetected) {
				return currentLanguage;
			}

			SystemLanguage l = Application.systemLanguage;
			if(languageLUT.ContainsKey(l)) {
				currentLanguage = languageLUT[l];
			} else {
				currentLanguage = SupportedLanguages.EN;
			}

			string fileName = getFileName();



			// A saved byte overrides the system mapping; for example, a byte equal to
			// (byte)SupportedLanguages.DE yields DE on any device.
			if(System.IO.File.Exists(fileName)) {
				var file = System.IO.File.OpenRead(fileName);
				if(file.CanRead) {
					currentLanguage = (SupportedLanguages)file.ReadByte();
				}
				file.Close();
			}

			languageDetected = true;
			return currentLanguage;
		}

		public static void SetLanguage(SupportedLanguages _lang) {
			var file = System.IO.File.OpenWrite(getFileName());
			file.WriteByte((byte)_lang);
			file.Close();

			currentLanguage = _lang;
			languageDetected = true;

			if(LanguageChanged != null) {
				LanguageChanged();
			}
		}

		public static SupportedLanguages Language {
			get { return getLanguage(); }
		}

	}


}
