/*
 * Generic RepositorioBase queries and saves for tb_Revenda, nothing added.
 */
using Dominio;

namespace RepositorioEF
{
    public class RevendaRepositorioEF : RepositorioBase<tb_Revenda>
    {
    }
}
