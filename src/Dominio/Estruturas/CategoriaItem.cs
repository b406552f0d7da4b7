/*
 * Holds a category's id, name and SEUrl with its published products, ordered by Ordem then Nome,
 * as filled by CategoriaRepositorioEF.ListaCategoria.
 */
using System.Collections.Generic;

namespace Dominio.Estruturas
{
    public class CategoriaItem
    {
        public int CategoriaID { get; set; }
        public string Nome { get; set; }
        public string SEUrl { get; set; }
        public List<tb_Produto> Produtos { get; set; }
    }
}
