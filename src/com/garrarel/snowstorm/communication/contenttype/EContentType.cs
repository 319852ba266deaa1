namespace com.garrarel.snowstorm.communication.contenttype
{
	/// <summary>
	/// Content types, with their HTTP header values.
	/// </summary>
	public sealed class EContentType
	{
		public static readonly EContentType UrlEncodedForm = new EContentType("application/x-www-form-urlencoded");

		public string HeaderRepresentation { get; private set; }

		private EContentType(string headerRepresentation)
		{
			this.HeaderRepresentation = headerRepresentation;
		}
	}
}
