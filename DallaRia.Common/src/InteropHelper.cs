/*
 * Loads a native library that is bundled as an embedded resource. The resource bytes are written
 * to a hidden file on disk, and that file is loaded through the kernel32 LoadLibrary call. The
 * returned handle is later passed to FreeLibrary. Any existing file at the target path is deleted
 * before writing.
 */
using DallaRia.Common.Errors;
using DallaRia.Common.Properties;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace DallaRia.Common
{
	public static class InteropHelper
	{
		#region Prototypes

		/// <summary>
		/// Say what??
		/// http://stackoverflow.com/questions/16050369/dll-not-found-even-after-using-loadlibrary
		/// http://stackoverflow.com/questions/2618062/write-unmanaged-dll-to-memory-stream
		/// http://stackoverflow.com/questions/10717858/is-there-a-way-to-put-spoco-in-the-win32-resources-section
		/// </summary>
		[DllImport("kernel32", EntryPoint = "LoadLibrary", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern IntPtr LoadLibrary(string lpFileName);

		[DllImport("kernel32", EntryPoint = "FreeLibrary", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern IntPtr NativeFreeLibrary(IntPtr hModule);

		#endregion Prototypes


		#region Methods
		public static IntPtr LoadLibraryFromResource(Assembly ass, string resourceName, string fileName)
		{
			FileHelper.ForceDeleteFile(fileName);

			byte[] data = null;

			// Manifest resource names carry the assembly's simple name as a prefix, so assembly
			// "Tools" with resource "native.dll" looks up "Tools.native.dll".
			string fullResourceName = string.Format("{0}.{1}", ass.GetName().Name, resourceName);

			using (Stream stream = ass.GetManifestResourceStream(fullResourceName))
			{
				if (stream == null)
				{
					throw new AppException(Severity.Error, Resources.INTEROP_ERROR_LOADING_LIBRARY, string.Format(Resources.INTEROP_RESOURCE_NOT_NULL, fullResourceName));
				}

				data = new byte[stream.Length];

				stream.Read(data, 0, data.Length);
			}

			File.WriteAllBytes(fileName, data);

			File.SetAttributes(fileName, FileAttributes.Hidden);

			var handle = LoadLibrary(fileName);

			// LoadLibrary reports failure with a zero handle.
			if (handle == IntPtr.Zero)
			{
				throw new InvalidOperationException(string.Format(Resources.INTEROP_UNABLE_LOAD_LIBRARY, fileName));
			}

			return handle;
		}


		public static void FreeLibrary(IntPtr handle)
		{
			// FreeLibrary is called up to five times, and each call drops one load reference. The
			// loop stops at the first zero return, which signals failure.
			for (int i = 0; i < 0x5; i++)
			{
				IntPtr ret = NativeFreeLibrary(handle);

				if (ret == IntPtr.Zero)
				{
					break;
				}
			}
		}
		#endregion Methods
	}
}
