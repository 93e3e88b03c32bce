/*
 * Orders content items by ascending Id, returning -1, 0 or 1 as Compare requires.
 */
using System.Collections.Generic;
using Umbraco.Core.Models;

namespace uTagsy.Web.Comparers
{
	public class IContentComparer : IComparer<IContent>
	{
		public int Compare(IContent x, IContent y)
		{
			if (x.Id < y.Id)
				return -1;

			return x.Id == y.Id ? 0 : 1;
		}
	}
}
