/*
 * Opens a PDF with iTextSharp only inside the path constructor and keeps numbers read from it: the
 * page count, a word count from the extracted text, and the file length. On success the reader is
 * closed before the constructor returns, so the get-only properties hold the result. A missing or
 * unreadable file leaves every count at 0 and isPdfInUse false.
 */
using iTextSharp.text.pdf.parser;
using iTextSharp.text.pdf;
using System;
using System.Text;
using System.IO;

namespace FileOnService.Models
{
    class Pdf : IDisposable
    {
        public string pdfPath { get; set; }
        public int pageSum { get; }
        public int pdfFileSize { get; }
        public int pdfWords { get; }
        /// <summary>
        /// True only when the PdfReader opened without throwing.
        /// </summary>
        public bool isPdfInUse { get; }
        public PdfReader pr { get; set; }

        public Pdf()
        {

            }
        public Pdf(string path)
        {
            isPdfInUse=false;
            // A missing path is skipped without error, leaving every count at 0.
            if (!File.Exists(path)) { }
            else
            {
                try
                {
                    pr = new PdfReader(path);
                    isPdfInUse = true;
                }
                catch (Exception)
                {
                    if (pr != null) { pr.Close(); pr.Dispose(); }
                    return;
                }
                pdfPath = path;
                // pageSum must be set before words are counted, because GetAllContent loops from
                // page 1 to pageSum; for a 3-page file it reads pages 1, 2 and 3.
                pageSum = GetPages();

                pdfWords = GetPdfWordsLength();

                pdfFileSize = (int)pr.FileLength;
                pr.Dispose();  pr.Close();  //关闭资源
            }
        }

        public string GetStr(string path)
        {
            string strRet = string.Empty;
            // Reads a whole file as text with the platform default encoding, independent of the
            // reader.
            using (StreamReader sr = new StreamReader(path, encoding: Encoding.Default)) { strRet = sr.ReadToEnd(); }
            return strRet;
        }
        internal int GetPages()
        {
            return pr.NumberOfPages;
        }
        internal int GetPdfWordsLength()
        {
            string str = GetAllContent();
            // Counts tokens between spaces and line breaks, so "a b\r\n c" gives 3; empty text gives
            // -1, not 0.
            return string.IsNullOrEmpty(str) ? -1 : str.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
        }
        internal string GetAllContent()
        {
            StringBuilder strBuild = new StringBuilder();
   
            for (int page = 1; page <= pageSum; page++)
            {
                // A page whose extraction throws is skipped, so the text can cover fewer pages
                // than pageSum.
                try { strBuild.AppendLine(PdfTextExtractor.GetTextFromPage(pr, page)); }
                catch (Exception ex) { }
            }
            return strBuild.ToString();
        }

        ~Pdf()
        {
            Dispose(false);
        }
        #region 实现IDisposable中的Dispose方法
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// No managed cleanup is done; both the finalizer path and the Dispose path only request a
        /// full garbage collection.
        /// </summary>
        protected void  Dispose(bool disposing)
        {
            if (disposing)
            {

            }
            GC.Collect();
        }
        #endregion
    }
}
