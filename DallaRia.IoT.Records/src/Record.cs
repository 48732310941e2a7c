/*
 * Base for the record types: a static constructor prepares shared JSON settings, FromText picks a
 * concrete record by testing the text against the website and URI checks in turn, and FromJson
 * deserializes with those settings.
 */
using DallaRia.Common;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System;

namespace DallaRia.IoT.Records
{
    public abstract class Record : BaseObject
    {
        #region Static Fields
        public static JsonSerializerSettings JsonSerializerSettings;
        #endregion

        #region Static Methods
        static Record()
        {
            // Null properties are left out of serialized JSON, enums are read and written as
            // names, and dates use ISO format.
            JsonSerializerSettings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            JsonSerializerSettings.Converters.Add(new StringEnumConverter());
            JsonSerializerSettings.Converters.Add(new IsoDateTimeConverter());
        }

        public static Record FromText(string text)
        {
            if (string.IsNullOrEmpty(text))
                throw new ArgumentException("Input cant be empty" + 'N');

            // WebsiteRecord is tried before UriRecord because an http URL also passes the broader
            // URI check; text matching neither falls back to TextRecord.
            if (WebsiteRecord.IsValid(text))
                return new WebsiteRecord(text);

            if (UriRecord.IsValid(text))
                return new UriRecord(text);

            return new TextRecord(text);
        }
        #endregion

        #region Virtual Methods
        public virtual string AsText()
        {
            return ToString();
        }
        #endregion

        #region Static Methods
        public static T FromJson<T>(string json) where T : Record
        {
            // Null, empty or whitespace JSON yields null instead of throwing.
            if (string.IsNullOrWhiteSpace(json))
                return default(T);

            return JsonConvert.DeserializeObject<T>(json, JsonSerializerSettings);
        }
        #endregion
    }
}
