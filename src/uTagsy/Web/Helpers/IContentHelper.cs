/*
 * Static helpers for reading, creating and reordering content. All methods except SortNodes take
 * the content service from UmbracoContext.Current, so that context must be set. Lookups either
 * climb the tree through ParentId until -1, the top level, or search downward level by level with
 * GetChildren. Creation runs from EnsureNodeExists through CreateContentNode and UpdateContentNode
 * to UpdateContentProperties, which sets the values and saves before any publish.
 */
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core.Models;
using Umbraco.Core.Services;
using Umbraco.Web;

namespace uTagsy.Web.Helpers
{
	public class IContentHelper
	{
		/// <summary>
		/// Sorts a copy, then sends the ids in order as one comma-separated list: items 12, 7 and
		/// 30 under IContentComparer become "7,12,30", with the trailing comma trimmed.
		/// </summary>
		public static void SortNodes(int parentId, IEnumerable<IContent> IContents, IComparer<IContent> comparer)
		{
			var standardNodes = IContents.ToList();
			standardNodes.Sort(comparer);
			var sorter = new umbraco.presentation.webservices.nodeSorter();
			string items = string.Empty;
			foreach (IContent node in standardNodes)
			{
				items += node.Id + ",";
			}
			sorter.UpdateSortOrder(parentId, items.TrimEnd(','));
		}

		/// <summary>
		/// Climbs to the nearest item of type rootAlias, counting the item itself, or to the
		/// top-level item if there is none. It then searches that item's descendants level by
		/// level, so the shallowest match wins, and returns null when nothing matches.
		/// </summary>
		public static IContent GetIContentByAlias(IContent current, string rootAlias, string alias)
		{
			IContentService contentService = UmbracoContext.Current.Application.Services.ContentService;
			IContent root = current;
			while (root.ContentType.Alias != rootAlias)
			{
				if (root.ParentId == -1)
				{
					break;
				}
				root = contentService.GetById(root.ParentId);
			}
			var queue = new Queue<IContent>();
			queue.Enqueue(root);
			foreach (IContent childDoc in contentService.GetChildren(root.Id))
			{
				if (childDoc.ContentType.Alias == alias)
				{
					return childDoc;
				}
				queue.Enqueue(childDoc);
			}
			while (queue.Count > 0)
			{
				IContent doc = queue.Dequeue();
				if (doc.ContentType.Alias == alias)
				{
					return doc;
				}
				foreach (IContent childDoc in contentService.GetChildren(doc.Id))
				{
					if (childDoc.ContentType.Alias == alias)
					{
						return childDoc;
					}
					queue.Enqueue(childDoc);
				}
			}
			return null;
		}

		public static string GetValueFromAncestor(IContent doc, string ancestorAlias, string propertyAlias)
		{
			IContentService contentService = UmbracoContext.Current.Application.Services.ContentService;
			// Climbs from the item itself to the nearest item of the alias; none is found past the top level.
			var ancestor = doc;
			while (ancestor != null && ancestor.ContentType.Alias != ancestorAlias)
			{
				ancestor = ancestor.ParentId == -1 ? null : contentService.GetById(ancestor.ParentId);
			}
			var value = ancestor == null ? null : ancestor.GetValue(propertyAlias);
			// Having no matching ancestor and having a null value both give an empty string.
			return value == null ? string.Empty : value.ToString();
		}

		public static IContent CreateContentNode(string nodeName, string nodeTypeAlias, Dictionary<string, object> properties, int parentId, bool publish)
		{
			IContentService contentService = UmbracoContext.Current.Application.Services.ContentService;
			IContent doc = contentService.CreateContent(nodeName, parentId, nodeTypeAlias);
			return UpdateContentNode(doc, properties, publish);
		}

		/// <summary>
		/// Properties are always saved; publishing happens only when publish is true, after that
		/// save.
		/// </summary>
		public static IContent UpdateContentNode(IContent doc, Dictionary<string, object> properties, bool publish)
		{
			IContentService contentService = UmbracoContext.Current.Application.Services.ContentService;
			doc = UpdateContentProperties(doc, properties);
			if (publish)
				contentService.SaveAndPublish(doc);

			return doc;
		}

		public static IContent UpdateContentProperties(IContent doc, Dictionary<string, object> properties)
		{
			IContentService contentService = UmbracoContext.Current.Application.Services.ContentService;
			foreach (string key in properties.Keys)
			{
				doc.SetValue(key, properties[key]);
			}
			// Saved as user 0 without raising save events.
			contentService.Save(doc, 0, false);

			return doc;
		}

		/// <summary>
		/// Creates an item under parentId with no property values only when doc is null; otherwise
		/// doc is returned unchanged.
		/// </summary>
		public static IContent EnsureNodeExists(int parentId, IContent doc, string alias, string name, bool publish)
		{
			if (doc == null)
			{
				return CreateContentNode(name, alias, new Dictionary<string, object>(), parentId, publish);
			}
			return doc;
		}
	}
}
