/*
 * Test enumeration with None and four counted members.
 */
namespace JsonFx.Json.Test.UnitTests
{
	public enum BlahBlah
	{
		None,
		One,
		Two,
		Three,
		Four
	}
}
