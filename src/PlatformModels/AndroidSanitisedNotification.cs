/*
 * Parses the string data map of a push or local message into typed fields with defaults. It keeps
 * a read-only copy of the map and its JSON, and derives a 64-bit hash from the parsed fields. All
 * work happens in the constructor, so an instance never changes after it is built.
 */
using AlsaNix.Models.Notification;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Text;

namespace AlsaNix.Droid.PlatformModels
{
    public class AndroidSanitisedNotification : ISanitisedMessage
    {
        public ReadOnlyDictionary<string, string> Data { get; }
        public string Message { get; } = string.Empty;
        public string Title { get; } = string.Empty;
        public string Page { get; } = string.Empty;
        public long InviteId { get; }
        /// <summary>
        /// -1 marks an orderid that is missing or cannot be parsed. InviteId, TrackSeconds and
        /// Accuracy fall back to 0 in the same cases.
        /// </summary>
        public int OrderId { get; } = -1;
        public bool PhoneHome { get; } = false;
        public long TrackSeconds { get; } = 0;
        public long Accuracy { get; } = 0;
        public string OriginatorDateTimeUtc { get; } = string.Empty;
        public bool Magic { get; } = false;
        public bool Local { get; } = false;
        public string AsJson { get; }
        /// <summary>
        /// Covers Message, Title, Page, InviteId, OrderId, PhoneHome, TrackSeconds, Accuracy and
        /// OriginatorDateTimeUtc only. Magic, Local and any unparsed keys do not change it.
        /// </summary>
        public long HashCode { get; }

        public AndroidSanitisedNotification(IDictionary<string, string> data)
        {
            // Because of the copy, later changes to the caller's dictionary do not reach Data or
            // AsJson.
            var unreadonlyData = new Dictionary<string, string>(data);
            Data = new ReadOnlyDictionary<string, string>(unreadonlyData);
            AsJson = JsonConvert.SerializeObject(Data);
            // Keys are matched in lowercase as written, using the given dictionary's comparer. The
            // message text comes from "msg", not "message".
            if (data.TryGetValue("title", out var title))
            {
                Title = title ?? string.Empty;
            }
            if (data.TryGetValue("msg", out var message))
            {
                Message = message ?? string.Empty;
            }
            if (data.TryGetValue("inviteid", out var inviteid) && long.TryParse(inviteid, out var inviteidv))
            {
                InviteId = inviteidv;
            }
            if (data.TryGetValue("orderid", out var orderid) && int.TryParse(orderid, out var orderidv))
            {
                OrderId = orderidv;
            }
            if (data.TryGetValue("page", out var page))
            {
                Page = page ?? string.Empty;
            }
            if (data.TryGetValue("phonehome", out var phonehome))
            {
                // Any casing of "true" gives true, and every other value gives false.
                PhoneHome = phonehome.ToLower() == "true";
            }
            if (data.TryGetValue("trackseconds", out var trackseconds) && long.TryParse(trackseconds, out var trackSecondsv))
            {
                TrackSeconds = trackSecondsv;
            }
            if (data.TryGetValue("accuracy", out var accuracy) && long.TryParse(accuracy, out var accuracyv))
            {
                Accuracy = accuracyv;
            }
            // bool.TryParse ignores case and surrounding whitespace. A value it cannot parse
            // leaves the flag false.
            if (data.TryGetValue("magic", out var magic) && bool.TryParse(magic, out var magicv))
            {
                Magic = magicv;
            }
            if (data.TryGetValue("local", out var local) && bool.TryParse(local, out var localv))
            {
                Local = localv;
            }
            if (data.TryGetValue("datetimeutc", out var datetimeutc))
            {
                OriginatorDateTimeUtc = datetimeutc;
            }
            HashCode = GetHash();
        }

        private long GetHash()
        {
            // Between the fields, so one value cannot run on into the next.
            const char Separator = '\u001f';
            var builder = new StringBuilder();
            builder.Append(Message).Append(Separator);
            builder.Append(Title).Append(Separator);
            builder.Append(Page).Append(Separator);
            builder.Append(InviteId).Append(Separator);
            builder.Append(OrderId).Append(Separator);
            builder.Append(PhoneHome ? "A" : "B").Append(Separator);
            builder.Append(TrackSeconds).Append(Separator);
            builder.Append(Accuracy).Append(Separator);
            builder.Append(OriginatorDateTimeUtc);
            using (var sha256hash = SHA256.Create())
            {
                var raw = Encoding.UTF8.GetBytes(builder.ToString());
                var bytes = sha256hash.ComputeHash(raw);
                // The hash is the first 8 of the 32 SHA-256 bytes, read as a long in the
                // platform's byte order.
                return BitConverter.ToInt64(bytes);
            }
        }
    }
}
