/*
 * Checks the checksum library against .NET's own hashes: text sums over UTF-8 bytes, the
 * byte-per-char conversions, the name and trace calls, and background file sums with status,
 * progress, pause, resume and cancel. Every test writes into one shared 129-char buffer, and the
 * file tests poll until status leaves 1 before reading a sum.
 */
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace checksum {
    // One class, run one test at a time: the library holds one file sum.
    public class utiltests {
        StringBuilder sum = new StringBuilder(129);

        [Fact]
        public void text_sums_take_the_utf8_bytes() {
            string text = util.toutf8("héllo €");
            util.SHA256String(text, text.Length, sum);
            Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("héllo €"))), sum.ToString());
            util.CRC32String("123456789", 9, sum);
            Assert.Equal("cbf43926", sum.ToString()); // CRC-32's check value
        }

        [Fact]
        public void utf8_travels_one_byte_per_char() {
            // é is two UTF-8 bytes, so the converted string holds two chars.
            Assert.Equal(2, util.toutf8("é").Length);
            Assert.Equal("hé € 𝄞", util.tounicode(util.toutf8("hé € 𝄞")));
            Assert.Equal("", util.tounicode("") + util.bytetostring_csharp(new byte[0]));
        }

        [Fact]
        public void name_about_and_trace_reach_their_libraries() {
            util.ControlName(sum);
            Assert.Equal("rspchecksum", sum.ToString());
            Assert.Equal(0, util.About());
            util.dprintf("utiltests");
        }

        [Fact]
        public void sums_a_file_with_a_non_ascii_name() {
            string path = Path.GetTempPath() + "utiltests é";
            File.WriteAllText(path, "héllo");
            // The é in the file name makes the library open a path with a non-ASCII character.
            util.NewCheckSumFile_alladin("MD5", path);
            while (util.GetStatus() == 1) Thread.Sleep(10);
            util.GetSum(sum);
            // A finished sum reads as status 3, progress 100 and return value 0.
            Assert.Equal((3, 100, 0, Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(path)))),
                (util.GetStatus(), util.GetProgress(), util.GetReturnValue(), sum.ToString()));
            Assert.NotEqual(0, util.NewCheckSumFile_alladin("MD5", path + "-missing"));
            Assert.NotEqual(0, util.NewCheckSumFile_alladin("SHA3", path));
            File.Delete(path);
        }

        [Fact]
        public void pauses_resumes_and_cancels() {
            string path = Path.GetTempFileName();
            // 1 << 28 is 256 MiB of zeros, so the sum runs long enough to pause it.
            using (FileStream file = File.OpenWrite(path)) file.SetLength(1 << 28); // sparse: costs no disk
            util.NewCheckSumFile_alladin("SHA1", path);
            util.PauseExecution();
            int progress = util.GetProgress();
            Thread.Sleep(100);
            // While paused, status is 2 and progress stays where it stopped.
            Assert.Equal((2, progress), (util.GetStatus(), util.GetProgress()));
            util.ResumeExecution();
            while (util.GetStatus() == 1) Thread.Sleep(10);
            util.GetSum(sum);
            Assert.Equal(Convert.ToHexStringLower(SHA1.HashData(File.OpenRead(path))), sum.ToString());
            util.NewCheckSumFile_alladin("SHA1", path);
            util.PauseExecution();
            util.CancelExecution();
            // A cancelled sum also ends at status 3, but GetSum returns 0 and the return value is
            // nonzero.
            Assert.Equal((3, 0), (util.GetStatus(), util.GetSum(sum)));
            Assert.NotEqual(0, util.GetReturnValue());
            // With no sum running, pausing returns nonzero.
            Assert.NotEqual(0, util.PauseExecution());
            File.Delete(path);
        }
    }
}
