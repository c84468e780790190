namespace TordeRia.Identity
{
	/// <summary>
	/// An accessor for user information
	/// </summary>
	public interface IUserAccessor
	{
		/// <summary>
		/// Gets the user id
		/// </summary>
		string UserId { get; }

		/// <summary>
		/// Gets the id of the domain the user belongs to
		/// </summary>
		string DomainId { get; }
	}
}
