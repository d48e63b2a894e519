/*
 * Checks Pdf's counts on files made by Stand.Pdf, one page per text. A missing file must leave
 * every count at zero instead of throwing.
 */
using FileOnService.Models;
using System.IO;
using Xunit;

namespace FileOnService.Tests
{
    public class PdfTests
    {
        [Fact]
        public void CountsPagesWordsAndSize()
        {
            string path = Stand.Pdf(Path.Combine(Stand.TempDir(), "a.pdf"), "one two three", "four five");
            var pdf = new Pdf(path);
            Assert.Equal(2, pdf.pageSum);
            // The line break between the pages separates "three" and "four".
            Assert.Equal(5, pdf.pdfWords);
            // pdfFileSize is the file's length in bytes, compared as int.
            Assert.Equal((int)new FileInfo(path).Length, pdf.pdfFileSize);
        }

        [Fact]
        public void MissingFileLeavesZero()
        {
            var pdf = new Pdf(Path.Combine(Stand.TempDir(), "none.pdf"));
            Assert.Equal(0, pdf.pageSum + pdf.pdfWords + pdf.pdfFileSize);
        }
    }
}
