using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace Utils
{
	/// <summary>
	/// A localized string that keeps the text of its last lookup, so asking again with the same
	/// arguments in the same language does not look it up again. A plain string converts into a
	/// fixed text that is the same in every language.
	/// </summary>
	[Serializable]
	public class CachedLocalizedString : LocalizedString
	{
		[NonSerialized] private string fixedText;
		[NonSerialized] private string cachedText;
		[NonSerialized] private object[] cachedArguments;
		[NonSerialized] private Locale cachedLocale;
		[NonSerialized] private List<(Action<string> fill, object[] arguments)> fills;

		public CachedLocalizedString()
		{
		}

		public CachedLocalizedString(TableReference table, TableEntryReference entry) : base(table, entry)
		{
		}

		private CachedLocalizedString(string text)
		{
			fixedText = text;
		}

		public new bool IsEmpty => fixedText == null && base.IsEmpty;

		/// <summary>
		/// The text formatted with <paramref name="arguments"/>, or with <see
		/// cref="LocalizedString.Arguments"/> when none are given.
		/// </summary>
		public new string GetLocalizedString(params object[] arguments)
		{
			var effectiveArguments = arguments != null && arguments.Length > 0
				? arguments
				: Arguments?.ToArray() ?? Array.Empty<object>();
			var locale = LocalizationSettings.SelectedLocale;
			if (cachedText == null || !ReferenceEquals(locale, cachedLocale) ||
			    !cachedArguments.SequenceEqual(effectiveArguments))
			{
				cachedText = fixedText ?? base.GetLocalizedString(effectiveArguments);
				cachedArguments = effectiveArguments;
				cachedLocale = locale;
			}

			return cachedText;
		}

		/// <summary>
		/// Passes the text to <paramref name="fill"/> now, and again whenever the language changes or
		/// <see cref="RefreshString"/> is called. Filling again with the same delegate replaces its
		/// earlier arguments instead of adding it twice.
		/// </summary>
		public void FillLocalizedString(Action<string> fill, params object[] arguments)
		{
			if (fills == null)
			{
				fills = new List<(Action<string> fill, object[] arguments)>();
				LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;
			}

			fills.RemoveAll(entry => entry.fill.Equals(fill));
			fills.Add((fill, arguments));
			fill(GetLocalizedString(arguments));
		}

		/// <summary>
		/// Passes the text to <paramref name="fill"/> once.
		/// </summary>
		public void FillLocalizedStringOnce(Action<string> fill, params object[] arguments)
		{
			fill(GetLocalizedString(arguments));
		}

		/// <summary>
		/// Waits until the text is at hand; lookups finish at once, so this takes no frame.
		/// </summary>
		public IEnumerator WaitForString()
		{
			if (cachedText == null)
			{
				GetLocalizedString();
			}

			yield break;
		}

		public void ClearCache()
		{
			cachedText = null;
			cachedArguments = null;
		}

		/// <summary>
		/// Looks the text up again and passes it to every fill registered with <see
		/// cref="FillLocalizedString"/>.
		/// </summary>
		public new void RefreshString()
		{
			ClearCache();
			if (fills == null)
			{
				return;
			}

			foreach (var (fill, arguments) in fills.ToList())
			{
				fill(GetLocalizedString(arguments));
			}
		}

		private void OnSelectedLocaleChanged(Locale locale)
		{
			RefreshString();
		}

		public static implicit operator CachedLocalizedString(string text)
		{
			return text == null ? null : new CachedLocalizedString(text);
		}
	}
}
