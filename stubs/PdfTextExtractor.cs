// Stand-in for iTextSharp 5's iTextSharp.text.pdf.parser.PdfTextExtractor, which the served
// iTextSharp.LGPLv2.Core does not have. It reads the page's content stream with the package's
// PdfContentParser and gives the strings that the text operators Tj, TJ, ' and " show, one line
// per BT...ET block. Compiled into the program (src/FileOnService.csproj links it).
using System.Collections.Generic;
using System.Text;

namespace iTextSharp.text.pdf.parser
{
    public static class PdfTextExtractor
    {
        public static string GetTextFromPage(PdfReader reader, int page)
        {
            var text = new StringBuilder();
            var parser = new PdfContentParser(new PrTokeniser(reader.GetPageContent(page)));
            var operands = new List<PdfObject>();
            while (parser.Parse(operands).Count > 0)
            {
                string op = operands[operands.Count - 1].ToString();
                if (op == "Tj" || op == "'" || op == "\"")
                    text.Append(((PdfString)operands[operands.Count - 2]).ToUnicodeString());
                else if (op == "TJ")
                {
                    foreach (var shown in ((PdfArray)operands[0]).ArrayList)
                        if (shown is PdfString s) text.Append(s.ToUnicodeString());
                }
                else if (op == "ET")
                    text.AppendLine();
            }
            return text.ToString();
        }
    }
}
