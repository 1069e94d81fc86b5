using System.Text;
using VeldaRel.Bridger.Common;
using Xunit;

namespace VeldaRel.Tests
{
    /// <summary>
    /// The UTF-8 text the native engine exchanges with the app.
    /// </summary>
    public class BridgerTests
    {
        [Fact]
        public void FixedBuffer_RoundTripsText_AndCutsLongTextBeforeTheLastByte()
        {
            // The result is always the requested size, 260 bytes here, whatever the text's length.
            var bytes = DradarelStringConverter.UnicodeStringToUtf8Bytes("三角形 abc", 260);
            Assert.Equal(260, bytes.Length);
            Assert.Equal("三角形 abc", DradarelStringConverter.Utf8BytesToUnicodeString(bytes));

            var cut = DradarelStringConverter.UnicodeStringToUtf8Bytes(new string('a', 300), 260);
            // Longer text keeps 259 bytes and leaves the last byte 0 as terminator.
            Assert.Equal(0, cut[259]);
            Assert.Equal(new string('a', 259), DradarelStringConverter.Utf8BytesToUnicodeString(cut));
        }

        [Fact]
        public void Utf8Pointer_IsReadBackAsTheSameString()
        {
            var converter = new String2Utf8PtrConverter("课件-Ω");
            Assert.Equal("课件-Ω", DradarelStringConverter.Utf8IntPtrToUnicodeString(converter.Ptr()));
            // Each UTF-8 byte is written as lower-case %xx; this character takes three bytes.
            Assert.Equal("%e8%af%be", "课".GetUrlUtf8String());
        }
    }
}
