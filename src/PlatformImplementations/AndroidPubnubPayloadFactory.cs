/*
 * Turns a PubNub message into the Android message type by reading the data block of its JSON
 * payload.
 */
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
        public ISanitisedMessage Create<T>(PNMessageResult<T> message)
        {
            var messageJson = (JContainer)JsonConvert.DeserializeObject(message.Message.ToString());

            // Expects the payload to hold a pn_gcm object containing a data object. Each property
            // becomes one entry, and nested values are kept as their JSON text.
            var dataFields = messageJson["pn_gcm"]["data"].Children();
            var data = new Dictionary<string, string>();
            foreach (var child in dataFields)
            {
                if (child is JProperty jprop)
                {
                    data.Add(jprop.Name, jprop.Value.ToString());
                }
            }
            return new AndroidSanitisedNotification(data);
        }
    }
}
