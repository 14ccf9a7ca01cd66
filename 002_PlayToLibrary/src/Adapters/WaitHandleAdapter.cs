/*
 * Exposes a ManualResetEventSlim, created unsignaled, through IWaitHandle so callers can signal,
 * clear, query and block on it, and releases the event with the standard dispose pattern.
 */
using System;
using System.Threading;
using PlayToLibrary.Interface;

namespace PlayToLibrary.Adapters {
	internal class WaitHandleAdapter : IWaitHandle, IDisposable {
		#region IWaitHandle Members
		private ManualResetEventSlim _waithandle = new ManualResetEventSlim(false);

		public bool IsSet() {
			return _waithandle.IsSet;
		}

		public void Reset() {
			_waithandle.Reset();
		}

		public void Set() {
			_waithandle.Set();
		}

		/// <summary>
		/// Blocks the calling thread, with no timeout, until another thread calls Set.
		/// </summary>
		public void Wait() {
			_waithandle.Wait();
		}
		#endregion

		#region IDisposable
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
			// The null check makes repeated Dispose calls do nothing, and the finalizer passes
			// false, so it never touches the managed event.
			if (disposing && _waithandle != null) {
				_waithandle.Dispose();
				_waithandle = null;
			}
		}

		~WaitHandleAdapter() {
			Dispose(false);
		}
		#endregion
	}
}
