/*
 * Round-trips a short combat-area text through the app's BZip2 Compress and Decompress. It checks
 * that compression changes the bytes and that decompression restores them exactly; the extern
 * alias reaches the BZip2 class inside the app assembly.
 */
extern alias LanreMexApp;

using System.IO;
using System.Text;
using Xunit;
using BZip2 = LanreMexApp::ICSharpCode.SharpZipLib.BZip2.BZip2;

namespace LanreMex.Tests
{
    public class BZip2Tests
    {
        [Fact]
        public void compressThenDecompress_givesTheSameBytes()
        {
            byte[] data = Encoding.ASCII.GetBytes("CombatArea.addAreaPoint -512/-512\nCombatArea.addAreaPoint 512/512\n");
            MemoryStream compressed = new MemoryStream();
            BZip2.Compress(new MemoryStream(data), compressed, false, 9);
            Assert.NotEqual(data, compressed.ToArray());

            // Passing false leaves the output stream open, so it can be rewound here and
            // Decompress reads from byte 0.
            compressed.Position = 0;
            MemoryStream output = new MemoryStream();
            BZip2.Decompress(compressed, output, false);
            Assert.Equal(data, output.ToArray());
        }
    }
}
