/*
 * Finds, for each sentence of a paraphrase document, the original sentence it most likely copies,
 * and counts the shared words. Every sentence on both sides is first reset: its comparison bits
 * are masked, its skip status is recomputed and its SimHash is built if missing. Each paraphrase
 * sentence is then matched to the nearest original by SimHash Hamming distance under
 * HammingDistThreshold. That pair is diffed with Myers.Graph, which sets SetBit on the matched
 * tokens. If no non-redundant word is shared, the pair is dropped and the token bits are restored
 * from the backup taken just before the diff.
 */
using System.Collections.Generic;

namespace iTextSimilarity
{
    public sealed class SimilarityEvaluator
    {
        /// <summary>
        /// Candidates must be strictly below this distance, so with the default a pair at distance
        /// exactly 12 is not matched.
        /// </summary>
        public int HammingDistThreshold { get; set; } = 12;
        private EvaluationOptions m_opts;
        /// <summary>
        /// Optional; when set, the document overload reports whole-number percentages through it,
        /// starting with 0.
        /// </summary>
        public System.ComponentModel.BackgroundWorker Worker;

        public SimilarityEvaluator(EvaluationOptions opts)
        {
            this.m_opts = opts;
            HammingDistThreshold = 12;
        }

        /// <summary>
        /// The first list becomes the Graph's Y side. In the result, tokens only in src are copies
        /// flagged isDeleted, tokens only in dest are flagged isAdded, and matched tokens carry
        /// SetBit; the result can be null when GetSES finds no path.
        /// </summary>
        public List<Token> Evaluate(List<Token> src, List<Token> dest)
        {
            Myers.Graph graph = new Myers.Graph(src, dest, this.m_opts);
            return graph.GetSES();
        }

        public int Evaluate(Sentence src, Sentence dest)
        {
            // The diff ORs SetBit into commonFlag on both sides, so the prior value is saved first
            // and the document overload can roll back a rejected match.
            foreach (var item in src.tokens)
                item.commonFlagBak = item.commonFlag;

            foreach (var item in dest.tokens)
                item.commonFlagBak = item.commonFlag;

            Myers.Graph graph = new Myers.Graph(src.tokens, dest.tokens, this.m_opts);
            // The edit script is stored on the dest sentence in the slot for this comparison, so
            // DocIndex must be below the 64-entry array size.
            dest.SES[this.m_opts.DocIndex] = graph.GetSES();
            return Token.CountCommonWords(dest.tokens, this.m_opts.DocIndex);
        }

        public int Evaluate(Document original, Document paraphrase)
        {
            // similarCount sums the common-word counts of accepted matches, not the number of
            // matched sentences.
            int similarCount = 0;
            int progressPercentage = 0;
            if (Worker != null) Worker.ReportProgress(0);

            foreach (var sentence in original.sentences)
            {
                foreach (var tok in sentence.tokens)
                    tok.commonFlag &= this.m_opts.BitMask;

                sentence.copiedby = null;
                sentence.isTemplyIgnored = sentence.isIgnored;
                if (this.m_opts.IgnoreQuotation && sentence.isQuotation) sentence.isTemplyIgnored = true;
                if (this.m_opts.IgnoreReference && sentence.isReference) sentence.isTemplyIgnored = true;
                // The SimHash is built lazily here; the inner loop below relies on every original
                // sentence having a non-null simHash after this pass.
                if (sentence.simHash == null) sentence.simHash = new SimHash(sentence.tokens);
            }

            int n = 0;
            int total = paraphrase.sentences.Count;
            foreach (Sentence sentence in paraphrase.sentences)
            {
                foreach (var tok in sentence.tokens)
                    tok.commonFlag &= this.m_opts.BitMask;

                sentence.similarTo[m_opts.DocIndex] = null;
                sentence.SES[m_opts.DocIndex] = null;
                sentence.isTemplyIgnored = sentence.isIgnored;
                if (this.m_opts.IgnoreQuotation && sentence.isQuotation) sentence.isTemplyIgnored = true;
                if (this.m_opts.IgnoreReference && sentence.isReference) sentence.isTemplyIgnored = true;
                if (sentence.simHash == null) sentence.simHash = new SimHash(sentence.tokens);

                // A zero hash is treated as having no content to compare, so such sentences are
                // never matched, on either side.
                if (!sentence.isTemplyIgnored && sentence.simHash.Value != 0)
                {
                    Sentence mstSimilarSentence = null;
                    // Starting the running minimum at the threshold enforces the cutoff; because
                    // the test is strict, on equal distances the earlier original sentence wins.
                    int mstHammingDist = this.HammingDistThreshold;
                    foreach (Sentence item in original.sentences)
                    {
                        if (!item.isTemplyIgnored && item.simHash.Value != 0)
                        {
                            int hammingDist = sentence.simHash.GetHammingDistance(item.simHash);
                            if (hammingDist < mstHammingDist)
                            {
                                mstHammingDist = hammingDist;
                                mstSimilarSentence = item;
                            }
                        }
                    }

                    if (mstSimilarSentence != null)
                    {
                        int nCommon = this.Evaluate(mstSimilarSentence, sentence);
                        bool bHasCommonWords = false;
                        if (nCommon > 0)
                        {
                            // Check Redundant Words:
                            foreach (var tok in sentence.tokens)
                            {
                                // Only Word and NonEngChar tokens with SetBit decide acceptance;
                                // shared numbers, symbols and words that WhiteList.IsRedundant
                                // rejects alone do not make the pair similar.
                                if ((tok.commonFlag & this.m_opts.SetBit) != 0)
                                {
                                    if (tok.tokenType == Token.Word)
                                    {
                                        if (WhiteList.IsRedundant(tok.str)) continue;
                                        bHasCommonWords = true;
                                        break;
                                    }
                                    else if (tok.tokenType == Token.NonEngChar)
                                    {
                                        if (WhiteList.IsRedundant(tok.chr)) continue;
                                        bHasCommonWords = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (bHasCommonWords)
                        {
                            sentence.similarTo[m_opts.DocIndex] = mstSimilarSentence;
                            // If several paraphrase sentences pick the same original, the last one
                            // processed is left in copiedby.
                            mstSimilarSentence.copiedby = sentence;
                            similarCount += nCommon;
                        }
                        else
                        {
                            // Rejected pair: the bits the diff just set are rolled back on both
                            // sentences so they do not appear as common.
                            sentence.similarTo[m_opts.DocIndex] = null;
                            // recover the vector (bit vector)
                            foreach (var tok in sentence.tokens)
                                tok.commonFlag = tok.commonFlagBak;
                            foreach (var tok in mstSimilarSentence.tokens)
                                tok.commonFlag = tok.commonFlagBak;
                            // The edit script lives on the paraphrase sentence, so it is cleared
                            // there.
                            sentence.SES[this.m_opts.DocIndex] = null;

                        }
                    }
                }
                n++;
                if (Worker != null)
                {
                    // Integer division, e.g. n = 3 of total = 8 gives 37; a report is sent only
                    // when this value changes.
                    int percentage = n * 100 / total;
                    if (percentage != progressPercentage)
                    {
                        progressPercentage = percentage;
                        Worker.ReportProgress(percentage);
                    }
                }
            }

            return similarCount;
        }
    }
}
