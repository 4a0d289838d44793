/*
 * Builds PDFs in memory with PdfPig's writer and checks what DocumentLoaderPdf makes of them. The
 * tests cover heading and reference flags, sentence splits across lines, keeping two columns
 * apart, and password-protected and missing files. Describe turns a loaded Document into one
 * string, so each test compares a single expected value. The loader reports through static
 * LastError and BadPasswordError, which later calls overwrite.
 */
using System;
using System.IO;
using System.Linq;
using iTextSimilarity;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace DocDiffPro.Tests
{
    public class PdfLoaderTests
    {
        // Data/locked.pdf holds "Secret text here." and was encrypted with
        // qpdf --encrypt user owner 256 (user password "user").
        private static readonly string Locked = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "locked.pdf");

        private static string Describe(Document doc)
        {
            // Each sentence becomes H and/or R for heading and reference, then a colon and its
            // trimmed text, joined by '|'.
            return string.Join("|", doc.sentences.Select(s => (s.isHeading ? "H" : "") + (s.isReference ? "R" : "") + ":" + s.ToString().Trim()));
        }

        // Writes the built PDF to a temporary file and loads it as the program does.
        private static Document Load(PdfDocumentBuilder builder)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, builder.Build());
            var doc = new Document();
            try
            {
                Assert.True(DocumentLoaderPdf.LoadFile(doc, path, null));
            }
            finally
            {
                // The temporary file is removed even when the load assertion fails.
                File.Delete(path);
            }
            return doc;
        }

        [Fact]
        public void HeadingsBodyAndReferences()
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            var page = builder.AddPage(595, 842);
            page.AddText("Introduction", 16, new PdfPoint(50, 760), font);
            page.AddText("The quick brown fox", 10, new PdfPoint(50, 730), font);
            page.AddText("jumps. A lazy dog.", 10, new PdfPoint(50, 718), font);
            page.AddText("References", 16, new PdfPoint(50, 690), font);
            page.AddText("Smith J. Paper one.", 10, new PdfPoint(50, 660), font);
            page.AddText("Doe A. Paper two.", 10, new PdfPoint(50, 640), font);
            Assert.Equal("H:Introduction|:The quick brown fox jumps.|:A lazy dog.|HR:References|R:Smith J. Paper one.|R:Doe A. Paper two.", Describe(Load(builder)));
        }

        [Fact]
        public void TwoColumnsStayApart()
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            var page = builder.AddPage(595, 842);
            string[] left = { "Left column line one goes", "here and it continues to", "the end of this column." };
            string[] right = { "Right column starts here", "and runs beside the left", "column on the same lines." };
            // The columns start at x 50 and 300 on the same baselines, so reading straight across
            // would mix them; each column is expected as one sentence.
            for (int i = 0; i < 3; ++i)
            {
                page.AddText(left[i], 10, new PdfPoint(50, 760 - 12 * i), font);
            }
            for (int i = 0; i < 3; ++i)
            {
                page.AddText(right[i], 10, new PdfPoint(300, 760 - 12 * i), font);
            }
            Assert.Equal(":Left column line one goes here and it continues to the end of this column."
                + "|:Right column starts here and runs beside the left column on the same lines.", Describe(Load(builder)));
        }

        [Fact]
        public void PasswordProtectedFile()
        {
            // Both no password and a wrong one fail with BadPasswordError set; the user password
            // then loads the text and clears the flag.
            Assert.False(DocumentLoaderPdf.LoadFile(new Document(), Locked, null));
            Assert.True(DocumentLoaderPdf.BadPasswordError);
            Assert.False(DocumentLoaderPdf.LoadFile(new Document(), Locked, "wrong"));
            Assert.True(DocumentLoaderPdf.BadPasswordError);

            var doc = new Document();
            Assert.True(DocumentLoaderPdf.LoadFile(doc, Locked, "user"));
            Assert.False(DocumentLoaderPdf.BadPasswordError);
            Assert.Equal(":Secret text here.", Describe(doc));
        }

        [Fact]
        public void MissingFile()
        {
            // LastError is static, so it is cleared first; a non-empty value afterwards can then
            // only have come from this call.
            DocumentLoaderPdf.LastError = string.Empty;
            Assert.False(DocumentLoaderPdf.LoadFile(new Document(), Path.Combine(Path.GetTempPath(), "no-such-file.pdf"), null));
            Assert.False(DocumentLoaderPdf.BadPasswordError);
            Assert.NotEmpty(DocumentLoaderPdf.LastError);
        }
    }
}
