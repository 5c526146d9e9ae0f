namespace Brabefen.Cloud.Core.Server.Interfaces
{
	/// <summary>
	/// An enumeration of the possible directions of transfer
	/// </summary>
	public enum TransferDirection
	{
		/// <summary>
		/// The upload direction - LOCAL -> CLOUD
		/// </summary>
		Upload,
		/// <summary>
		/// The download direction - CLOUD -> LOCAL
		/// </summary>
		Download
	}
}
