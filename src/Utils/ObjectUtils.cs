namespace Utils
{
	public static class ObjectUtils
	{
		/// <summary>
		/// Also false for a destroyed engine object, which a plain null check misses when the
		/// static type is not an engine type.
		/// </summary>
		public static bool NotNull<T>(this T obj)
		{
			if (obj is UnityEngine.Object engineObject)
			{
				return engineObject != null;
			}

			return obj != null;
		}
	}
}
