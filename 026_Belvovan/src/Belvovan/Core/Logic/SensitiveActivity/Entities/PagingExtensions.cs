/*
 * Returns one zero-based page of a sequence: pageIndex 2 with pageSize 10 skips 20 items and
 * yields the next 10.
 */
using System.Collections.Generic;
using System.Linq;

namespace Belvovan.Core.Logic.SensitiveActivity.Entities
{
	public static class PagingExtensions
	{
		public static IEnumerable<TSource> Page<TSource>(this IEnumerable<TSource> source, int pageIndex, int pageSize)
		{
			return source.Skip(pageIndex * pageSize).Take(pageSize);
		}
	}
}
