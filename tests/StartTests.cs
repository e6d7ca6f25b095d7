using Xunit;

namespace SharedNotes.Tests
{
	public class StartTests
	{
		[Fact]
		public void Placeholder()
		{
			Assert.True(true);
		}
	}
}
