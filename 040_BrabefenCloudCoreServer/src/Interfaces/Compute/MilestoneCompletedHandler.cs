namespace Brabefen.Cloud.Core.Server.Interfaces.Compute
{
	/// <summary>
	/// Notifies when a milestone with a certain name has been completed
	/// </summary>
	/// <param name="milestone">Name of the milestone that was completed</param>
	public delegate void MilestoneCompletedHandler(string milestone);
}
