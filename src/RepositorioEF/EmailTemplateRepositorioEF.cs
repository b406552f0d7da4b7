/*
 * Generic RepositorioBase queries and saves for tb_EmailTemplate, nothing added.
 */
using Dominio;

namespace RepositorioEF
{
    public class EmailTemplateRepositorioEF : RepositorioBase<tb_EmailTemplate>
    {
    }
}
