using UnityEngine;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Parse;
using Melvezo;

namespace Cloud
{
    public class Call
    {
        public string function;
        public Response response;
        public Dictionary<string, object> param = new Dictionary<string, object>();

        // The reply is dispatched under handler (its name) with ut (the caller's tag); callers set
        // them on the Call CallAsync returns.
        public object handler
        {
            get { return response.handler; }
            set { response.handler = value; }
        }

        public object ut
        {
            get { return response.ut; }
            set { response.ut = value; }
        }

        public Call()
        {
        }

        public void Initialize(string function, Response response)
        {
            this.param.Clear();

            this.function = function;
            this.response = response;
        }

        public Call Execute()
        {
            // The reply is handled in OnResponse on whatever thread the task continues on; Execute
            // returns at once and never waits for the server.
            var task = ParseCloud.CallFunctionAsync<Dictionary<string, object>>(function, param);
            task.ContinueWithCatch(OnResponse);

            return this;
        }

        void OnResponse(Task<Dictionary<string, object>> task)
        {
            // On a fault, code keeps its default unless the first inner exception is a
            // ParseException, and Serialize is never called.
            response.exception = task.IsFaulted;
            if( response.exception )
            {
                ParseException e = task.Exception.InnerExceptions[0] as ParseException;
                if( e != null )
                {
                    response.code = (int)e.Code;
                }
            }
            else
            {
                Json json = new Json(task.Result);
                response.code = json.GetInt("Code");
                // A Serialize failure is only logged, so the response is still queued with
                // whatever fields were set before the throw.
                try
                {
                    response.Serialize(json);
                }
                catch (Exception e)
                {
                    Debug.LogError(response.GetType().FullName + ".Serialize(): FAIL: " + e.Message);
                }
            }

            // Enqueue must come before Deallocate: after Deallocate this Call can be handed to
            // another request and its param cleared.
            Queue.Enqueue(response, response.handler, response.ut);

            Backbone.Deallocate(this);
        }
    }
}
