/*
 * Extends pPagamento with a FileName, which is set only after the base constructor has parsed the
 * line.
 */
namespace FiscalCore.Parsers
{
    public class pPagamentoExtended : pPagamento
    {
        public pPagamentoExtended(string contentLine, string FileName)
            : base(contentLine)
        {
            this.FileName = FileName;
        }

        public string FileName { get; set; }
    }
}
