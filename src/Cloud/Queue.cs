using Melvezo;

namespace Cloud
{
    /// <summary>
    /// Hands replies from the worker threads to the main thread; they are dispatched in the next
    /// GameSystem.Update.
    /// </summary>
    public static class Queue
    {
        public static void Enqueue(Response response, object handler, object ut)
        {
            GameSystem.syncMessageQueue.Enqueue(response, handler, ut);
        }
    }
}
