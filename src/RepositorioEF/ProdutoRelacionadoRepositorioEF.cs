/*
 * Generic RepositorioBase queries and saves for tb_ProdutoRelacionado, nothing added.
 */
using Dominio;

namespace RepositorioEF
{
    public class ProdutoRelacionadoRepositorioEF : RepositorioBase<tb_ProdutoRelacionado>
    {
    }
}
