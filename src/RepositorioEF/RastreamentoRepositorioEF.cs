/*
 * Generic RepositorioBase queries and saves for tb_Rastreamento, nothing added.
 */
using Dominio;

namespace RepositorioEF
{
    public class RastreamentoRepositorioEF : RepositorioBase<tb_Rastreamento>
    {
    }
}
