namespace CryingSuns.Tools.Internationalization
{
	/// <summary>
	/// Translation of a key written as a call on the key itself: "cs.some.key".t("NAME", value).
	/// </summary>
	public static class I18nExtensions
	{
		/// <summary>
		/// The translation of the key, its variables replaced by the given name/value pairs.
		/// </summary>
		public static string t(this string _key, params string[] _transVars)
		{
			// _transVars alternate name and value, so their count must be even. The lookup goes
			// through the shared i18n instance.
			return i18n.t(_key, _transVars);
		}

		public static bool HasT(this string _key)
		{
			return i18n.HasT(_key);
		}
	}
}
