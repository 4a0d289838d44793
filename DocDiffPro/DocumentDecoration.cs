/*
 * Supplies shared WPF text styles for displaying comparison results: font sizes, a lazily built
 * red underline and an empty decoration set. It also has a method that colors and underlines a
 * token's Run from the token's common and modified flags. SetRunStyle hands every run one of the
 * same two decoration collections instead of building new ones.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using iTextSimilarity;

namespace DocDiffPro
{
    /// <summary>
    /// The class handles text style for compare results
    /// </summary>
    internal static class DocumentDecoration
    {
        public static readonly double TextSize = 14;
        public static readonly double HeadingTextSize = 18;
        public static readonly double FileNameTextSize = 10;
        private static TextDecorationCollection m_empty = null;
        private static TextDecorationCollection m_underline = null;

        /// <summary>
        /// the instance to specify underlining
        /// </summary>
        public static TextDecorationCollection Underline
        {
            get
            {
                // Built once, on first access, and then shared by every underlined run. It is a
                // red pen of width 1, with its thickness scaled by the font's recommended value.
                if (m_underline == null)
                {
                    m_underline = new TextDecorationCollection();
                    TextDecoration underline = new TextDecoration();
                    underline.Pen = new Pen(Brushes.Red, 1);
                    underline.PenThicknessUnit = TextDecorationUnit.FontRecommended;
                    underline.Location = TextDecorationLocation.Underline;
                    m_underline.Add(underline);
                }
                return m_underline;
            }
        }

        public static TextDecorationCollection Empty
        {
            get
            {
                if (m_empty == null)
                {
                    m_empty = new TextDecorationCollection();
                }
                return m_empty;
            }
        }

        /// <summary>
        /// Only tokens whose visualObj is a Run are styled; anything else is left untouched. With
        /// options, only opts.SetBit decides red text and underline. Without options, any set bit
        /// counts, so a token shared with any compared document turns red. Both properties are
        /// always reassigned, so restyling a run for a different SetBit replaces its earlier look.
        /// </summary>
        public static void SetRunStyle(Token t, Brush defaultColor, EvaluationOptions opts)
        {
            if (t.visualObj is Run)
            {
                Run run = (Run)t.visualObj;

                if (opts != null)
                {
                    if ((t.commonFlag & opts.SetBit) != 0)
                    {
                        run.Foreground = Brushes.Red;
                    }
                    else
                    {
                        run.Foreground = defaultColor;
                    }

                    if ((t.modifiedFlag & opts.SetBit) != 0)
                    {
                        run.TextDecorations = DocumentDecoration.Underline;
                    }
                    else
                    {
                        run.TextDecorations = DocumentDecoration.Empty;
                    }
                }
                else
                {
                    if (t.commonFlag != 0)
                    {
                        run.Foreground = Brushes.Red;
                    }
                    else
                    {
                        run.Foreground = defaultColor;
                    }

                    if (t.modifiedFlag != 0)
                    {
                        run.TextDecorations = DocumentDecoration.Underline;
                    }
                    else
                    {
                        run.TextDecorations = DocumentDecoration.Empty;
                    }
                }
            }
        }
    }
}
