/*
 * Reads an XML document that has a declaration and a comment into an Account through
 * XmlDataReader. It checks that each child element fills the field of the same name and that a
 * field with no element stays null.
 */
using System.IO;
using JsonFx.Xml;
using EldeVia.Player;
using Xunit;

namespace EldeVia.Tests
{
	public class XmlDataTests
	{
		[Fact]
		public void AnXmlDocumentIsReadIntoTheGivenType()
		{
			string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n"
				+ "<!-- exported account -->\n"
				+ "<Account>\n  <username>ann</username>\n  <email>ann@example.org</email>\n  <nickname>Annie</nickname>\n</Account>\n";
			XmlDataReader reader = new XmlDataReader(XmlDataReader.CreateSettings(), null);

			// The as cast yields null rather than throwing if the result is not an Account.
			Account account = reader.Deserialize(new StringReader(xml), typeof(Account)) as Account;

			Assert.Equal("ann", account.username);
			Assert.Equal("ann@example.org", account.email);
			Assert.Equal("Annie", account.nickname);
			Assert.Null(account.password);
		}
	}
}
