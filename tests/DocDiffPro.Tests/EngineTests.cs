using System.Collections.Generic;
using iTextSimilarity;
using Xunit;

namespace DocDiffPro.Tests
{
    public class EngineTests
    {
        [Fact]
        public void Smoke()
        {
            var doc = new Document("Hello world. Bye.");
            Assert.Equal(2, doc.sentences.Count);
        }
    }
}
