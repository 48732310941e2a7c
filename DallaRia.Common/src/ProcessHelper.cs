using DallaRia.Common.Errors;
using DallaRia.Common.Properties;
using System;
using System.ServiceProcess;

namespace DallaRia.Common
{
	public static class ProcessHelper
	{
		/// <summary>
		/// Stops the named Windows service and waits for it to stop. Any failure, such as a machine
		/// without the Windows service manager, is raised as an AppException of the given severity.
		/// </summary>
		public static void StopService(string name, Severity severity)
		{
			try
			{
				using (var service = new ServiceController(name))
				{
					if (service.Status == ServiceControllerStatus.Stopped)
						return;

					service.Stop();
					service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
				}
			}
			catch (Exception ex)
			{
				throw new AppException(severity, string.Format(Resources.WINDOWSSERVICE_ERROR_CAPTION_FORMAT, name),
					string.Format(Resources.WINDOWSSERVICE_ERROR_MESSAGE_FORMAT, name, ex.Message), ex);
			}
		}
	}//ProcessHelper
}//DallaRia.Common
