using System;
using Xunit;

public class HelperTests
{
	[Fact]
	public void ServerBodiesRoundTripThroughGZipBase64()
	{
		string body = "{\"NewGameVersion\":{\"LatestVersion\":12},\"text\":\"新版本\"}";
		string zipped = ZipHelper.GZipCompressString(body);
		Assert.NotEqual(body, zipped);
		Assert.Equal(body, ZipHelper.GZipDecompressString(zipped));
		Assert.Equal(string.Empty, ZipHelper.GZipCompressString(""));
	}

	[Fact]
	public void ConversionsFollowTheirRules()
	{
		Assert.Equal(5, DayOfWeek.Friday.ToInt());
		Assert.Equal(42, "42".ToInt());
		Assert.Throws<FormatException>(() => "x".ToInt());
		Assert.Equal("Abc", "abc".ToFirstUper());
		Assert.True("   ".IsNullOrWhiteSpace());
		Assert.False("\t".IsNullOrWhiteSpace());
		Assert.Equal("2026_01_05", new DateTime(2026, 1, 5).ToChallengeDay());
		Assert.Equal(6, new[] { 1, 2, 3 }.Sum());
	}
}
