using System;

namespace CoreLib
{
	/// <summary>
	/// Just a simple little container that can be thrown into a using clause/statement, and be used in a multi-hreaded environment. 
	/// </summary>
	public class SharedResource<T> : IDisposable where T : new()
	{
		private T item;
		private bool inUse;

		private bool InUse
		{
			get => inUse;
			set => inUse = value;
		}

		public SharedResource()
		{
			item = new T();
		}
		
		/// <summary>
		/// Returns false while already checked out; a successful checkout lasts until Dispose
		/// releases it. The check and the checkout are one step, so of two threads only one gets it.
		/// </summary>
		public bool TryCheckOut()
		{
			lock (this)
			{
				if (InUse) return false;
				InUse = true;
				return true;
			}
		}

		public void Dispose()
		{
			InUse = false;
		}
	}
}
