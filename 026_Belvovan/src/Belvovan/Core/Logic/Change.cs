/*
 * Holds a new and old GUID pair with a name and new and old URL headings, whose strings start
 * empty rather than null.
 */
using System;

namespace Belvovan.Core.Logic
{
	public class Change
	{
		public Guid NewGuid;
		public Guid OldGuid;
		public string Name;
		public string NewUrlHeading;
		public string OldUrlHeading;
		
		public Change( Guid NewGuid, Guid OldGuid )
		{
			this.NewGuid = NewGuid;
			this.OldGuid = OldGuid;

			this.Name = String.Empty;
			this.NewUrlHeading = String.Empty;
			this.OldUrlHeading = String.Empty;
		}
	}
}
