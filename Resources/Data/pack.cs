// Remakes balEnc/balSha and monEnc/monSha from the JSON with the game's own CryptoHelper; from the repo root: dotnet run --file Resources/Data/pack.cs
#:project ../../Game.csproj
using System.IO;

string dir = Path.Combine("Resources", "Data");
foreach (var (json, key, enc, sha) in new[] { ("balance.json", "BALANCE_DATA_KEY_PLACEHOLDER", "balEnc.txt", "balSha.txt"), ("monetization.json", "YOUR_MONETIZATION_KEY", "monEnc.txt", "monSha.txt") })
{
	CryptoHelper.PackEncryptedData(File.ReadAllText(Path.Combine(dir, json)), key, out string data, out string hash);
	File.WriteAllText(Path.Combine(dir, enc), data);
	File.WriteAllText(Path.Combine(dir, sha), hash);
}
