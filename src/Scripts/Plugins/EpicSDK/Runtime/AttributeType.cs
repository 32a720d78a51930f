namespace Epic.OnlineServices
{
	/// <summary>
	/// The type of data stored in a attribute
	/// </summary>
	public enum AttributeType
	{
		/// <summary>
		/// The attribute is of type bool
		/// </summary>
		Boolean = 0,
		/// <summary>
		/// The attribute is of type Int64
		/// </summary>
		Int64 = 1,
		/// <summary>
		/// The attribute is of type double
		/// </summary>
		Double = 2,
		/// <summary>
		/// The attribute is of type string
		/// </summary>
		String = 3,
	}
}
