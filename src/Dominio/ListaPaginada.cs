/*
 * Holds one page of products plus paging totals, built by ProdutoRepositorioEF.ListaPaginacao;
 * Pagina counts from 1.
 */
using System.Collections.Generic;

namespace Dominio
{
    public class ListaPaginada
    {
        public int Pagina { get; set; }
        public int TotalPaginas { get; set; }
        public int TotalRegistros { get; set; }
        public List<tb_Produto> Lista { get; set; }
    }
}
