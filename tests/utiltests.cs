using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace checksum {
    public class utiltests {
        [Fact]
        public void text_sums_take_the_utf8_bytes() {
            string text = util.toutf8("héllo wörld €");
            StringBuilder sum = new StringBuilder(129);
            Assert.Equal(64, util.SHA256String(text, text.Length, sum));
            Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("héllo wörld €"))), sum.ToString());
            // CRC-32's published check value is that of "123456789".
            util.CRC32String("123456789", 9, sum);
            Assert.Equal("cbf43926", sum.ToString());
        }

        [Fact]
        public void utf8_travels_one_byte_per_char() {
            string text = "héllo wörld € 𝄞";
            Assert.Equal(2, util.toutf8("é").Length);
            Assert.Equal(text, util.tounicode(util.toutf8(text)));
            Assert.Equal("", util.tounicode(""));
            Assert.Equal("", util.bytetostring_csharp(new byte[0]));
        }

        [Fact]
        public void name_about_and_trace_reach_their_libraries() {
            StringBuilder name = new StringBuilder(64);
            Assert.Equal(11, util.ControlName(name));
            Assert.Equal("rspchecksum", name.ToString());
            Assert.Equal(0, util.About());
            util.dprintf("utiltests");
        }
    }
}
