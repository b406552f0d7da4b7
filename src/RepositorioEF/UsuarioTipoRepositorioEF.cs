/*
 * Generic RepositorioBase queries and saves for tb_UsuarioTipo, nothing added.
 */
using Dominio;

namespace RepositorioEF
{
    public class UsuarioTipoRepositorioEF : RepositorioBase<tb_UsuarioTipo>
    {
    }
}
