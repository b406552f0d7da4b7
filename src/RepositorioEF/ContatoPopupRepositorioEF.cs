/*
 * Generic RepositorioBase queries and saves for tb_ContatoPopup, nothing added.
 */
using Dominio;

namespace RepositorioEF
{
    public class ContatoPopupRepositorioEF : RepositorioBase<tb_ContatoPopup>
    {
    }
}
