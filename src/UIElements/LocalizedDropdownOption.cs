/*
 * Serializable pair of a cached localized label and a localized sprite.
 */
using Utils;
using UnityEngine;
using UnityEngine.Localization;

namespace UIElements
{
	[System.Serializable]
	public class LocalizedDropdownOption
	{
		public CachedLocalizedString text;
		public LocalizedSprite sprite;
	}
}
