using VeltaTro;
using Xunit;

namespace VeltaTro.Tests
{
	public class PrintTests
	{
		[Fact]
		public void CountAddsTheCopiesOfEveryImage()
		{
			string dpof = "[JOB]\r\nPRT QTY = 002\r\nPRT TYP = STD\r\nIMG SRC = \"../DCIM/100/IMG_1.JPG\"\r\n"
				+ "[JOB]\r\nPRT QTY = 001\r\nPRT TYP = STD\r\nIMG SRC = \"../DCIM/100/IMG_2.JPG\"\r\n";
			Assert.Equal(3, new PrintRequester().Count(dpof));
		}
	}
}
