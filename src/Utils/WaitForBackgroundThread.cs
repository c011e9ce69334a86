using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Utils
{
	/// <summary>
	/// Awaiting an instance continues the async method on a thread-pool thread, off the main
	/// thread. Engine objects must not be touched after that.
	/// </summary>
	public class WaitForBackgroundThread
	{
		public ConfiguredTaskAwaitable.ConfiguredTaskAwaiter GetAwaiter()
		{
			return Task.Run(() => { }).ConfigureAwait(false).GetAwaiter();
		}
	}
}
