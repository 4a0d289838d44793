/*
 * Checks the DOCX report output. Two documents are compared with SimilarityEvaluator. The
 * evaluated one is then rendered by DocxDocumentBuilder three times: into the first cell of a
 * one-row table for slot 1, into the second cell for slot 0, and into the document body. The
 * assertions require heading runs to be bold and black. In slot 1, words shared with the original
 * must be FF0000 and other words 404040.
 */
using System.Linq;
using iTextSimilarity;
using NPOI.XWPF.UserModel;
using Xunit;
using Document = iTextSimilarity.Document;

namespace DocDiffPro.Tests
{
    public class ReportTests
    {
        [Fact]
        public void DocxReportColoursSharedWordsOfTheSlotAndBoldsHeadings()
        {
            var original = new Document("The quick brown fox jumps over the lazy dog near the river bank.");
            var evaluated = new Document("Report. The quick brown fox leaps over the lazy dog near the river bank.");
            // The test expects the marked first sentence, "Report. ", to become its own bold
            // paragraph ahead of the body sentence, giving two paragraphs in the cell.
            evaluated.sentences[0].isHeading = true;
            var opts = new EvaluationOptions();
            opts.DocIndex = 1;
            new SimilarityEvaluator(opts).Evaluate(original, evaluated);

            var xDoc = new XWPFDocument();
            XWPFTable xTab = xDoc.CreateTable(1, 2);
            new DocxDocumentBuilder(evaluated, 1).ToXWPFDocument(new DocxTableCellProvider(xTab.GetRow(0).GetCell(0)));
            new DocxDocumentBuilder(evaluated, 0).ToXWPFDocument(new DocxTableCellProvider(xTab.GetRow(0).GetCell(1)));

            var cell = xTab.GetRow(0).GetCell(0);
            Assert.Equal(2, cell.Paragraphs.Count);
            Assert.Equal("Report. ", cell.Paragraphs[0].Text);
            Assert.All(cell.Paragraphs[0].Runs, r => Assert.True(r.IsBold));
            // Each word is its own run that keeps its trailing space, so run 1 is "quick " and run
            // 4 is "leaps ", and text plus colour reads "quick FF0000".
            var colours = cell.Paragraphs[1].Runs.Select(r => r.Text + r.GetColor()).ToArray();
            Assert.Equal("quick FF0000", colours[1]);
            Assert.Equal("leaps 404040", colours[4]);
            Assert.Equal("000000", cell.Paragraphs[0].Runs[0].GetColor());
            Assert.All(xTab.GetRow(0).GetCell(1).Paragraphs[1].Runs, r => Assert.NotEqual("FF0000", r.GetColor()));

            // The builder made without a slot number is expected to colour the body sentence just
            // as slot 1 did.
            new DocxDocumentBuilder(evaluated).ToXWPFDocument(new DocxDocumentProvider(xDoc));
            Assert.Equal("quick FF0000", xDoc.Paragraphs[1].Runs[1].Text + xDoc.Paragraphs[1].Runs[1].GetColor());
        }
    }
}
