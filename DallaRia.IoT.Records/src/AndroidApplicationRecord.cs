namespace DallaRia.IoT.Records
{
	public class AndroidApplicationRecord : Record
	{
		/// <summary>
		/// Ends with the id query key, so the package name is appended directly as its value.
		/// </summary>
		const string androidAppBaseUrl = "http://play.google.com/store/apps/details?id=";

		string package;

		/// <summary>
		/// Gets or sets the android package of this app.
		/// </summary>
		/// <value>The android package as a string.</value>
		public string Package
		{
			get { return package; }
			set { package = value; }
		}

		/// <summary>
		/// Gets the android app store, market url of this app.
		/// </summary>
		/// <value>The Android market URL.</value>
		public string StoreUrl
		{
			get
			{
				// Appended unescaped; a null package leaves only the base URL, and
				// "com.example.app" gives base plus "com.example.app".
				return $"{androidAppBaseUrl}{Package}";
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AndroidApplicationRecord"/> class.
		/// </summary>
		/// <param name="package">
		/// The android package name of this app, i.e.: org.geometerplus.zlibrary.ui.android.
		/// </param>
		public AndroidApplicationRecord(string package)
		{
			this.Package = package;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the record as a string.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the record as a string.</returns>
		public override string ToString()
		{
			return Package;
		}
	}
}
