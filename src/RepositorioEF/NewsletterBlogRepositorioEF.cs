/*
 * Generic RepositorioBase queries and saves for tb_NewsletterBlog, nothing added.
 */
using Dominio;

namespace RepositorioEF
{
    public class NewsletterBlogRepositorioEF : RepositorioBase<tb_NewsletterBlog>
    {
    }
}
