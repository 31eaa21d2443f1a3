using System;

namespace Recorder.Plugins
{
    /// <summary>
    /// Dispose pattern base: subclasses override the two hooks; managed cleanup runs only on
    /// explicit Dispose, unmanaged cleanup runs on both paths, at most once.
    /// </summary>
    public class DisposableBase : IDisposable
    {
        ~DisposableBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void DisposeManagedResources() { }
        protected virtual void DisposeUnmanagedResources() { }

        /// <summary>
        /// The flag is set after cleanup, so an exception in a hook leaves the object undisposed
        /// and a later call retries it.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (disposing)
            {
                DisposeManagedResources();
            }

            DisposeUnmanagedResources();
            _isDisposed = true;
        }

        private bool _isDisposed;
    }
}
