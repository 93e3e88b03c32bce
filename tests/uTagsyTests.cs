/*
 * Tests IContentHelper and IContentComparer against the shared in-memory service. The constructor
 * writes an empty uLoremsy config so that no defaults are written into the items these tests
 * create. New registers the alias with a single title property, replacing any earlier type of that
 * alias, and then creates the item.
 */
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core.Models;
using uTagsy.Web.Comparers;
using uTagsy.Web.Helpers;
using Xunit;

namespace tests
{
	public class uTagsyTests
	{
		public uTagsyTests()
		{
			Host.Config("<uLoremsy />");
		}

		private static IContent New(string name, int parentId, string alias)
		{
			Host.ContentService.AddContentType(alias, "title");
			return Host.ContentService.CreateContent(name, parentId, alias);
		}

		[Fact]
		public void SortNodesPutsChildrenInAscendingIdOrder()
		{
			var parent = New("SortParent", -1, "sortPage");
			var ids = Enumerable.Range(0, 3).Select(i => New("Child" + i, parent.Id, "sortPage").Id).ToList();
			// The children are first scrambled to ids[2], ids[0], ids[1] so that SortNodes has an
			// order to undo.
			new umbraco.presentation.webservices.nodeSorter().UpdateSortOrder(parent.Id, string.Join(",", ids[2], ids[0], ids[1]));
			Assert.Equal(new[] { ids[2], ids[0], ids[1] }, Host.ContentService.GetChildren(parent.Id).Select(x => x.Id));

			IContentHelper.SortNodes(parent.Id, Host.ContentService.GetChildren(parent.Id), new IContentComparer());

			// Ascending Id matches creation order here, because the stub numbers items in
			// sequence.
			Assert.Equal(ids, Host.ContentService.GetChildren(parent.Id).Select(x => x.Id));
		}

		[Fact]
		public void GetIContentByAliasFindsTheShallowestItemUnderTheRoot()
		{
			var top = New("Top", -1, "findTop");
			var root = New("Root", top.Id, "findRoot");
			var branch = New("Branch", root.Id, "findPage");
			var deep = New("Deep", branch.Id, "findItem");
			var shallow = New("Shallow", root.Id, "findItem");

			// Deep was created before Shallow but sits one level lower, so the shallowest findItem
			// under Root wins. With an unknown root alias the search still reaches Root under Top,
			// so it covers the whole tree here.
			Assert.Same(shallow, IContentHelper.GetIContentByAlias(deep, "findRoot", "findItem"));
			Assert.Null(IContentHelper.GetIContentByAlias(deep, "findRoot", "findTop"));
			Assert.Same(root, IContentHelper.GetIContentByAlias(deep, "noSuchAlias", "findRoot"));
		}

		[Fact]
		public void GetValueFromAncestorReadsTheNearestAncestorOfTheAlias()
		{
			Host.ContentService.AddContentType("ancHome", "title");
			var outer = IContentHelper.CreateContentNode("Outer", "ancHome", new Dictionary<string, object> { { "title", "outer" } }, -1, false);
			var inner = IContentHelper.CreateContentNode("Inner", "ancHome", new Dictionary<string, object> { { "title", "inner" } }, outer.Id, false);
			var doc = New("Doc", inner.Id, "ancPage");

			// Inner is nearer than Outer. The second assertion shows the item itself is not
			// counted as an ancestor of its own alias.
			Assert.Equal("inner", IContentHelper.GetValueFromAncestor(doc, "ancHome", "title"));
			Assert.Equal("", IContentHelper.GetValueFromAncestor(doc, "ancPage", "title"));
			Assert.Equal("", IContentHelper.GetValueFromAncestor(doc, "noSuchAlias", "title"));
		}

		[Fact]
		public void CreateAndUpdateContentNodeSetValuesAndPublishOnlyWhenAsked()
		{
			var parent = New("CreateParent", -1, "createPage");

			var doc = IContentHelper.CreateContentNode("Created", "createPage", new Dictionary<string, object> { { "title", "first" } }, parent.Id, false);
			// Single also proves that exactly one child was created.
			Assert.Same(doc, Host.ContentService.GetChildren(parent.Id).Single());
			Assert.Equal("createPage", doc.ContentType.Alias);
			Assert.Equal("first", doc.GetValue("title"));
			Assert.False(doc.Published);

			IContentHelper.UpdateContentNode(doc, new Dictionary<string, object> { { "title", "second" } }, true);
			Assert.Equal("second", Host.ContentService.GetById(doc.Id).GetValue("title"));
			Assert.True(doc.Published);
		}

		[Fact]
		public void EnsureNodeExistsReturnsTheItemOrCreatesOne()
		{
			var parent = New("EnsureParent", -1, "ensurePage");
			var existing = New("Existing", parent.Id, "ensurePage");

			Assert.Same(existing, IContentHelper.EnsureNodeExists(parent.Id, existing, "ensurePage", "Other", false));
			var made = IContentHelper.EnsureNodeExists(parent.Id, null, "ensurePage", "Made", false);
			// The existing item comes back unchanged and the name "Other" is not used. A null item
			// creates a new child that sorts after the existing one.
			Assert.Equal(new[] { existing, made }, Host.ContentService.GetChildren(parent.Id));
			Assert.Equal("Made", made.Name);
		}
	}
}
