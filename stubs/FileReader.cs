// Stand-in for Hnx8.ReadJEnc's FileReader, which no package registry serves: it reads a file and
// decodes it in the encoding it detects (a byte-order mark first, else UTF-8 when the bytes are
// valid UTF-8, else Shift_JIS).
using System;
using System.IO;
using System.Text;

namespace Hnx8.ReadJEnc
{
    public class FileReader : IDisposable
    {
        public string Text { get; private set; }

        public FileReader(FileInfo file)
        {
        }

        public void Read(FileInfo file)
        {
            byte[] bytes = File.ReadAllBytes(file.FullName);
            Encoding encoding = null;
            int preambleLength = 0;
            foreach (var withMark in new Encoding[] { new UTF8Encoding(true), new UTF32Encoding(false, true), Encoding.Unicode, Encoding.BigEndianUnicode })
            {
                var preamble = withMark.GetPreamble();
                if (bytes.AsSpan().StartsWith(preamble))
                {
                    encoding = withMark;
                    preambleLength = preamble.Length;
                    break;
                }
            }
            if (encoding == null)
            {
                try
                {
                    encoding = new UTF8Encoding(false, true);
                    encoding.GetCharCount(bytes);
                }
                catch (DecoderFallbackException)
                {
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    encoding = Encoding.GetEncoding("shift_jis");
                }
            }
            Text = encoding.GetString(bytes, preambleLength, bytes.Length - preambleLength);
        }

        public void Dispose()
        {
        }
    }
}
