/*
 * Checks the default values that uLoremsy writes into an item the moment the content service
 * creates it, following the config written through Host.Config. Trees are matched by node name and
 * document types by alias, with "*" matching any name or alias. All tests share one content
 * service, so each test registers its own type aliases.
 */
using System;
using Xunit;

namespace tests
{
	public class uLoremsyTests
	{
		[Fact]
		public void NewItemGetsDefaultsFromMatchingTreesAndDocumentTypes()
		{
			// By the assertions, b is skipped because its property is disabled, and c comes from a
			// comma-separated alias list. d comes only from the enabled JobRoot tree, because the
			// jobPage entry that carries d is disabled. e comes from neither the disabled JobRoot
			// tree nor the non-matching Elsewhere tree. a keeps the wildcard tree's value although
			// the JobRoot tree also sets it, and the alias "missing" must not make creation fail.
			Host.Config(@"<uLoremsy>
				<tree nodeName='*' enabled='true'>
					<documentType nodeTypeAlias='*' enabled='true'>
						<property alias='a' enabled='true'>wildcard</property>
						<property alias='b' enabled='false'>off</property>
						<property alias='missing' enabled='true'>x</property>
					</documentType>
					<documentType nodeTypeAlias='other, jobPage' enabled='true'><property alias='c' enabled='true'>typed</property></documentType>
					<documentType nodeTypeAlias='jobPage' enabled='false'><property alias='d' enabled='true'>off</property></documentType>
				</tree>
				<tree nodeName='JobRoot' enabled='true'>
					<documentType nodeTypeAlias='*' enabled='true'>
						<property alias='a' enabled='true'>named</property>
						<property alias='d' enabled='true'>named</property>
					</documentType>
				</tree>
				<tree nodeName='JobRoot' enabled='false'><documentType nodeTypeAlias='*' enabled='true'><property alias='e' enabled='true'>off</property></documentType></tree>
				<tree nodeName='Elsewhere' enabled='true'><documentType nodeTypeAlias='*' enabled='true'><property alias='e' enabled='true'>off</property></documentType></tree>
			</uLoremsy>");
			var contentService = Host.ContentService;
			// The type carries a to e but not "missing", so the config names one property the type
			// lacks.
			contentService.AddContentType("jobPage", "a", "b", "c", "d", "e");
			var root = contentService.CreateContent("JobRoot", -1, "jobPage");
			// Child sits under an item named JobRoot, which is how the tree named JobRoot comes to
			// apply to it.
			var doc = contentService.CreateContent("Child", root.Id, "jobPage");

			Assert.Equal("wildcard", doc.GetValue("a"));
			Assert.Null(doc.GetValue("b"));
			Assert.Equal("typed", doc.GetValue("c"));
			Assert.Equal("named", doc.GetValue("d"));
			Assert.Null(doc.GetValue("e"));
		}

		[Fact]
		public void ValueTokensResolveAgainstTheItemAndItsAncestors()
		{
			Host.Config(@"<uLoremsy><tree nodeName='*' enabled='true'><documentType nodeTypeAlias='tokenPage' enabled='true'>
				<property alias='now' enabled='true'>DateTime.Now</property>
				<property alias='name' enabled='true'>Document.Name</property>
				<property alias='alias' enabled='true'>Document.NodeTypeAlias</property>
				<property alias='id' enabled='true'>Document.Id</property>
				<property alias='own' enabled='true'>Document.Properties.name</property>
				<property alias='none' enabled='true'>Document.Properties.nope</property>
				<property alias='parent' enabled='true'>Document.Parent.Name</property>
				<property alias='grand' enabled='true'>Document.Parent.Parent.Name</property>
				<property alias='text' enabled='true'> plain text </property>
			</documentType></tree></uLoremsy>");
			var contentService = Host.ContentService;
			contentService.AddContentType("tokenRoot");
			contentService.AddContentType("tokenPage", "now", "name", "alias", "id", "own", "none", "parent", "grand", "text");
			var grand = contentService.CreateContent("Grand", -1, "tokenRoot");
			var parent = contentService.CreateContent("Parent", grand.Id, "tokenRoot");
			var doc = contentService.CreateContent("Doc", parent.Id, "tokenPage");

			// The DateTime.Now token is stored as a string, so it is parsed back and checked to
			// fall within the last minute.
			Assert.InRange(DateTime.Parse((string)doc.GetValue("now")), DateTime.Now.AddMinutes(-1), DateTime.Now);
			Assert.Equal("Doc", doc.GetValue("name"));
			Assert.Equal("tokenPage", doc.GetValue("alias"));
			Assert.Equal(doc.Id.ToString(), doc.GetValue("id"));
			Assert.Equal("Doc", doc.GetValue("own"));
			// A token naming a property the item lacks gives an empty string, not null.
			Assert.Equal("", doc.GetValue("none"));
			Assert.Equal("Parent", doc.GetValue("parent"));
			Assert.Equal("Grand", doc.GetValue("grand"));
			// The whitespace around plain text is trimmed.
			Assert.Equal("plain text", doc.GetValue("text"));
			// A top-level item (parent -1) has no parent, so Document.Parent.Name resolves to an
			// empty string.
			Assert.Equal("", contentService.CreateContent("Top", -1, "tokenPage").GetValue("parent"));
		}
	}
}
