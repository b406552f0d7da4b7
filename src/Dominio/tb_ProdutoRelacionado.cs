/*
 * Entity pairing a product, ProdutoID, with a related product, RelacaoProdutoID.
 */
using System.ComponentModel.DataAnnotations;

namespace Dominio
{
    public class tb_ProdutoRelacionado
    {
        [Key]
        public int ProdutoRelacionadoID { get; set; }
        public int ProdutoID { get; set; }
        public int RelacaoProdutoID { get; set; }
    }
}
