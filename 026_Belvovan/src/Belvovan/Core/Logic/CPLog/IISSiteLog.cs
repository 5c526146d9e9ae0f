/*
 * One entry of a site's log directory: its name and full path.
 */
using System;

namespace Belvovan.Core.Logic.CPLog
{
	public class IISSiteLog
	{
		public String LogName { get; set; }
		public String LogValue { get; set; }
	}
}
