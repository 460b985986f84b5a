using Melvezo;

namespace Cloud
{
    /// <summary>
    /// The reply of a cloud function, dispatched as a message on the main thread under handler
    /// (the dispatch name) with ut (the caller's tag).
    /// </summary>
    public class Response : MessageBase
    {
        // "Code" of the reply, or the ParseException code when the call faulted.
        public int code;
        // True when the call faulted and no reply was read.
        public bool exception;
        public object handler;
        public object ut;

        /// <summary>
        /// Reads the reply's fields; called only when the call did not fault.
        /// </summary>
        public virtual void Serialize(Json json)
        {
        }
    }

    /// <summary>
    /// A reply that keeps the request it answers.
    /// </summary>
    public class Response<TRequest> : Response
    {
        public TRequest Request;
    }
}
