using System.Text;

namespace checksum {
    class program {
        static int Main(string[] args) {
            if (args.Length < 3) {
                Console.WriteLine("usage: example SELECTION FILE TEXT");
                return 1;
            }
            StringBuilder name = new StringBuilder(64);
            util.ControlName(name);
            Console.WriteLine(name);
            util.About();
            util.dprintf("example: " + string.Join(" ", args));

            // The library sums bytes, so the text goes in as UTF-8 carried one byte per char.
            string text = util.toutf8(args[2]);
            var sums = new Func<string, int, StringBuilder, int>[] { util.Adler32String, util.CRC32String,
                util.RSP32String, util.MD5String, util.MD5_32String, util.SHA1String, util.SHA256String,
                util.SHA512String_k };
            foreach (var sum in sums) {
                StringBuilder result = new StringBuilder(129);
                sum(text, text.Length, result);
                Console.WriteLine(sum.Method.Name + ": " + result);
            }
            return 0;
        }
    }
}
