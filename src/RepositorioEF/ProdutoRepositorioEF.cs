/*
 * Product queries: base lookups include the category, and ListaPaginacao returns one page of ten
 * published products, optionally filtered by a name substring that ignores letter case.
 */
using System;
using System.Linq;
using Dominio;
using Microsoft.EntityFrameworkCore;

namespace RepositorioEF
{
    public class ProdutoRepositorioEF : RepositorioBase<tb_Produto>
    {
        const int ItensPorPagina = 10;

        protected override IQueryable<tb_Produto> Consulta()
        {
            return contexto.Produto.Include(x => x.tb_Categoria);
        }

        public ListaPaginada ListaPaginacao(int pagina, string palavra)
        {
            var produtos = contexto.Produto.AsNoTracking().Where(x => x.Publicado);
            if (!string.IsNullOrEmpty(palavra))
                produtos = produtos.Where(x => x.Nome.ToLower().Contains(palavra.ToLower()));

            int total = produtos.Count();
            // Pages below 1 become 1, and a page past the end gets an empty list. For example, 23
            // matches give (23+9)/10 = 3 pages, and page 3 skips 20 rows and holds the last 3.
            pagina = Math.Max(pagina, 1);
            return new ListaPaginada
            {
                Pagina = pagina,
                TotalRegistros = total,
                TotalPaginas = (total + ItensPorPagina - 1) / ItensPorPagina,
                Lista = produtos.OrderBy(x => x.Ordem).ThenBy(x => x.Nome)
                    .Skip((pagina - 1) * ItensPorPagina).Take(ItensPorPagina).ToList()
            };
        }
    }
}
