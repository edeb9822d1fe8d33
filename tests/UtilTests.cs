/*
 * Checks that Util.UriDecode turns percent escapes, including two-byte UTF-8 sequences, back into
 * text.
 */
using SqueezeCenter;
using Xunit;

public class UtilTests
{
    [Theory]
    [InlineData("a%20b%2Fc", "a b/c")]
    [InlineData("caf%C3%A9", "café")]
    [InlineData("ab%2", "ab")]
    public void UriDecodeDecodesEscapesAndStopsAtOneCutShort(string encoded, string decoded)
    {
        Assert.Equal(decoded, Util.UriDecode(encoded));
    }
}
