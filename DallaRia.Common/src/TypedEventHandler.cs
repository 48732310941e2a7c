namespace DallaRia.Common
{
	/// <summary>
	/// An event handler whose sender is typed, so handlers need no cast.
	/// </summary>
	public delegate void TypedEventHandler<TSender, TArgs>(TSender sender, TArgs args);
}
