// Stand-in for the allalor.common library's atomic boolean, built on Interlocked.
using System.Threading;

namespace allalor.common.atomic
{
	/// <summary>
	/// A boolean that threads set and compare-and-set atomically.
	/// </summary>
	public class AtomicBoolean
	{
		private int value;

		public AtomicBoolean(bool value)
		{
			this.value = value ? 1 : 0;
		}

		public void SetValue(bool value)
		{
			Interlocked.Exchange(ref this.value, value ? 1 : 0);
		}

		public bool CompareAndSet(bool expected, bool update)
		{
			int expectedValue = expected ? 1 : 0;
			return Interlocked.CompareExchange(ref this.value, update ? 1 : 0, expectedValue) == expectedValue;
		}
	}
}
