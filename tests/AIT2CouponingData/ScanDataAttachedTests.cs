using AIT2CouponingData;
using DAL;
using Xunit;

namespace Tests.AIT2CouponingData
{
    public class ScanDataAttachedTests
    {
        /// <summary>
        /// Ein Dokument gilt als geändert, wenn die Drehung von der gespeicherten abweicht oder die Bilddaten anders sind.
        /// </summary>
        [Theory]
        [InlineData(90, new byte[] { 1, 2, 3 }, false)]
        [InlineData(180, new byte[] { 1, 2, 3 }, true)]
        [InlineData(90, new byte[] { 1, 2, 4 }, true)]
        [InlineData(90, new byte[] { 1, 2 }, true)]
        public void HasDocumentChanged(int rotation, byte[] original, bool erwartet)
        {
            var sd = new ScanDataAttached { DBDokument = new Dokument { Rotation = 90 }, ImageBytes = new byte[] { 1, 2, 3 }, Rotation = rotation };
            Assert.Equal(erwartet, sd.HasDocumentChanged(original));
        }
    }
}
