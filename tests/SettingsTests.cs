using Xunit;

public class SettingsTests
{
	[Fact]
	public void Smoke()
	{
		Assert.True(true);
	}
}
