/*
 * Holds two filtering switches, both true by default, and the bit for the compared-document index.
 * Setting DocIndex recomputes SetBit as 1 shifted by the index and BitMask as its complement, so
 * index 2 gives SetBit 4. The initial field values match index 0.
 */
namespace iTextSimilarity
{
    public class EvaluationOptions
    {
        public EvaluationOptions()
        {
            IgnoreQuotation = true;
            IgnoreReference = true;
        }

        public bool IgnoreQuotation { get; set; }

        public bool IgnoreReference { get; set; }

        public int DocIndex
        {
            get { return m_docIndex; }
            set
            {
                m_docIndex = value;
                if (m_docIndex == 0)
                {
                    m_setBit = 1;
                }
                else
                {
                    m_setBit = ((ulong)1) << m_docIndex;
                }
                m_bitMask = ~m_setBit;
            }
        }

        public ulong SetBit { get { return m_setBit; } }

        public ulong BitMask { get { return m_bitMask; } }

        private int m_docIndex;
        private ulong m_setBit = 1;
        private ulong m_bitMask = 0xFFFFFFFFFFFFFFFE;
    }
}
