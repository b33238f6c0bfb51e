/*
 * Wraps a native checksum library, rspchecksum.dll, and adds helpers that move text between UTF-8
 * byte form and .NET strings. A file checksum is started through NewCheckSumFile_alladin, which
 * first turns the file path into its UTF-8 byte form via toutf8 before the native call. The
 * conversions work in pairs: toutf8 gets UTF-8 bytes and passes them to the native bytetostring,
 * while tounicode goes back through the native stringtobyte and decodes the bytes as UTF-8.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace checksum {
    class util {
        /// <summary>
        /// Win32 OutputDebugString sends the text to an attached debugger. With the default ANSI
        /// marshalling, characters outside the system code page may not survive.
        /// </summary>
        [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void OutputDebugString(string lpOutputString);
        /// <summary>
        /// A StringBuilder is marshalled as a writable buffer of its current capacity, so callers
        /// must size it before the call.
        /// </summary>
        [DllImport("rspchecksum.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ControlName(StringBuilder data);
        [DllImport("rspchecksum.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int About();
        /// <summary>
        /// The hash entry points take the input text, a length and an output buffer. The caller
        /// chooses both the length and the StringBuilder capacity.
        /// </summary>
        [DllImport("rspchecksum.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int Adler32String(string _string, int length, StringBuilder out_string);
        [DllImport("rspchecksum.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int SHA1String(string _string, int length, StringBuilder out_string);
        [DllImport("rspchecksum.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int MD5String(string _string, int length, StringBuilder out_string);
        [DllImport("rspchecksum.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int RSP32String(string _string, int length, StringBuilder out_string);
        [DllImport("rspchecksum.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CRC32String(string _string, int length, StringBuilder out_string);
        [DllImport("rspchecksum.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int SHA256String(string _string, int length, StringBuilder out_string);
        [DllImport("rspchecksum.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int SHA512String_k(string _string, int length, StringBuilder out_string);
        [DllImport("rspchecksum.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int MD5_32String(string _string, int length, StringBuilder out_string);
        /// <summary>
        /// Private, so callers reach it only through NewCheckSumFile_alladin, which converts the
        /// path first.
        /// </summary>
        [DllImport("rspchecksum.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int NewCheckSumFile(string CheckSelection, string InputFile);
        [DllImport("rspchecksum.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetStatus();
        [DllImport("rspchecksum.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetReturnValue();
        [DllImport("rspchecksum.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetSum(StringBuilder data);
        [DllImport("rspchecksum.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetProgress();
        [DllImport("rspchecksum.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int PauseExecution();
        [DllImport("rspchecksum.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ResumeExecution();
        [DllImport("rspchecksum.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CancelExecution();
        /// <summary>
        /// Passing ref to the first array element hands the native side a pointer to the start of
        /// the array.
        /// </summary>
        [DllImport("rspchecksum.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int stringtobyte(ref byte dest, string src, int len);
        [DllImport("rspchecksum.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int bytetostring(StringBuilder dest, ref byte src, int len);

        public static void dprintf(string data) {
            // Every debug message gets this suffix before it is sent.
            data += " _debug_";
            OutputDebugString(data);
        }


        public static int NewCheckSumFile_alladin(string CheckSelection, string InputFile) {
            // The path is replaced by its UTF-8 byte form before the native call.
            InputFile = toutf8(InputFile);
            return NewCheckSumFile(CheckSelection, InputFile);
        }

        public static string bytetostring_csharp(byte[] data) {
            // Capacity is one more than the byte count, which leaves room for a terminating zero.
            StringBuilder dest = new StringBuilder(data.Length + 1);
            // Returning early here avoids indexing data[0] on an empty array, which would throw.
            if (data.Length == 0) return "";
            bytetostring(dest, ref data[0], data.Length);
            return dest.ToString();
        }

        private static byte[] stringtobyte_csharp(string data) {
            // One byte is allocated per character. An empty string would make dest[0] throw, which
            // is why tounicode checks the length first.
            byte[] dest = new byte[data.Length];
            stringtobyte(ref dest[0], data, data.Length);
            return dest;
        }

        public static string toutf8(string data) {
            // For example, "é" becomes the two bytes C3 A9, so bytetostring receives a length of
            // 2.
            byte[] utf8 = Encoding.UTF8.GetBytes(data);
            return bytetostring_csharp(utf8);
        }

        public static string tounicode(string data) {
            UTF8Encoding utf8c = new UTF8Encoding();
            if (data.Length == 0)
                return "";
            byte[] utf8 = stringtobyte_csharp(data);
            // The bytes are decoded as UTF-8, which undoes what toutf8 produced.
            return utf8c.GetString(utf8);
        }
    }
}
