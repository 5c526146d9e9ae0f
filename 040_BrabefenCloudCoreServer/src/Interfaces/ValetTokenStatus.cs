namespace Brabefen.Cloud.Core.Server.Interfaces
{
	/// <summary>
	/// The supported Statuses a valet token can have
	/// An enumeration of possible orcheckstration (valet) services tokens
	/// </summary>
    public enum ValetTokenStatus
    {
		/// <summary>
		/// Status is not set
		/// </summary>
		Unknown,
		/// <summary>
		/// Token is currently available and can be started - or is already running
		/// </summary>
		Available = 1,
		/// <summary>
		/// There are communication errors with this valet token
		/// </summary>
		Error = 4,
		/// <summary>
		/// The token has been unassigned indefinitely by the orchestration service.
		/// </summary>
        Revoked = 5,

		/// <summary>
		/// The token has been unassigned by the client 
		/// </summary>
        Expired = 6
	}
}
