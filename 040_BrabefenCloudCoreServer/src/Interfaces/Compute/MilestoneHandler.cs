namespace Brabefen.Cloud.Core.Server.Interfaces.Compute
{
	/// <summary>
	/// Notifies when a milestone with a certain name has been reached
	/// </summary>
	/// <param name="milestone">Name of the milestone</param>
	/// <returns>True if the milestone should be continued, false it it should stop</returns>
	public delegate bool MilestoneHandler(string milestone);
}
