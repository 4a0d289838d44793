// Part of a small replacement for the NPOI HWPF that DocumentLoaderW2003 uses: one style of the
// style sheet, of which only the name is kept.
namespace NPOI.HWPF.Model
{
    public class StyleDescription
    {
        private readonly string m_name;

        internal StyleDescription(string name)
        {
            m_name = name;
        }

        public string GetName()
        {
            return m_name;
        }
    }
}
