using System;
using System.Reflection;
using System.Resources;

namespace DallaRia.Common
{
	public static class AssemblyHelper
	{
		public static string GetFullName(Assembly ass = null)
		{
			if (ass == null)
			{
				ass = Assembly.GetEntryAssembly();
			}

			return string.Format(@"{0} v{1}", GetTitle(ass), GetVersionString(ass));
		}


		public static Version GetAppVersion()
		{
			return Assembly.GetEntryAssembly().GetName().Version;
		}


		public static string GetVersionString(Assembly ass = null)
		{
			if (ass == null)
			{
				ass = Assembly.GetEntryAssembly();
			}

			return GetVersionString(ass.GetName().Version);
		}


		/// <summary>
		/// Version.ToString prints only the components the version defines, so a two-part version
		/// gives "1.2".
		/// </summary>
		public static string GetVersionString(Version version)
		{
			return version.ToString();
		}


		public static string GetTitle(Assembly ass = null)
		{
			if (ass == null)
			{
				ass = Assembly.GetEntryAssembly();
			}

			// GetCustomAttribute returns null when the attribute is absent, and that null is
			// passed on to the caller.
			AssemblyTitleAttribute result = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(ass, typeof(AssemblyTitleAttribute));

			if (result == null)
			{
				return null;
			}

			return result.Title;
		}


		public static string GetCompany(Assembly ass = null)
		{
			if (ass == null)
			{
				ass = Assembly.GetEntryAssembly();
			}

			AssemblyCompanyAttribute result = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(ass, typeof(AssemblyCompanyAttribute));

			if (result == null)
			{
				return null;
			}

			return result.Company;
		}


		public static string GetProduct(Assembly ass = null)
		{
			if (ass == null)
			{
				ass = Assembly.GetEntryAssembly();
			}

			AssemblyProductAttribute result = (AssemblyProductAttribute)Attribute.GetCustomAttribute(ass, typeof(AssemblyProductAttribute));

			if (result == null)
			{
				return null;
			}

			return result.Product;
		}


		public static string GetCopyright(Assembly ass = null)
		{
			if (ass == null)
			{ 
				ass = Assembly.GetEntryAssembly();
			}

			AssemblyCopyrightAttribute result = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(ass, typeof(AssemblyCopyrightAttribute));

			if (result == null)
			{
				return null;
			}

			return result.Copyright;
		}


		public static string GetNeutralResourcesLanguage(Assembly ass = null)
		{
			if (ass == null)
			{
				ass = Assembly.GetEntryAssembly();
			}

			NeutralResourcesLanguageAttribute result = (NeutralResourcesLanguageAttribute)Attribute.GetCustomAttribute(ass, typeof(NeutralResourcesLanguageAttribute));

			if (result == null)
			{
				return null;
			}

			return result.CultureName;
		}
	}//AssemblyHelper
}//DallaRia.Common
