// A stand-in for the Umbraco CMS host, which no registry serves here: the members the plug-ins
// call, keeping content in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core.Events;
using Umbraco.Core.Models;
using Umbraco.Core.Services;

namespace Umbraco.Core
{
	public class UmbracoApplicationBase
	{
	}

	public class ApplicationContext
	{
		public ServiceContext Services { get; set; }
	}

	public abstract class ApplicationEventHandler
	{
		/// <summary>
		/// Called by the host once at start-up.
		/// </summary>
		public void OnApplicationInitialized(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext)
		{
			ApplicationInitialized(umbracoApplication, applicationContext);
		}

		protected virtual void ApplicationInitialized(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext)
		{
		}
	}
}

namespace Umbraco.Core.Events
{
	public delegate void TypedEventHandler<in TSender, in TEventArgs>(TSender sender, TEventArgs e);

	public class NewEventArgs<T> : EventArgs
	{
		public NewEventArgs(T entity)
		{
			Entity = entity;
		}

		public T Entity { get; private set; }
	}
}

namespace Umbraco.Core.Models
{
	public interface IContentType
	{
		string Alias { get; }
	}

	public class ContentType : IContentType
	{
		public string Alias { get; set; }
		public string[] PropertyAliases { get; set; }
	}

	public interface IContent
	{
		int Id { get; }
		int ParentId { get; }
		string Name { get; }
		DateTime CreateDate { get; }
		DateTime UpdateDate { get; }
		IContentType ContentType { get; }
		bool Published { get; }
		bool HasProperty(string propertyTypeAlias);
		object GetValue(string propertyTypeAlias);
		void SetValue(string propertyTypeAlias, object value);
	}

	public class Content : IContent
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public int Id { get; set; }
		public int ParentId { get; set; }
		public string Name { get; set; }
		public DateTime CreateDate { get; set; }
		public DateTime UpdateDate { get; set; }
		public IContentType ContentType { get; set; }
		public bool Published { get; set; }
		public int SortOrder { get; set; }

		public bool HasProperty(string propertyTypeAlias)
		{
			return ((ContentType)ContentType).PropertyAliases.Contains(propertyTypeAlias);
		}

		public object GetValue(string propertyTypeAlias)
		{
			object value;
			return values.TryGetValue(propertyTypeAlias, out value) ? value : null;
		}

		public void SetValue(string propertyTypeAlias, object value)
		{
			if (!HasProperty(propertyTypeAlias))
			{
				throw new InvalidOperationException("No property " + propertyTypeAlias + " on " + ContentType.Alias);
			}
			values[propertyTypeAlias] = value;
		}
	}
}

namespace Umbraco.Core.Services
{
	public class ServiceContext
	{
		public IContentService ContentService { get; set; }
	}

	public interface IContentService
	{
		IContent GetById(int id);
		IEnumerable<IContent> GetChildren(int id);
		IContent CreateContent(string name, int parentId, string contentTypeAlias);
		void Save(IContent content, int userId = 0, bool raiseEvents = true);
		void SaveAndPublish(IContent content);
	}

	public class ContentService : IContentService
	{
		private readonly Dictionary<string, ContentType> contentTypes = new Dictionary<string, ContentType>();
		private readonly List<Content> contents = new List<Content>();

		public static event TypedEventHandler<IContentService, NewEventArgs<IContent>> Created;

		/// <summary>
		/// Registers a document type by alias with the property aliases it carries.
		/// </summary>
		public void AddContentType(string alias, params string[] propertyAliases)
		{
			contentTypes[alias] = new ContentType { Alias = alias, PropertyAliases = propertyAliases };
		}

		public IContent GetById(int id)
		{
			return contents.FirstOrDefault(x => x.Id == id);
		}

		/// <summary>
		/// An id's children in their sort order, which is creation order until sorted; -1 is the top level.
		/// </summary>
		public IEnumerable<IContent> GetChildren(int id)
		{
			return contents.Where(x => x.ParentId == id).OrderBy(x => x.SortOrder).ToList();
		}

		public IContent CreateContent(string name, int parentId, string contentTypeAlias)
		{
			// Real Umbraco's CreateContent returns an unsaved item with Id 0; this stub numbers it
			// from the list count and stores it at once.
			var content = new Content { Id = contents.Count + 1, ParentId = parentId, Name = name, ContentType = contentTypes[contentTypeAlias] };
			content.CreateDate = content.UpdateDate = DateTime.Now;
			content.SortOrder = content.Id;
			contents.Add(content);
			if (Created != null)
			{
				Created(this, new NewEventArgs<IContent>(content));
			}
			return content;
		}

		/// <summary>
		/// Real Umbraco persists the item here and raises its save events unless raiseEvents is
		/// false. This stub only stamps UpdateDate and ignores userId and raiseEvents.
		/// </summary>
		public void Save(IContent content, int userId = 0, bool raiseEvents = true)
		{
			((Content)content).UpdateDate = DateTime.Now;
		}

		public void SaveAndPublish(IContent content)
		{
			Save(content);
			((Content)content).Published = true;
		}
	}
}
