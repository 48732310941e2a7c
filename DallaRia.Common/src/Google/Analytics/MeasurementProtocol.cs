/*
 * Builds Google Analytics Measurement Protocol (v1) hits and sends each one as an HTTP GET to the
 * collect endpoint. The public Track methods check their arguments and put hit-specific key/value
 * pairs in a list. They then pass the list to the private Track method. That method prefixes the
 * common parameters, appends session control and a random cache-buster, merges duplicate keys,
 * escapes the values and sends the request. The tracking and client ids are fixed at construction,
 * while the app name, version and screen size can be changed between hits and are read on every
 * send. The Async variants run the synchronous ones on a thread-pool task, so instance state may
 * be read from another thread.
 */
namespace DallaRia.Common.Google.Analytics
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Net;

	public sealed class MeasurementProtocol
	{
		#region Fields
		/// <summary>
		/// Random.Shared is thread-safe, so hits sent at the same time from background tasks can
		/// all draw cache-buster values from it.
		/// </summary>
		private static readonly Random random = Random.Shared;

		private string trackingId;
		/// <summary>
		/// When this is Guid.Empty, Track leaves out the cid parameter.
		/// </summary>
		private Guid clientId;

		private string appName;
		private Version appVersion;

		/// <summary>
		/// The sr parameter is sent only when both width and height are non-null.
		/// </summary>
		private int? screenWidth;
		private int? screenHeight;
		#endregion

		#region Constructors
		/// <summary>
		/// Runs once, before the first instance or static member is used; if it throws, every later
		/// use of the type fails with TypeInitializationException.
		/// </summary>
		static MeasurementProtocol()
		{
			Helper.ValidateLicense();
		}

		/// <summary>
		/// A null or empty trackingId throws; clientId may be Guid.Empty.
		/// </summary>
		public MeasurementProtocol(string trackingId, Guid clientId)
		{
			if (string.IsNullOrEmpty(trackingId))
			{
				throw new ArgumentNullException(Strings.ExceptionTrackingId);
			}
			this.TrackingId = trackingId;
			this.ClientId = clientId;
		}
		#endregion

		#region Enums
		/// <summary>
		/// Track maps this to the sc parameter: Start adds "sc=start", End adds "sc=end" and None
		/// adds nothing.
		/// </summary>
		public enum SessionStatus
		{
			None,

			Start,

			End
		}
		#endregion

		#region Properties
		public string TrackingId
		{
			get { return this.trackingId; }

			private set { this.trackingId = value; }
		}

		public Guid ClientId
		{
			get { return this.clientId; }

			private set { this.clientId = value; }
		}

		public string AppName
		{
			get { return this.appName; }
			set { this.appName = value; }
		}

		public Version AppVersion
		{
			get { return this.appVersion; }
			set { this.appVersion = value; }
		}

		public int? ScreenWidth
		{
			get { return this.screenWidth; }
			set { this.screenWidth = value; }
		}

		public int? ScreenHeight
		{
			get { return this.screenHeight; }
			set { this.screenHeight = value; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Returns as soon as the task is queued, so argument exceptions thrown by TrackEvent are
		/// raised inside the task and never reach this caller.
		/// </summary>
		public void TrackEventAsync(string contentDescription, string eventCategory, string eventAction, string eventLabel = null, int? eventValue = null, bool interactive = true, SessionStatus sessionStatus = SessionStatus.None)
		{
			System.Threading.Tasks.Task.Factory.StartNew(
				() =>
					this.TrackEvent(
						contentDescription,
						eventCategory,
						eventAction,
						eventLabel,
						eventValue,
						interactive,
						sessionStatus));
		}

		public void TrackEvent(
			string contentDescription,
			string eventCategory,
			string eventAction,
			string eventLabel = null,
			int? eventValue = null,
			bool interactive = true,
			SessionStatus sessionStatus = SessionStatus.None)
		{
			if (string.IsNullOrEmpty(contentDescription))
			{
				throw new ArgumentNullException(Strings.ExceptionContentDescription);
			}
			else if (string.IsNullOrEmpty(eventCategory))
			{
				throw new ArgumentNullException(Strings.ExceptionEventCategory);
			}
			else if (string.IsNullOrEmpty(eventAction))
			{
				throw new ArgumentNullException(Strings.ExceptionEventAction);
			}

			// These hit-specific pairs end up after the common parameters in the final query.
			List<KeyValuePair<string, string>> args = new List<KeyValuePair<string, string>>();
			args.Add(new KeyValuePair<string, string>("t", "event"));
			args.Add(new KeyValuePair<string, string>("cd", contentDescription));
			args.Add(new KeyValuePair<string, string>("ec", eventCategory));
			args.Add(new KeyValuePair<string, string>("ea", eventAction));
			if (!string.IsNullOrEmpty(eventLabel))
			{
				args.Add(new KeyValuePair<string, string>("el", eventLabel));
			}
			if (eventValue.HasValue)
			{
				args.Add(new KeyValuePair<string, string>("ev", eventValue.Value.ToString()));
			}
			if (!interactive)
			{
				// ni=1 marks the event as a non-interaction hit.
				args.Add(new KeyValuePair<string, string>("ni", "1"));
			}
			this.Track(args, sessionStatus);
		}

		public void TrackScreenAsync(string contentDescription, bool interactive = true, SessionStatus sessionStatus = SessionStatus.None)
		{
			System.Threading.Tasks.Task.Factory.StartNew(() => this.TrackScreen(contentDescription, interactive, sessionStatus));
		}

		public void TrackScreen(string contentDescription, bool interactive = true, SessionStatus sessionStatus = SessionStatus.None)
		{
			if (string.IsNullOrEmpty(contentDescription))
			{
				throw new ArgumentNullException(Strings.ExceptionContentDescription);
			}

			List<KeyValuePair<string, string>> args = new List<KeyValuePair<string, string>>();
			args.Add(new KeyValuePair<string, string>("t", "appview"));
			args.Add(new KeyValuePair<string, string>("cd", contentDescription));
			if (!interactive)
			{
				args.Add(new KeyValuePair<string, string>("ni", "1"));
			}
			this.Track(args, sessionStatus);
		}

		public void TrackExceptionAsync(string contentDescription, Errors.AppException appException)
		{
			System.Threading.Tasks.Task.Factory.StartNew(() => this.TrackException(contentDescription, appException));
		}

		/// <summary>
		/// The null check has to come first because reading Severity needs an instance; only Crash
		/// severity is reported as fatal.
		/// </summary>
		public void TrackException(string contentDescription, Errors.AppException appException)
		{
			if (appException == null)
			{
				throw new ArgumentNullException(Strings.ExceptionAppException);
			}
			this.TrackException(contentDescription, appException, appException.Severity == Errors.Severity.Crash);
		}

		public void TrackExceptionAsync(string contentDescription, Exception exception, bool fatal = false)
		{
			System.Threading.Tasks.Task.Factory.StartNew(() => this.TrackException(contentDescription, exception, fatal));
		}

		public void TrackException(string contentDescription, Exception ex, bool fatal = false)
		{
			if (string.IsNullOrEmpty(contentDescription))
			{
				throw new ArgumentNullException(Strings.ExceptionContentDescription);
			}
			else if (ex == null)
			{
				throw new ArgumentNullException(Strings.ExceptionEventException);
			}

			List<KeyValuePair<string, string>> args = new List<KeyValuePair<string, string>>();
			args.Add(new KeyValuePair<string, string>("t", "exception"));
			args.Add(new KeyValuePair<string, string>("cd", contentDescription));
			// The whole ToString text, including type, message and stack trace, is sent escaped in
			// the query string.
			args.Add(new KeyValuePair<string, string>("exd", ex.ToString()));
			if (fatal)
			{
				args.Add(new KeyValuePair<string, string>("exf", "1"));
			}
			this.Track(args, SessionStatus.None);
		}

		/// <summary>
		/// Adds to the caller's list in place, so the session pair follows the hit-specific pairs.
		/// </summary>
		private void BuildSessionString(List<KeyValuePair<string, string>> args, SessionStatus sessionStatus)
		{
			switch (sessionStatus)
			{
				case SessionStatus.Start:
					args.Add(new KeyValuePair<string, string>("sc", "start"));
					break;

				case SessionStatus.End:
					args.Add(new KeyValuePair<string, string>("sc", "end"));
					break;
			}
		}

		/// <summary>
		/// Returns the response body, or null when the request fails and ignoreErrors is true;
		/// every caller here uses the default, so network and HTTP failures are silent.
		/// </summary>
		private string Track(List<KeyValuePair<string, string>> eventArgs, SessionStatus sessionStatus, bool ignoreErrors = true)
		{
			List<KeyValuePair<string, string>> commonArgs = new List<KeyValuePair<string, string>>();
			commonArgs.Add(new KeyValuePair<string, string>("v", "1"));
			commonArgs.Add(new KeyValuePair<string, string>("tid", this.TrackingId));
			if (this.ClientId != Guid.Empty)
			{
				commonArgs.Add(new KeyValuePair<string, string>("cid", this.ClientId.ToString()));
			}
			commonArgs.Add(new KeyValuePair<string, string>("ds", "app"));

			if (!string.IsNullOrEmpty(this.appName))
			{
				commonArgs.Add(new KeyValuePair<string, string>("an", this.appName));
			}
			if (this.appVersion != null)
			{
				commonArgs.Add(new KeyValuePair<string, string>("av", AssemblyHelper.GetVersionString(this.appVersion)));
			}
			// For example, a current culture of "en-US" gives ul=en-us.
			commonArgs.Add(new KeyValuePair<string, string>("ul", CultureInfo.CurrentCulture.Name.ToLowerInvariant()));
			if (this.screenWidth != null && this.screenHeight != null)
			{
				// For example, width 1920 and height 1080 give sr=1920x1080.
				commonArgs.Add(new KeyValuePair<string, string>("sr", string.Format("{0}x{1}", this.screenWidth, this.screenHeight)));
			}
			this.BuildSessionString(eventArgs, sessionStatus);
			commonArgs.AddRange(eventArgs);

			// A random non-negative integer sent as z, so otherwise identical hits get different
			// URLs.
			commonArgs.Add(new KeyValuePair<string, string>("z", random.Next().ToString(CultureInfo.InvariantCulture)));

			// GroupBy keeps the order in which keys first appear and joins the values of a
			// repeated key with no separator, so two "cd" entries "a" and "b" become "cd=ab". Only
			// values are escaped: "my app" becomes "my%20app", while keys are used as written.
			string data = string.Join("&", commonArgs.GroupBy(e => e.Key).Select(e => new { Key = e.Key, Value = string.Join("", e.Select(e1 => e1.Value))}).Select(e => e.Key + "=" + Uri.EscapeDataString(e.Value)));

			string result = null;
			HttpWebRequest request = null;
			try
			{
				// The hit goes in the query of a GET request rather than in a POST body.
				UriBuilder uriBuilder = new UriBuilder("https://www.google-analytics.com/collect") { Query = data };

				// Append current UTC to make each request unique
				uriBuilder.Fragment = DateTime.UtcNow.ToString("o");

				request = (HttpWebRequest)WebRequest.Create(uriBuilder.Uri);
				request.Method = "GET";
				request.UserAgent = string.Format("Mozilla/5.0 (MSIE 9.0; Windows NT {0}; Trident/5.0)", Environment.OSVersion);
				// GetResponse throws a WebException for failed connections and non-success status
				// codes; the catch below handles it.
				using (var response = (HttpWebResponse)request.GetResponse())
				{
					using (var reader = new StreamReader(response.GetResponseStream()))
					{
						result = reader.ReadToEnd();
					}
				}
			}
			catch (Exception)
			{
				// The bare throw rethrows with the original stack trace when the caller asks to
				// see errors.
				if (!ignoreErrors)
				{
					throw;
				}
			}
			return result;
		}
		#endregion
	}
}
