internal interface ILanguageCodeMap {
	Language GetLanguage();
	void SetLanguage(Language language);
	void SetLanguage(string languageCode);
	public static string LanguageToLanguageCode(Language language) {
		switch (language) {
			case Language.English:
				return StringDecoder.GetString(1375961869);
			case Language.French:
				return StringDecoder.GetString(1375961874);
			case Language.German:
				return StringDecoder.GetString(1375961883);
			case Language.Italian:
				return StringDecoder.GetString(1375961888);
			case Language.Spanish:
				return StringDecoder.GetString(1375961897);
			case Language.Chinese:
				return StringDecoder.GetString(1375961918);
			case Language.Japanese:
				return StringDecoder.GetString(1375962055);
			case Language.Korean:
				return StringDecoder.GetString(1375962060);
			case Language.Portuguese:
				return StringDecoder.GetString(1375962069);
			default:
				return StringDecoder.GetString(1375961869);
		}
	}
	public static Language LanguageCodeToLanguage(string languageCode) {
		string code = languageCode.ToLower();
		if (code == StringDecoder.GetString(1375961869)) {
			return Language.English;
		}
		if (code == StringDecoder.GetString(1375961874)) {
			return Language.French;
		}
		if (code == StringDecoder.GetString(1375961883)) {
			return Language.German;
		}
		if (code == StringDecoder.GetString(1375961888)) {
			return Language.Italian;
		}
		if (code == StringDecoder.GetString(1375961897)) {
			return Language.Spanish;
		}
		if (code == StringDecoder.GetString(1375961918)) {
			return Language.Chinese;
		}
		if (code == StringDecoder.GetString(1375962055)) {
			return Language.Japanese;
		}
		if (code == StringDecoder.GetString(1375962060)) {
			return Language.Korean;
		}
		if (code == StringDecoder.GetString(1375962069)) {
			return Language.Portuguese;
		}
		return Language.English;
	}
}
