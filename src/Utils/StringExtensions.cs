/*
 * Lets ReplaceHighlight be called on a string, deferring to StringUtils.
 */
namespace Utils
{
	public static class StringExtensions
	{
		public static string ReplaceHighlight(this string text)
		{
			return StringUtils.ReplaceHighlight(text);
		}
	}
}
