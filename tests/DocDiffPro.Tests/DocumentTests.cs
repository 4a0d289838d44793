/*
 * Checks Document and its Word loader: how a .docx file becomes sentences flagged as headings and
 * references, how the title is picked, which sentences word counts leave out, and how sentences
 * render as HTML. Each test builds its input in memory or in a temporary file.
 */
using System.IO;
using System.Linq;
using iTextSimilarity;
using NPOI.XWPF.UserModel;
using Document = iTextSimilarity.Document;
using Xunit;

namespace DocDiffPro.Tests
{
    public class DocumentTests
    {
        /// <summary>
        /// Arguments come in pairs of style and text, one paragraph per pair; a null style keeps
        /// the default, and an odd count would index past the array. The ".docx" suffix names a new
        /// file beside the empty one GetTempFileName creates.
        /// </summary>
        static string WriteDocx(params string[] styleAndText)
        {
            var xdoc = new XWPFDocument();
            for (int i = 0; i < styleAndText.Length; i += 2)
            {
                XWPFParagraph p = xdoc.CreateParagraph();
                if (styleAndText[i] != null) p.Style = styleAndText[i];
                p.CreateRun().SetText(styleAndText[i + 1]);
            }
            string path = Path.GetTempFileName() + ".docx";
            using (var fs = File.Create(path)) xdoc.Write(fs);
            return path;
        }

        [Fact]
        public void DocxLoaderMarksHeadingsBodyAndReferences()
        {
            // Expects the first body paragraph to split into two sentences, everything from the
            // "References" heading on to be marked as reference, and the title to be the first
            // heading with a trailing space.
            string path = WriteDocx("Heading1", "Shared Words", null, "Foxes run fast. Dogs sleep.", null, "Birds sing.",
                "Heading1", "References", null, "Smith, A. Foxes. 2001", null, "Jones, B. Dogs. 1999");
            var doc = new Document();
            Assert.True(DocumentLoaderW2007.LoadFile(doc, path));

            Assert.Equal(new[] { "Shared Words", "Foxes run fast. ", "Dogs sleep.", "Birds sing.", "References", "Smith, A. Foxes. 2001", "Jones, B. Dogs. 1999" },
                doc.sentences.Select(s => s.ToString().TrimEnd('\n')).ToArray());
            Assert.Equal(new[] { true, false, false, false, true, false, false }, doc.sentences.Select(s => s.isHeading).ToArray());
            Assert.Equal(new[] { false, false, false, false, true, true, true }, doc.sentences.Select(s => s.isReference).ToArray());
            Assert.Equal("Shared Words ", doc.FindTitle());
        }

        [Fact]
        public void DocxLoaderRefusesAnotherFormat()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "plain text");
            Assert.False(DocumentLoaderW2007.LoadFile(new Document(), path));
            Assert.NotEmpty(DocumentLoaderW2007.LastError);
        }

        [Fact]
        public void TitleFallsBackToTheFirstSentenceCutTo80()
        {
            // Thirty four-letter words, 29 spaces and a period make 150 characters, so the title
            // keeps the first 80 and adds "...".
            string longSentence = string.Join(" ", Enumerable.Repeat("word", 30)) + ".";
            string title = new Document(longSentence + " Next.").FindTitle();
            Assert.Equal(longSentence.Substring(0, 80) + "...", title);
            Assert.Equal(string.Empty, new Document(string.Empty).FindTitle());
        }

        [Fact]
        public void WordCountLeavesOutIgnoredQuotationAndReferenceSentences()
        {
            // Four sentences of 3, 2, 2 and 1 words: the quoted one, then the reference and the
            // ignored one set below. Defaults count 3; letting quotations in gives 5, adding
            // references gives 7, and the ignored sentence is never counted.
            var doc = new Document("One two three. “Four five.” Six seven. Eight.");
            doc.sentences[2].isReference = true;
            doc.sentences[3].isIgnored = true;
            var opts = new EvaluationOptions();
            Assert.Equal(3, doc.CountWords(opts));
            opts.IgnoreQuotation = false;
            Assert.Equal(5, doc.CountWords(opts));
            opts.IgnoreReference = false;
            Assert.Equal(7, doc.CountWords(opts));
        }

        [Fact]
        public void HtmlUsesH1ForTheFirstHeadingRunThenH2AndEscapes()
        {
            // Expects h1 for the first heading and h2 for later ones, spaces as &nbsp;, the & and
            // the added < and > symbol tokens escaped, and a closing <br />.
            var doc = new Document("Title. Body a & b. Second. Text.");
            doc.sentences[0].isHeading = true;
            doc.sentences[2].isHeading = true;
            foreach (char c in "<>")
            {
                doc.sentences[1].tokens.Add(new Token { tokenType = Token.Symbol, chr = c });
            }
            string html = doc.ToHtml();
            Assert.Contains("<h1>Title.&nbsp;</h1>Body&nbsp;a&nbsp;&amp;&nbsp;b.&nbsp;&lt;&gt;<h2>Second.&nbsp;</h2>Text.<br />", html);
        }
    }
}
