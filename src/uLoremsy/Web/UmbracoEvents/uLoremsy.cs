/*
 * Fills empty properties of newly created content with defaults read from an XML config file each
 * time the content service raises its Created event. The handler reads and parses the config on
 * every event. It picks the enabled tree whose nodeName is "*", then the enabled tree whose
 * nodeName equals the name of the new item's top-level ancestor, and passes each to ProcessTree.
 * Within a tree, the enabled documentType "*" block is applied before any blocks that list the
 * item's type alias. SetPreValues writes only properties that are still null or empty, so blocks
 * applied earlier win for a shared alias. Placeholders such as "Document.Name" or
 * "Document.Parent.…" are resolved by GetFromStandardValues before writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Web;
using Umbraco.Core;
using Umbraco.Core.Events;
using Umbraco.Core.Services;
using Umbraco.Core.Models;

namespace uLoremsy.Web.UmbracoEvents
{
	public class uLoremsy : ApplicationEventHandler
	{
		/// <summary>
		/// Application-relative path, turned into a disk path with Server.MapPath on each Created
		/// event.
		/// </summary>
		protected const string configFile = "~/config/uLoremsy.config";

		protected override void ApplicationInitialized(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext)
		{
			base.ApplicationInitialized(umbracoApplication, applicationContext);
			// Created is a static event, so subscribing once at initialization keeps the handler
			// attached for the application's lifetime.
			ContentService.Created += ContentService_Created;
		}

		private void ContentService_Created(IContentService sender, NewEventArgs<IContent> e)
		{
			// Needs a current HTTP request to map the path; the file is read again for every new
			// item, so edits to the config apply without a restart.
			string trees = File.ReadAllText(HttpContext.Current.Server.MapPath(configFile));

			XDocument loremsy = XDocument.Parse(trees);
			var treesXml = loremsy.Descendants("tree");
			// SingleOrDefault gives null when no enabled wildcard tree exists and throws when more
			// than one does.
			XElement treeWildcardXml = GetuLoremsyTreeWildcard(treesXml);
			if (treeWildcardXml != null)
			{
				ProcessTree(sender, e.Entity, treeWildcardXml);
			}
			// The wildcard tree runs first, and values only go into empty properties, so for the
			// same property its value takes precedence over the tree matched by root name.
			XElement treeXml = GetuLoremsyTreeXElem(sender, e.Entity, treesXml);
			if (treeXml != null)
			{
				ProcessTree(sender, e.Entity, treeXml);
			}
		}
		public void OnApplicationStarting(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext)
		{
		}

		public void OnApplicationStarted(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext)
		{
		}



		/// <summary>
		/// Returns the same document it was given; every SetPreValues call saves it, so a tree with
		/// a wildcard block and two matching type blocks saves it three times.
		/// </summary>
		private IContent ProcessTree(IContentService contentService, IContent document, XElement treeXml)
		{
			//check for documentType="*", if not page types explicitly defined 
			XElement docTypeWildcardXml = GetuLoremsyDocTypeWildcard(treeXml);
			if (docTypeWildcardXml != null)
			{
				// Only property elements whose enabled attribute is exactly "true"
				// (case-sensitive) are applied.
				IEnumerable<XElement> docPropsXml = docTypeWildcardXml.Descendants("property").Where(x => x.Attribute("enabled").Value == "true");
				SetPreValues(contentService, document, docPropsXml);
			}

			IEnumerable<XElement> docTypeSpecificXml = GetuLoremsyDoctypeDefsXElem(document, treeXml);
			foreach(var docTypeSpecificXmlItem in docTypeSpecificXml)
			{
				var docPropsXml = docTypeSpecificXmlItem.Descendants("property").Where(x => x.Attribute("enabled").Value == "true");
				SetPreValues(contentService, document, docPropsXml);
			}

			return document;
		}

		private IContent SetPreValues(IContentService contentService, IContent document, IEnumerable<XElement> propertiesXml)
		{
			foreach (var propXml in propertiesXml)
			{
				//get the field type from the field alias
				string propAlias = propXml.Attribute("alias").Value;
				var xmlValue = propXml.Value.Trim();
				// Resolved even when the property is missing or already filled; the result is used
				// only when the property is null or empty.
				xmlValue = GetFromStandardValues(contentService, document, xmlValue);
				if (!document.HasProperty(propAlias))
				{
					continue;
				}
				// Existing content is kept: "0" or whitespace counts as set, and only null or a
				// value whose ToString is "" gets replaced.
				if (document.GetValue(propAlias) == null || document.GetValue(propAlias).ToString()==string.Empty)
				{
					document.SetValue(propAlias, xmlValue);
				}
			}
			// Saves even when no property was changed.
			contentService.Save(document);
			return document;
		}

		/// <summary>
		/// Unrecognised values pass through unchanged, so literal text is stored as written; the
		/// date placeholders are formatted with DateTime.ToString under the current culture.
		/// </summary>
		private string GetFromStandardValues(IContentService contentService, IContent document, string xmlValue)
		{
			//defaults
			string value = xmlValue;
			switch (xmlValue)
			{
				case "DateTime.Now":
					value = DateTime.Now.ToString();
					break;
				case "DateTime.UtcNow":
					value = DateTime.UtcNow.ToString();
					break;
				case "Document.Id":
					value = document.Id.ToString();
					break;
				case "Document.DateCreated":
					value = document.CreateDate.ToString();
					break;
				case "Document.DateUpdated":
					value = document.UpdateDate.ToString();
					break;
				case "Document.Name":
					value = document.Name;
					break;
				case "Document.NodeTypeAlias":
					value = document.ContentType.Alias;
					break;
				default:
					break;

			}
			//now the super flexible, recursive parent setting, great for setting defaults based upon nesting
			if (xmlValue.StartsWith("Document.Properties."))
			{
				var documentValue = xmlValue.Replace("Document.Properties.", string.Empty);
				if (!document.HasProperty(documentValue))
				{
					return string.Empty;
				}
				var propertyValue = document.GetValue(documentValue);
				value = propertyValue == null ? string.Empty : propertyValue.ToString();
			}
			else if (xmlValue.StartsWith("Document.Parent."))
			{
				// Each "Document.Parent." prefix climbs one level, so
				// "Document.Parent.Parent.Name" resolves the grandparent's name through two
				// recursive calls; past the top level it yields an empty string.
				var parentDocument = contentService.GetById(document.ParentId);
				value = parentDocument == null ? string.Empty : GetFromStandardValues(contentService, parentDocument,
					xmlValue.Replace("Document.Parent", "Document"));

			}

			return value;
		}

		/// <summary>
		/// nodeTypeAlias holds a comma-separated list: "home, textPage" splits into "home" and
		/// "textPage", and a block matches when the item's type alias equals one of them exactly;
		/// every matching enabled block is returned.
		/// </summary>
		private IEnumerable<XElement> GetuLoremsyDoctypeDefsXElem(IContent document, XElement tree)
		{
			var xmlElements = tree.Descendants("documentType")
				.Where(x => x.Attribute("nodeTypeAlias").Value.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
					.Select(s => s.Trim()).Contains(document.ContentType.Alias))
				.Where(x => x.Attribute("enabled").Value == "true");
			return xmlElements;
		}

		/// <summary>
		/// At most one enabled "*" block per tree; two make SingleOrDefault throw.
		/// </summary>
		private XElement GetuLoremsyDocTypeWildcard(XElement tree)
		{
			return
				tree.Descendants("documentType")
					.Where(x => x.Attribute("nodeTypeAlias").Value == "*")
					.SingleOrDefault(x => x.Attribute("enabled").Value == "true");
		}

		/// <summary>
		/// Get a matching xml tree element for an IContent Document
		/// </summary>
		/// <param name="contentService">the current iContent service container</param>
		/// <param name="document">document to generate faker content for</param>
		/// <param name="trees">the configured tree elements</param>
		/// <returns></returns>
		private XElement GetuLoremsyTreeXElem(IContentService contentService, IContent document, IEnumerable<XElement> trees)
		{
			// Compares each tree's nodeName with the name of the item's top-level ancestor, which
			// is the item itself when it is top-level.
			var matchingTrees = trees.Where(x => x.Attribute("nodeName").Value == GetRoot(contentService, document).Name);
			//if > 1 can't distinguish between them, INVALID Config from User if THROW
			// User can switch between wildcard config and specific
			var tree = matchingTrees.SingleOrDefault(x => x.Attribute("enabled").Value == "true");
			return tree;
		}


		private XElement GetuLoremsyTreeWildcard(IEnumerable<XElement> trees)
		{
			return trees.Where(x => x.Attribute("nodeName").Value == "*").SingleOrDefault(x => x.Attribute("enabled").Value == "true");
		}

		/// <summary>
		/// Follows ParentId upward with one lookup per level until reaching an item whose ParentId
		/// is -1, the top level; for an item whose grandparent is top-level, that is two GetById
		/// calls.
		/// </summary>
		private IContent GetRoot(IContentService contentService, IContent document)
		{
			var doSearch = true;
			IContent doc = document;
			while (doSearch)
			{
				if (doc.ParentId == -1)
				{
					break;
				}
				doc = contentService.GetById(doc.ParentId);
			}
			return doc;
		}
	}
}
