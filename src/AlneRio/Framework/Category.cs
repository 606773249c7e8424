namespace AlneRio.Framework
{
	/// <summary>
	/// The kind of a trace line.
	/// </summary>
	public enum Category
	{
		Info,
		Output
	}
}
