/*
 * Serializes objects to indented XML without a declaration and back, reusing one XmlSerializer per
 * type from a locked cache, and validates an XML string against an XSD string. ToXml and both
 * FromXml forms go through GetCachedSerializer, and a null object or a null or empty string gives
 * null. The validation overloads build on the one with the out list, which checks the root
 * namespace first and then collects every reported event; the other two turn a failed result into
 * an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace DallaRia.Common.Serialization
{
  public static class XmlHelper
  {
    private static Dictionary<Type, XmlSerializer> cachedSerializers = new Dictionary<Type, XmlSerializer>();
    private static object cachedSerializersLock = new object();

    private static XmlSerializer GetCachedSerializer(Type type)
    {
      XmlSerializer serializer = null;
      // The lock also covers construction, so concurrent first requests for a type wait instead of
      // each building a serializer.
      lock (cachedSerializersLock)
      {
        if (!cachedSerializers.TryGetValue(type, out serializer))
        {
          serializer = new XmlSerializer(type);
          cachedSerializers[type] = serializer;
        }
      }
      return serializer;
    }
    
    public static string ToXml(object obj)
    {
      if (obj == null)
      {
        return null;
      }
      var sw = new StringWriter();
      using (var writer = XmlWriter.Create(sw, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
      {
        // Uses the runtime type, so a derived instance serializes with its own members rather than
        // those of the declared type.
        GetCachedSerializer(obj.GetType()).Serialize(writer, obj);
        return sw.ToString();
      }
    }

    public static object FromXml(string xml, Type type)
    {
      if (string.IsNullOrEmpty(xml))
      {
        return null;
      }
      using (var sr = new StringReader(xml))
      {
        return GetCachedSerializer(type).Deserialize(sr);
      }
    }

    public static T FromXml<T>(string xml) where T : class
    {
      if (string.IsNullOrEmpty(xml))
      {
        return null;
      }
      using (var sr = new StringReader(xml))
      {
        // Returns null, instead of throwing, when the deserialized object is not a T.
        return GetCachedSerializer(typeof(T)).Deserialize(sr) as T;
      }
    }

    public static void ValidateXmlWithSchema1(string xml, string schema)
    {
      List<ValidationEventArgs> errors;
      // Throws the exception carried by the first recorded event whenever the list is non-empty,
      // even if that event is a warning.
      if (!ValidateXmlWithSchema(xml, schema, out errors) || errors.Count > 0)
      {
        throw errors[0].Exception;
      }
    }

    public static bool ValidateXmlWithSchema(string xml, string schema, out List<ValidationEventArgs> errors)
    {
      var schemaSet = new XmlSchemaSet();
      var validationErrors = new List<ValidationEventArgs>();
      using (var sr = new StringReader(schema))
      {
        var xmlSchema = XmlSchema.Read(XmlReader.Create(sr), null);
        schemaSet.Add(xmlSchema);
        // A schema without a targetNamespace matches a root element in no namespace ("").
        string schemaNs = xmlSchema.TargetNamespace ?? string.Empty;
        XDocument xdoc = XDocument.Parse(xml);
        string xmlNs = xdoc.Root.Name.NamespaceName;
        // A mismatch throws ArgumentException before any validation. For example, a schema
        // targetNamespace of urn:a and a root in urn:b will throw. The message names the xml
        // namespace first and the schema namespace second.
        if (!xmlNs.Equals(schemaNs))
        {
          throw new System.ArgumentException(string.Format("Xml namespace {1} does not match schema namespace {0}", schemaNs, xmlNs));
        }
        // Passing a handler makes Validate add each reported error and warning to the list instead
        // of throwing, so all of them are collected.
        xdoc.Validate(schemaSet, (sender, e) => validationErrors.Add(e));
      }
      errors = validationErrors;
      // Warnings count too, so any recorded event makes the result false.
      return errors.Count == 0;
    }

    public static void ValidateXmlWithSchema(string xml, string schema)
    {
      List<ValidationEventArgs> errors;
      if (!ValidateXmlWithSchema(xml, schema, out errors))
      {
        string message = "";
        // Events are split by severity so the message lists errors first and then warnings, with a
        // blank line between them when both exist; a failure with only warnings produces only the
        // WARNING section.
        var errorEvents = errors.Where(e => e.Severity == XmlSeverityType.Error).ToList();
        var warningEvents = errors.Where(e => e.Severity == XmlSeverityType.Warning).ToList();
        if (errorEvents.Count > 0)
        {
          message += "ERROR: The following conditions make the theme invalid and are NOT recoverable" + System.Environment.NewLine;
          errorEvents.ForEach(e => message += e.Message + System.Environment.NewLine);
        }
        if (warningEvents.Count > 0)
        {
          if (!string.IsNullOrWhiteSpace(message))
          {
            message += System.Environment.NewLine;
          }
          message += "WARNING: These warnings might indicate the reason for invalid xml" + System.Environment.NewLine;
          warningEvents.ForEach(e => message += e.Message + System.Environment.NewLine);
        }
        throw new ArgumentException(message);
      }
    }
  }
}
