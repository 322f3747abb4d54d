using System.Threading;
using System.Threading.Tasks;

namespace SharedRazorComponents
{
    /// <summary>
    /// Counting semaphore for AsyncLock: WaitAsync completes at once while a slot is free.
    /// </summary>
    public class AsyncSemaphore
    {
        private readonly SemaphoreSlim semaphore;

        public AsyncSemaphore(int initialCount)
        {
            semaphore = new SemaphoreSlim(initialCount);
        }

        public Task WaitAsync() => semaphore.WaitAsync();

        public void Release() => semaphore.Release();
    }
}
