namespace Brabefen.Cloud.Core.Server.Interfaces.Compute
{
	/// <summary>
	/// Notifies when a milestone with a certain name has been started
	/// </summary>
	/// <param name="milestone">Name of the milestone that was started</param>
	public delegate void MilestoneStartedHandler(string milestone);
}
