using System;
using System.IO;
using System.Linq;
using iTextSimilarity;
using Xunit;

namespace DocDiffPro.Tests
{
    // Data/paper*.doc were made once from the .html beside them with
    // soffice --headless --infilter="HTML (StarWriter)" --convert-to doc; paper-zh.doc holds
    // Chinese text. Data/sections.doc was made once from sections.fodt beside it with
    // soffice --headless --convert-to doc: a section break ends the abstract, and a footnote
    // follows the main text. Data/hyperlink.doc was made from hyperlink.html the same way as
    // paper.doc; its body names the word HYPERLINK at a sentence end.
    public class DocLoaderTests
    {
        private static string DataPath(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        // One entry per sentence: H for heading, R for reference, then the sentence text.
        [Theory]
        [InlineData("paper.doc", "H:Measuring Shared Text|:Plagiarism checkers compare documents sentence by sentence."
            + "|:Each sentence is hashed before matching.|:Common words are counted per document.|HR:References"
            + "|R:Smith J. Text reuse detection. 2001.|R:Lee K. Fingerprinting documents. Online")]
        [InlineData("paper-zh.doc", "H:文件比對|:本文比較兩份文件。|:相同的句子會被標記。|HR:參考文獻"
            + "|R:王小明，文件比對，2001。|R:李四，相似度，2005。")]
        [InlineData("sections.doc", "H:Title Of Paper|:Abstract sentence one."
            + "|:Abstract sentence two ends the first section.|H:Introduction|:The body sentence carries a footnote."
            + "|HR:References|R:Smith J. Text reuse detection. 2001.|R:Footnote body text here.")]
        [InlineData("hyperlink.doc", "H:Field Codes|:A link is stored as a field named|:See the page for more.")]
        public void LoadsHeadingsBodyAndReferences(string name, string expected)
        {
            var doc = new Document();
            Assert.True(DocumentLoaderW2003.LoadFile(doc, DataPath(name)));
            string actual = string.Join("|", doc.sentences.Select(s =>
                (s.isHeading ? "H" : "") + (s.isReference ? "R" : "") + ":" + s.ToString().Trim()));
            Assert.Equal(expected, actual);
        }

        [Fact]
        public void NonDocFileFails()
        {
            DocumentLoaderW2003.LastError = string.Empty;
            var doc = new Document();
            Assert.False(DocumentLoaderW2003.LoadFile(doc, DataPath("paper.html")));
            Assert.NotEmpty(DocumentLoaderW2003.LastError);
            Assert.Empty(doc.sentences);
        }
    }
}
