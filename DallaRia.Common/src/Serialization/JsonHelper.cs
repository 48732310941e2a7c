/*
 * Serializes objects to JSON and reads JSON back through Newtonsoft.Json. By default it drops null
 * values, writes enums as strings, handles byte arrays and dates through the listed converters,
 * and names properties in lowercase with underscores, sorted. The static constructor builds one
 * shared default settings object, and ToJson and both FromJson overloads fall back to it whenever
 * the caller passes null settings. Property names come from SortedContractResolver, which calls
 * ToJsonPropertyName and orders the result; that method keeps each conversion in a concurrent
 * dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;

namespace DallaRia.Common.Serialization
{
  /// <summary>
  /// Static helpers that write JSON with sorted, lowercase underscore property names and read it
  /// back, with caller-supplied settings or those same defaults.
  /// </summary>
  public static class JsonHelper
  {
    /// <summary>
    /// Runs once, on first use of the class; ValidateLicense runs before the defaults are built,
    /// and any exception it throws surfaces as a TypeInitializationException.
    /// </summary>
    static JsonHelper()
    {
      Helper.ValidateLicense();
      defaultJsonSerializerSettings = GetDefaultJsonSerializerSettings();
    }

    #region Public Methods

    /// <summary>
    /// Returns DefaultJsonSerializerSettings;
    /// </summary>
    /// <returns></returns>
    public static JsonSerializerSettings GetDefaultJsonSerializerSettings()
    {
      // A new instance is built on each call, so a caller may change the result without affecting
      // defaultJsonSerializerSettings.
      return new JsonSerializerSettings
        {
          NullValueHandling = NullValueHandling.Ignore,
          Converters =
            {
              new StringEnumConverter(),
              new ByteArrayConverter(),
              new IsoDateTimeConverter()
            },
          ContractResolver = new SortedContractResolver()
        };
    }

    /// <summary>
    /// Converts a c# member name to a standard Json member name
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public static string ToJsonPropertyName(string name)
    {
      if (string.IsNullOrEmpty(name))
      {
        return null;
      }
      // Cache off the results
      if (!jsonPropertyNames.ContainsKey(name))
      {
        string propName = "";
        // Inserts an underscore before every uppercase letter except the first, then lowercases
        // the whole string. For example, "UserId" becomes "User_Id" and then "user_id". Each
        // capital in a run is split, so "HTTPCode" gives "h_t_t_p_code".
        for (int i = 0; i < name.Length; i++)
        {
          char c = name[i];
          if (i != 0)
          {
            if (char.IsUpper(c))
            {
              propName += "_";
            }
          }
          propName += c.ToString();
        }
        // The check and the store are separate steps, so two threads may both convert the same
        // name; both then write the same string.
        jsonPropertyNames[name] = propName.ToLower();
      }
      return jsonPropertyNames[name];
    }

    public static string ToJson(object obj, bool pretty = false, JsonSerializerSettings jsonSerializerSettings = null)
    {
      var formatting = pretty ? Formatting.Indented : Formatting.None;
      // Null here means the shared defaults built in the static constructor.
      if (jsonSerializerSettings == null)
      {
        jsonSerializerSettings = defaultJsonSerializerSettings;
      }
      return StringHelper.TrimNull(JsonConvert.SerializeObject(obj, formatting, jsonSerializerSettings));
    }

    public static T FromJson<T>(string json, JsonSerializerSettings jsonSerializerSettings = null)
      where T : class
    {
      if (jsonSerializerSettings == null)
      {
        // Without settings, reading uses the same defaults that ToJson writes with.
        jsonSerializerSettings = defaultJsonSerializerSettings;
      }
      if (string.IsNullOrEmpty(json))
      {
        return null;
      }
      return JsonConvert.DeserializeObject<T>(json, jsonSerializerSettings);
    }

    /// <summary>
    /// Works like FromJson&lt;T&gt;, but for a runtime Type and without the class constraint.
    /// </summary>
    public static object FromJson(string json, Type type, JsonSerializerSettings jsonSerializerSettings = null)
    {
      if (string.IsNullOrEmpty(json))
      {
        return null;
      }
      return JsonConvert.DeserializeObject(json, type, jsonSerializerSettings ?? defaultJsonSerializerSettings);

    }

    #endregion

    #region Private Members

    /// <summary>
    /// Orders the properties by name and resolves their names with ToJsonPropertyName
    /// </summary>
    private class SortedContractResolver : DefaultContractResolver
    {
      protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
      {
        var list = base.CreateProperties(type, memberSerialization);
        // By this point base.CreateProperties has set PropertyName through ResolvePropertyName, so
        // the output is ordered by the underscore names, using the default string comparer.
        return list.OrderBy(p => p.PropertyName).ToList();
      }

      protected override string ResolvePropertyName(string propertyName)
      {
        return JsonHelper.ToJsonPropertyName(propertyName);
      }
    }

    #endregion

    #region Variables

    static readonly JsonSerializerSettings defaultJsonSerializerSettings;
    /// <summary>
    /// Maps C# member names to their JSON names; entries are never removed, so it grows with each
    /// distinct name.
    /// </summary>
    static ConcurrentDictionary<string, string> jsonPropertyNames = new ConcurrentDictionary<string, string>();

    #endregion
  }
}
