using Parse;
using System.Collections.Generic;

namespace Cloud
{
    public class Dev_AddManyFriends
    {
        /// <summary>
        /// This class is named Respose; it is the type CallAsync passes, so renaming must change
        /// both.
        /// </summary>
        public class Respose : Response
        {
            public List<object> friends;

            public override void Serialize(Json json)
            {
                if( this.code >= 0 )
                {
                    friends = json.Get<List<object>>("Friends");
                }
            }
        }

        public static Call CallAsync()
        {
            Call call = Backbone.CreateCall<Respose>("Dev_AddManyFriends");
            return call.Execute();
        }
    }
}
