namespace Utils
{
	public static class SaveUtils
	{
		/// <summary>
		/// 1 for true and 0 for false, as the level text stores flags.
		/// </summary>
		public static int BoolToNumeric(bool value)
		{
			return value ? 1 : 0;
		}
	}
}
