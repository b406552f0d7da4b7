/*
 * Product-image repository whose base queries, ListarPorId included, always load the linked
 * tb_Download.
 */
using System.Linq;
using Dominio;
using Microsoft.EntityFrameworkCore;

namespace RepositorioEF
{
    public class ProdutoImagemRepositorioEF : RepositorioBase<tb_ProdutoImagem>
    {
        protected override IQueryable<tb_ProdutoImagem> Consulta()
        {
            return contexto.ProdutoImagem.Include(x => x.tb_Download);
        }
    }
}
