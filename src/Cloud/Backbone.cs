using System.Collections.Generic;

namespace Cloud
{
    /// <summary>
    /// Pools Call objects so each request reuses one; every access to the lists is under sync
    /// because replies can arrive off the main thread.
    /// </summary>
    internal class Backbone
    {
        static object sync = new object();
        static List<Call> pool = new List<Call>();

        // 현재 Execute()를 했지만 아직 종료되지 않은 Call 리스트
        static List<Call> current = new List<Call>();

        /// <summary>
        /// Use for functions with no request data to keep on the response.
        /// </summary>
        public static Call CreateCall<TResponse>(string function) where TResponse : Response, new()
        {
            Call call = Allocate();
            call.Initialize(function, new TResponse());
            return call;
        }

        /// <summary>
        /// The request is stored on the response so the handler can see what was sent alongside the
        /// reply.
        /// </summary>
        public static Call CreateCallEx<TRequest, TResponse>(string function, TRequest request) where TResponse : Response<TRequest>, new()
        {
            Call call = Allocate();
            TResponse response = new TResponse();
            response.Request = request;
            call.Initialize(function, response);
            return call;
        }

        public static void Deallocate(Call call)
        {
            lock( sync )
            {
                current.Remove(call);
                pool.Add(call);
            }
        }

        static Call Allocate()
        {
            Call call;
            lock( sync )
            {
                // The pool is LIFO: the most recently released Call is reused first.
                if( pool.Count == 0 )
                {
                    call = new Call();
                }
                else
                {
                    call = pool[pool.Count - 1];
                    pool.RemoveAt(pool.Count - 1);
                }
                current.Add(call);
            }            
            return call;
        }
    }
}
