/*
 * Runs the checksum library from the command line. It prints the library's name and about text,
 * then hashes the third argument with each string checksum into one shared buffer. It then starts
 * a background file sum, with the algorithm taken from the first argument and the path from the
 * second, and polls it until it stops running.
 */
using System.Text;

namespace checksum {
    class program {
        static int Main(string[] args) {
            StringBuilder result = new StringBuilder(129);
            util.ControlName(result);
            Console.WriteLine(result);
            util.About();
            util.dprintf("example");
            // The UTF-8 bytes travel one per char, so text.Length below is the byte count.
            string text = util.toutf8(args[2]);
            foreach (var sum in new Func<string, int, StringBuilder, int>[] { util.Adler32String, util.CRC32String,
                    util.RSP32String, util.MD5String, util.MD5_32String, util.SHA1String, util.SHA256String,
                    util.SHA512String_k }) {
                sum(text, text.Length, result);
                Console.WriteLine(sum.Method.Name + ": " + result);
            }
            int code = util.NewCheckSumFile_alladin(args[0], args[1]);
            while (code == 0 && util.GetStatus() == 1) {
                Console.WriteLine(util.GetProgress() + "%");
                Thread.Sleep(100);
            }
            if (code != 0) Console.WriteLine("can't start: " + code);
            else if (util.GetSum(result) > 0) Console.WriteLine(args[0] + ": " + result);
            else Console.WriteLine("return value: " + util.GetReturnValue());
            return code;
        }
    }
}
