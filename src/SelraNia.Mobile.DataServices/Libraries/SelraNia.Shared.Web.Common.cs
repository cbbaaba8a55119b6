/*
 * Defines the shared web entities, a cache helper keyed by type, JSON output, and HttpContext
 * extensions. The handlers use GetValue to read request values, falling back to a default, and
 * Write to send the response text.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using Newtonsoft.Json;

namespace SelraNia.Shared.Web.Common.Entities
{
    public class PrincipalItem
    {
        public long PrincipalID { get; set; }
        public string LoginName { get; set; }
        public string PrincipalName { get; set; }
    }

    public class AlertDetails
    {
        public string From { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<AttachmentDetails> Attachments { get; set; }
    }

    public class AttachmentDetails
    {
        public AttachmentDetails(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; }
        public byte[] Data { get; }
    }
}

namespace SelraNia.Shared.Web.Common.Entities.Base
{
    public static class EntityBaseCache<T> where T : class
    {
        public static T GetItem(object key)
        {
            // The key is prefixed with the type's full name, so the same key used with two
            // different types maps to two separate cache entries. A missing entry, or one of
            // another type, returns null.
            return HttpRuntime.Cache[typeof(T).FullName + key] as T;
        }

        public static void SaveItem(object key, T item, CacheDependency dependencies, bool sliding)
        {
            HttpRuntime.Cache.Insert(typeof(T).FullName + key, item, dependencies);
        }
    }
}

namespace SelraNia.Shared.Web.Common.Helpers
{
    public static class JSONHelper
    {
        public static string ToJSON(object item)
        {
            return JsonConvert.SerializeObject(item);
        }
    }

    public static class HttpContextExtensions
    {
        public static T GetValue<T>(this HttpContext context, string name, T defaultValue)
        {
            string value = context.Request[name];
            // A missing or empty value returns the default. Otherwise Convert.ChangeType converts
            // the text, so GetValue("Count", 0) with "42" gives 42, and text that does not parse
            // throws.
            return string.IsNullOrEmpty(value) ? defaultValue : (T)Convert.ChangeType(value, typeof(T));
        }

        public static void Write(this HttpContext context, string text)
        {
            context.Response.Write(text);
        }
    }
}
