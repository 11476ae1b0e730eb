/*
 * Round-trips text mixing ASCII and Chinese through both encryption forms and the one shared
 * decryption.
 */
using Xunit;

namespace Tests
{
    public class RsaTests
    {
        [Fact]
        public void BothEncodingsDecodeBack()
        {
            const string text = "hello world, 你好";
            Assert.Equal(text, RSA.RSA.RSADecrypt(RSA.RSA.LRSAEncrypt(text)));
            Assert.Equal(text, RSA.RSA.RSADecrypt(RSA.RSA.DRSAEncrypt(text)));
        }
    }
}
