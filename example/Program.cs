/*
 * Reads commands from standard input, one per line, and runs each against an in-memory content
 * service and the uTagsy helpers, printing every item a command touches. Start must run before any
 * command. It points the app domain's physical and virtual application root at the site folder and
 * gives the thread a request context. It then builds the content service, publishes it through
 * UmbracoContext.Current and initializes the uLoremsy handler with that same application context.
 * Main splits each line into tokens for Run, which dispatches on the first word. Any exception
 * from a command is printed as one line, and reading goes on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Core.Services;
using Umbraco.Web;
using uTagsy.Web.Comparers;
using uTagsy.Web.Helpers;

namespace example
{
	/// <summary>
	/// Does the CMS host's part: maps ~/ to a site folder, boots the stand-in, starts uLoremsy and
	/// runs one command a line from standard input.
	/// </summary>
	public class Program
	{
		public static ContentService Start(string siteFolder)
		{
			// The hosting runtime reads these app-domain keys as the physical and virtual
			// application root, so they are set before BeginRequest builds the first request
			// context.
			AppDomain.CurrentDomain.SetData(".appPath", Path.GetFullPath(siteFolder));
			AppDomain.CurrentDomain.SetData(".appVPath", "/");
			BeginRequest();
			var contentService = new ContentService();
			var applicationContext = new ApplicationContext { Services = new ServiceContext { ContentService = contentService } };
			// The nodeSorter used by the order command finds the content service only through
			// UmbracoContext.Current, so this has to be set before commands run.
			UmbracoContext.Current = new UmbracoContext { Application = applicationContext };
			// uLoremsy gets the same application context that UmbracoContext.Current holds, so its
			// handlers act on the service that the commands use.
			new uLoremsy.Web.UmbracoEvents.uLoremsy().OnApplicationInitialized(new UmbracoApplicationBase(), applicationContext);
			return contentService;
		}

		/// <summary>
		/// Gives the calling thread a request context, as the web server does for each request.
		/// </summary>
		public static void BeginRequest()
		{
			HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", TextWriter.Null));
		}

		public static void Main(string[] args)
		{
			var contentService = Start(args.Length > 0 ? args[0] : "src/uLoremsy");
			string line;
			// ReadLine gives null at end of input, which ends the program.
			while ((line = Console.ReadLine()) != null)
			{
				try
				{
					// Splitting drops empty tokens, so repeated spaces are harmless. An empty line
					// gives an empty array, FirstOrDefault gives null, and the default help line
					// is printed.
					Run(contentService, line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
				}
				catch (Exception e)
				{
					// A missing argument (index out of range), a non-numeric id or an unregistered
					// type alias reaches this point, so one bad line does not stop the loop.
					Console.WriteLine("error: " + e.Message);
				}
			}
		}

		private static void Run(ContentService contentService, string[] a)
		{
			switch (a.FirstOrDefault())
			{
				case "type":
					contentService.AddContentType(a[1], a.Skip(2).ToArray());
					Console.WriteLine("type {0}: {1}", a[1], string.Join(" ", a.Skip(2)));
					break;
				case "new":
					// For example, "new 5 jobPage Home" creates an item named Home of type jobPage
					// under id 5, with the arguments reordered into name, parent and alias.
					var doc = contentService.CreateContent(a[3], int.Parse(a[1]), a[2]);
					contentService.Save(doc);
					Show(doc);
					break;
				case "show":
					Show(contentService.GetById(int.Parse(a[1])));
					break;
				case "create":
					// Here a[1] is the parent id, a[2] the type alias and a[3] the name. Every
					// key=value token becomes a property value, and a "publish" token anywhere on
					// the line publishes the item.
					Show(IContentHelper.CreateContentNode(a[3], a[2], Values(a), int.Parse(a[1]), a.Contains("publish")));
					break;
				case "update":
					Show(IContentHelper.UpdateContentNode(contentService.GetById(int.Parse(a[1])), Values(a), a.Contains("publish")));
					break;
				case "find":
					Show(IContentHelper.GetIContentByAlias(contentService.GetById(int.Parse(a[1])), a[2], a[3]));
					break;
				case "ancestor":
					Console.WriteLine(IContentHelper.GetValueFromAncestor(contentService.GetById(int.Parse(a[1])), a[2], a[3]));
					break;
				case "ensure":
					// The item found by the alias search is passed on as the existing item, so
					// a[4] names a new child of a[1] only when the search finds nothing.
					var found = IContentHelper.GetIContentByAlias(contentService.GetById(int.Parse(a[1])), a[2], a[3]);
					Show(IContentHelper.EnsureNodeExists(int.Parse(a[1]), found, a[3], a[4], false));
					break;
				case "order":
					// The ids in a[2] are separated by commas. The stub sorter skips ids that are
					// not children of a[1].
					new umbraco.presentation.webservices.nodeSorter().UpdateSortOrder(int.Parse(a[1]), a[2]);
					contentService.GetChildren(int.Parse(a[1])).ToList().ForEach(Show);
					break;
				case "sort":
					IContentHelper.SortNodes(int.Parse(a[1]), contentService.GetChildren(int.Parse(a[1])), new IContentComparer());
					contentService.GetChildren(int.Parse(a[1])).ToList().ForEach(Show);
					break;
				default:
					Console.WriteLine("commands: type new show create update find ancestor ensure order sort (see the README)");
					break;
			}
		}

		private static Dictionary<string, object> Values(string[] a)
		{
			// Each token is split at its first '=', so "title=a=b" sets title to "a=b". A repeated
			// key makes ToDictionary throw, and bare tokens such as "publish" are not taken as
			// values.
			return a.Where(x => x.Contains("=")).ToDictionary(x => x.Substring(0, x.IndexOf('=')), x => (object)x.Substring(x.IndexOf('=') + 1));
		}

		private static void Show(IContent doc)
		{
			if (doc == null)
			{
				Console.WriteLine("none");
				return;
			}
			Console.WriteLine("{0} {1} ({2}) parent {3} {4}", doc.Id, doc.Name, doc.ContentType.Alias, doc.ParentId, doc.Published ? "published" : "unpublished");
			// Every alias of the type is listed, including unset ones, which print as empty
			// because GetValue gives null.
			foreach (var alias in ((ContentType)doc.ContentType).PropertyAliases)
			{
				Console.WriteLine("\t{0} = {1}", alias, doc.GetValue(alias));
			}
		}
	}
}
