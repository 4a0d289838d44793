// A small replacement for the iText 7 document classes that DocumentLoaderPdf uses: it opens
// the file with PdfPig and hands out its pages.
using System;
using System.IO;
using UglyToad.PdfPig;

namespace iText.Kernel.Exceptions
{
    public class BadPasswordException : Exception
    {
        internal BadPasswordException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}

namespace iText.Kernel.Pdf
{
    public class ReaderProperties
    {
        internal string password;

        public ReaderProperties SetPassword(byte[] password)
        {
            // DocumentLoaderPdf sends the password as ASCII bytes.
            this.password = System.Text.Encoding.ASCII.GetString(password);
            return this;
        }
    }

    /// <summary>
    /// Reads the whole file at once, so a missing or unreadable file throws here and nothing
    /// stays open afterwards.
    /// </summary>
    public class PdfReader
    {
        internal byte[] bytes;
        internal string password;

        public PdfReader(string filename) : this(filename, new ReaderProperties())
        {
        }

        public PdfReader(string filename, ReaderProperties properties)
        {
            bytes = File.ReadAllBytes(filename);
            password = properties.password;
        }

        public void Close()
        {
            bytes = null;
        }
    }

    public class PdfPage
    {
        internal UglyToad.PdfPig.Content.Page page;

        internal PdfPage(UglyToad.PdfPig.Content.Page page)
        {
            this.page = page;
        }
    }

    public class PdfDocument
    {
        private UglyToad.PdfPig.PdfDocument m_doc;

        /// <summary>
        /// Throws BadPasswordException when the file is encrypted and the password is missing or
        /// wrong.
        /// </summary>
        public PdfDocument(PdfReader reader)
        {
            ParsingOptions options = new ParsingOptions();
            if (reader.password != null)
            {
                options.Password = reader.password;
            }
            try
            {
                m_doc = UglyToad.PdfPig.PdfDocument.Open(reader.bytes, options);
            }
            catch (UglyToad.PdfPig.Exceptions.PdfDocumentEncryptedException e)
            {
                throw new iText.Kernel.Exceptions.BadPasswordException(e.Message, e);
            }
        }

        public int GetNumberOfPages()
        {
            return m_doc.NumberOfPages;
        }

        /// <summary>
        /// Pages are numbered from 1.
        /// </summary>
        public PdfPage GetPage(int pageNum)
        {
            return new PdfPage(m_doc.GetPage(pageNum));
        }

        public void Close()
        {
            m_doc.Dispose();
        }
    }
}
