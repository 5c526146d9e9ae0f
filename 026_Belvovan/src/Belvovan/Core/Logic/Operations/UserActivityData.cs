/*
 * Adds up a user's hits and keeps only the latest last-accessed time it is given; an earlier or
 * equal time leaves it unchanged.
 */
using System;

namespace Belvovan.Core.Logic.Operations
{
	public class UserActivityData
	{
		private int _hits;

		private DateTime _lastAccessed;

		public int Hits => _hits;

		public DateTime LastAccessed => _lastAccessed;

		public void AdjustHits(int value)
		{
			_hits += value;
		}

		public void AdjustLastAccessed(DateTime value)
		{
			if (DateTime.Compare(value, _lastAccessed) > 0)
			{
				_lastAccessed = value;
			}
		}

		public UserActivityData(int initHits, DateTime initLastAccessed)
		{
			_hits = initHits;
			_lastAccessed = initLastAccessed;
		}
	}
}
