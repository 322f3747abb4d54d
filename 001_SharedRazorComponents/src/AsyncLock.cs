/*
 * Provides a lock that can be awaited. LockAsync waits on an AsyncSemaphore created with count 1
 * and hands back a Releaser. Disposing that Releaser releases the semaphore, so callers hold the
 * lock for the length of a using block.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SharedRazorComponents
{

    public class AsyncLock
    {
        private readonly AsyncSemaphore m_semaphore;
        private readonly Task<Releaser> m_releaser;

        public AsyncLock()
        {
            m_semaphore = new AsyncSemaphore(1);
            // This completed task is cached and returned whenever the semaphore is granted at
            // once, so the uncontended path creates no new task.
            m_releaser = Task.FromResult(new Releaser(this));
        }

        public Task<Releaser> LockAsync()
        {
            Task wait = m_semaphore.WaitAsync();
            // When the wait has to queue, the continuation builds a Releaser after the grant.
            // ExecuteSynchronously runs it on the thread that completes the wait.
            return wait.IsCompleted ?
                m_releaser :
                wait.ContinueWith((_, state) => new Releaser((AsyncLock)state),
                    this, CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        public struct Releaser : IDisposable
        {
            private readonly AsyncLock m_toRelease;

            internal Releaser(AsyncLock toRelease) { m_toRelease = toRelease; }

            public void Dispose()
            {
                // A default Releaser has a null reference, so disposing it does nothing.
                if (m_toRelease != null)
                    m_toRelease.m_semaphore.Release();
            }
        }
    }
}
