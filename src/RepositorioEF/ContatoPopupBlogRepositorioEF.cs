/*
 * Generic RepositorioBase queries and saves for tb_ContatoPopupBlog, nothing added.
 */
using Dominio;

namespace RepositorioEF
{
    public class ContatoPopupBlogRepositorioEF : RepositorioBase<tb_ContatoPopupBlog>
    {
    }
}
