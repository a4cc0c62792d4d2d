/*
 * Packs a JSON-like text with CryptoHelper and checks that it extracts unchanged with the same key
 * but differently with another key.
 */
using Xunit;

public class CryptoHelperTests
{
	[Fact]
	public void PackedTextExtractsOnlyWithItsKey()
	{
		// The padding makes this text over 5000 characters long.
		string text = "{\"playerId\":\"Knight\",\"coins\":\"123456789012345678901234567890\",\"pad\":\"" + new string('x', 5000) + "\"}";
		CryptoHelper.PackEncryptedData(text, "key", out string data, out string sha);

		Assert.Equal(text, CryptoHelper.ExtractEncryptedData(data, sha, "key"));
		Assert.NotEqual(text, CryptoHelper.ExtractEncryptedData(data, sha, "other key"));
	}
}
