/*
 * Checks the comparison engine and the pieces under it: the tokenizer, sentence segmenter, edit
 * script and SimHash. SimilarityEvaluator marks the shared tokens of a paraphrase and an original
 * with one bit per original in commonFlag. Document derives its word counts from those bits. Slot
 * chooses, through DocIndex, which original's bit a comparison sets.
 */
using System.Collections.Generic;
using System.Linq;
using iTextSimilarity;
using Xunit;

namespace DocDiffPro.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Original has sentences of 13 and 9 words. Paraphrase keeps the first with "jumps"
        /// changed to "leaps" and replaces the second with an unrelated 7-word sentence.
        /// </summary>
        const string Original = "The quick brown fox jumps over the lazy dog near the river bank. Cats sleep all day long in warm sunny places.";
        const string Paraphrase = "The quick brown fox leaps over the lazy dog near the river bank. Mountains rise above the quiet valley floor.";

        static int Compare(Document original, Document paraphrase, EvaluationOptions opts)
        {
            return new SimilarityEvaluator(opts).Evaluate(original, paraphrase);
        }

        static EvaluationOptions Slot(int index)
        {
            var opts = new EvaluationOptions();
            opts.DocIndex = index;
            return opts;
        }

        [Fact]
        public void ParaphraseSharesWordsAndUnrelatedTextSharesNone()
        {
            var paraphrase = new Document(Paraphrase);
            var opts = Slot(0);
            // 12 of the first sentence's 13 words match, all but "leaps" at token 4. The second
            // sentence shares "the" yet gets no flags, and the paraphrase has 13 + 7 = 20 words.
            Assert.Equal(12, Compare(new Document(Original), paraphrase, opts));
            Assert.Equal(12, paraphrase.CountCommonWords(opts, 0));
            Assert.Equal(20, paraphrase.CountWords(opts));
            Assert.Equal(0, paraphrase.sentences[1].tokens.Count(t => t.commonFlag != 0));
            Assert.Equal(0UL, paraphrase.sentences[0].tokens[4].commonFlag);

            var unrelated = new Document("Mountains rise above the quiet valley floor.");
            Assert.Equal(0, Compare(new Document("Cats sleep all day long in warm sunny places."), unrelated, opts));
        }

        [Fact]
        public void TwoOriginalsKeepSeparateBitsAndTheTotalCountsOnce()
        {
            var paraphrase = new Document(Paraphrase);
            var first = new Document(Original);
            var second = new Document(Original);
            // Slot 0 sets bit 1 and slot 1 sets bit 2, so a paraphrase token matched by both reads
            // 3 while each original keeps only its own bit; the total counts each word once, 12
            // rather than 24.
            Compare(first, paraphrase, Slot(0));
            Compare(second, paraphrase, Slot(1));

            Assert.Equal(3UL, paraphrase.sentences[0].tokens[0].commonFlag);
            Assert.Equal(1UL, first.sentences[0].tokens[0].commonFlag);
            Assert.Equal(2UL, second.sentences[0].tokens[0].commonFlag);
            Assert.Equal(12, paraphrase.CountCommonWords(Slot(1), 1));
            Assert.Equal(12, paraphrase.CountTotalCommonWords(Slot(0)));
        }

        [Fact]
        public void MatchOfWhiteListWordsOnlyIsDroppedAndRestored()
        {
            var original = new Document("It is in the box.");
            var paraphrase = new Document("It is in the car.");
            // The only shared words are It, is, in and the, which the test expects to give no
            // match: similarTo stays null and every flag is cleared again.
            Assert.Equal(0, Compare(original, paraphrase, Slot(0)));
            Assert.Null(paraphrase.sentences[0].similarTo[0]);
            Assert.All(paraphrase.sentences[0].tokens.Concat(original.sentences[0].tokens), t => Assert.Equal(0UL, t.commonFlag));
        }

        [Fact]
        public void IdenticalChineseSentencesBeginningWithAWhiteListCharacterMatch()
        {
            var paraphrase = new Document("我們喜歡這本書。");
            // All seven characters before the full stop are expected to count as common words.
            Assert.Equal(7, Compare(new Document("我們喜歡這本書。"), paraphrase, Slot(0)));
            Assert.NotNull(paraphrase.sentences[0].similarTo[0]);
        }

        [Fact]
        public void QuotationsAndReferencesAreLeftOutWhenIgnored()
        {
            const string quoted = "He said “the quick brown fox jumps over the lazy dog”";
            Assert.True(new Document(quoted).sentences[0].isQuotation);
            // With default options the whole quoted sentence is skipped; with quotations allowed,
            // all 11 words match: He and said plus the 9 quoted ones.
            Assert.Equal(0, Compare(new Document(quoted), new Document(quoted), Slot(0)));
            var opts = Slot(0);
            opts.IgnoreQuotation = false;
            Assert.Equal(11, Compare(new Document(quoted), new Document(quoted), opts));

            var reference = new Document(Original);
            reference.sentences[0].isReference = true;
            // Marking the paraphrase's 13-word first sentence as a reference leaves only the
            // identical 9-word second one. opts already lets quotations in, and allowing
            // references brings back 13 + 9 = 22.
            Assert.Equal(9, Compare(new Document(Original), reference, Slot(0)));
            Assert.Equal(9, reference.CountWords(Slot(0)));
            opts.IgnoreReference = false;
            Assert.Equal(22, Compare(new Document(Original), reference, opts));
        }

        [Fact]
        public void TokenizerKeepsNumbersAbbreviationsUrlsAndQuotations()
        {
            // Expects decimal and thousands-separated numbers, a leading minus, the abbreviation
            // "Dr." and a whole URL to stay single tokens, and a sentence period to split off.
            // Each Chinese character and curly quote is its own token. Single-character tokens
            // have no str, so chr is shown instead.
            var tokens = TokenSerializer.Tokenize("Pi is 3.14, 1,000 and -5. Dr. Who at http://a.example/x?y=1 說“hi”");
            var texts = tokens.Select(t => t.str ?? t.chr.ToString()).ToArray();
            Assert.Equal(new[] { "Pi", "is", "3.14", ",", "1,000", "and", "-5", ".", "Dr.", "Who", "at", "http://a.example/x?y=1", "說", "“", "hi", "”" }, texts);
            Assert.Equal(Token.Number, tokens[2].tokenType);
            Assert.Equal(Token.NonEngChar, tokens[12].tokenType);
            Assert.True(tokens[13].isOpenQuotation);
            Assert.True(tokens[15].isCloseQuotation);
            Assert.True(tokens[0].isSpaced);
        }

        [Fact]
        public void SegmenterKeepsMarkRunsAndSplitsByReturn()
        {
            // A run of marks like "?!" stays with its sentence, "Dr." does not end one, and the
            // last sentence's text ends in a newline. SegmentByReturn splits only at the line
            // break and flags the line that had it.
            var sentences = SentenceSegmenter.Segment(TokenSerializer.Tokenize("Really?! Yes. Dr. Who came"));
            Assert.Equal(new[] { "Really?! ", "Yes. ", "Dr. Who came\n" }, sentences.Select(s => s.ToString()).ToArray());

            var lines = SentenceSegmenter.SegmentByReturn(TokenSerializer.Tokenize("One. Two\nThree"));
            Assert.Equal(2, lines.Count);
            Assert.True(lines[0].carryReturn);
            Assert.Equal("Three", lines[1].ToString());
        }

        [Fact]
        public void EditScriptMarksAddedDeletedAndCommonTokens()
        {
            var src = TokenSerializer.Tokenize("a b c");
            var dest = TokenSerializer.Tokenize("a x c");
            List<Token> ses = new SimilarityEvaluator(Slot(0)).Evaluate(src, dest);
            // Expects a common, b deleted, x added, then c common; bit 1 is set on a in the source
            // and on c in the destination, and on neither b nor x.
            Assert.Equal(new[] { "a", "-b", "+x", "c" }, ses.Select(t => (t.isAdded ? "+" : t.isDeleted ? "-" : "") + t.str).ToArray());
            Assert.Equal(1UL, src[0].commonFlag & dest[2].commonFlag);
            Assert.Equal(0UL, src[1].commonFlag | dest[1].commonFlag);
        }

        [Fact]
        public void SimHashOfEqualTextsHasNoDistanceAndHexRoundTrips()
        {
            var a = new SimHash(TokenSerializer.Tokenize(Original));
            // Equal token lists must give equal hashes, and the hex form must parse back to the
            // same 64-bit value.
            Assert.Equal(0, a.GetHammingDistance(new SimHash(TokenSerializer.Tokenize(Original))));
            Assert.Equal(a.Value, SimHash.ToUInt64(SimHash.ToHexString(a.Value)));
        }
    }
}
