/*
 * Pairs a user name with how many documents that user accessed.
 */
namespace Belvovan.Core.Logic.SensitiveActivity.Entities
{
	public class SensitiveActivityByUser
	{
		public string UserName { get; set; }
		public int NumberDocsAccesed { get; set; }
	}
}
