using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace DallaRia.Common.Globalization
{
    /// <summary>Text description that supports multilanguage.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        #region · Fields ·

        private string name;
        private Type resourceType;

        #endregion

        #region · Constructors ·

        /// <summary>Initializes a new description attribute with resource type and resource name.</summary>
        /// <param name="name">Resource name.</param>
        /// <param name="resourceType">Resource type.</param>
        public LocalizedDescriptionAttribute(string name, Type resourceType)
        {
            this.Name = name;
            this.ResourceType = resourceType;
        }

        #endregion

        #region · Properties ·

        /// <summary>Localized description.</summary>
        public override string Description
        {
            get
            {
                // Generated resource classes usually expose their strings as internal static
                // properties, so non-public members are searched too. If no property matches, Name
                // itself is returned.
                PropertyInfo propInfo = this.ResourceType.GetProperty(this.Name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                // A resource that isn't a string yields null here, not Name.
                return propInfo != null ? propInfo.GetValue(null, null) as string : this.Name;
            }
        }

        /// <summary>Name of the resource, which will be retrieved from the resource.</summary>
        public string Name
        {
            get { return this.name; }
            private set { this.name = value; }
        }

        /// <summary>Type of the resource.</summary>
        public Type ResourceType
        {
            get { return this.resourceType; }
            private set { this.resourceType = value; }
        }

        /// <summary>Localized description in neutral language.</summary>
        public string NeutralLanguageDescription
        {
            get
            {
                // Reads the static ResourceManager property of the resource type, so
                // culture-specific lookups go through the same resources as Description.
                ResourceManager rm = ResourceType.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    .GetValue(null, null) as ResourceManager;
                string culture = AssemblyHelper.GetNeutralResourcesLanguage(null);
                // With no neutral language found, Name is returned, the same fallback as
                // Description.
                return culture != null ? rm.GetString(this.Name, new CultureInfo(culture)) : this.Name;
            }
        }

        #endregion
    }
}
