using AlsaNix.Droid.PlatformModels;
using AlsaNix.Models.Notification;
using AlsaNix.Services.PubNub;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PubnubApi;
using System.Collections.Generic;

namespace AlsaNix.Droid.PlatformImplementations
{
    public class AndroidPubnubPayloadFactory : IPubnubPayloadFactory
    {
        /// <summary>
        /// Expects a PubNub message carrying a pn_gcm.data object; a missing key throws a null
        /// reference here.
        /// </summary>
        public ISanitisedMessage Create<T>(PNMessageResult<T> message)
        {
            var mObj2 = (JContainer)JsonConvert.DeserializeObject(message.Message.ToString());

            var blah = mObj2["pn_gcm"]["data"].Children();
            var prop = new Dictionary<string, string>();
            foreach (var child in blah)
            {
                if (child is JProperty jprop)
                {
                    // Add throws on a duplicate name; nested values are kept as their JSON text.
                    prop.Add(jprop.Name, jprop.Value.ToString());
                }
            }
            return new AndroidSanitisedNotification(prop);
        }
    }
}
