// A stand-in for the Umbraco CMS host, which no registry serves here: the members the plug-ins
// call, keeping content in memory.
using System;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Web;

namespace Umbraco.Web
{
	public class UmbracoContext
	{
		public static UmbracoContext Current { get; set; }

		public ApplicationContext Application { get; set; }
	}
}

namespace umbraco.presentation.webservices
{
	public class nodeSorter
	{
		/// <summary>
		/// Gives the parent's children the order of the comma-separated ids, through the content
		/// service that UmbracoContext.Current holds.
		/// </summary>
		public void UpdateSortOrder(int parentId, string sortOrder)
		{
			var contentService = UmbracoContext.Current.Application.Services.ContentService;
			var ids = sortOrder.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < ids.Length; i++)
			{
				var content = (Content)contentService.GetById(int.Parse(ids[i]));
				if (content != null && content.ParentId == parentId)
				{
					content.SortOrder = i;
				}
			}
		}
	}
}
