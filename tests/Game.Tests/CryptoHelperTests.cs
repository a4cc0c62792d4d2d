using Xunit;

public class CryptoHelperTests
{
	[Fact]
	public void PackedTextExtractsOnlyWithItsHashAndKey()
	{
		string text = "{\"playerId\":\"Knight\",\"coins\":\"123456789012345678901234567890\",\"pad\":\"" + new string('x', 5000) + "\"}";
		CryptoHelper.PackEncryptedData(text, "key", out string data, out string sha);

		Assert.Equal(text, CryptoHelper.ExtractEncryptedData(data, sha, "key"));
		string changed = (data[0] == 'A' ? "B" : "A") + data.Substring(1);
		Assert.Null(CryptoHelper.ExtractEncryptedData(changed, sha, "key"));
		Assert.Null(CryptoHelper.ExtractEncryptedData(data, sha + "1", "key"));
		Assert.NotEqual(text, CryptoHelper.ExtractEncryptedData(data, sha, "other key"));
	}
}
