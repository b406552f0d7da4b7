/*
 * Entity for a product category, mapped by Contexto to table tb_categoria; products point to it
 * through CategoriaID.
 */
using System.ComponentModel.DataAnnotations;

namespace Dominio
{
    public class tb_Categoria
    {
        [Key]
        public int CategoriaID { get; set; }
        public string Nome { get; set; }
        public string SEUrl { get; set; }
        public bool Publicado { get; set; }
        public int Ordem { get; set; }
    }
}
