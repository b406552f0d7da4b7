/*
 * Generic RepositorioBase queries and saves for tb_Sac, nothing added.
 */
using Dominio;

namespace RepositorioEF
{
    public class SacRepositorioEF : RepositorioBase<tb_Sac>
    {
    }
}
