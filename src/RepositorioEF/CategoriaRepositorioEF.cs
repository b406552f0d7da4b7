/*
 * Builds a CategoriaItem for one category id, holding the category's fields plus its published
 * products ordered by Ordem, then Nome.
 */
using System.Linq;
using Dominio;
using Dominio.Estruturas;

namespace RepositorioEF
{
    public class CategoriaRepositorioEF : RepositorioBase<tb_Categoria>
    {
        public CategoriaItem ListaCategoria(string id)
        {
            // An id with no row yields null, so reading its fields below throws; non-numeric text
            // throws inside ListarPorId.
            var categoria = ListarPorId(id);
            return new CategoriaItem
            {
                CategoriaID = categoria.CategoriaID,
                Nome = categoria.Nome,
                SEUrl = categoria.SEUrl,
                Produtos = contexto.Produto.Where(x => x.CategoriaID == categoria.CategoriaID && x.Publicado)
                    .OrderBy(x => x.Ordem).ThenBy(x => x.Nome).ToList()
            };
        }
    }
}
