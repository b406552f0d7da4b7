/*
 * Entity for a catalog product that belongs to one tb_Categoria through CategoriaID. Queries in
 * ProdutoRepositorioEF load the category along with it. Both its paging and CategoriaRepositorioEF
 * keep only rows with Publicado set, ordered by Ordem then Nome, and the tests read its SEUrl,
 * Title and Description after creation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dominio
{
    public class tb_Produto
    {
        [Key]
        public int ProdutoID { get; set; }
        public int CategoriaID { get; set; }
        [ForeignKey("CategoriaID")]
        public tb_Categoria tb_Categoria { get; set; }
        public string Nome { get; set; }
        public string Chamada { get; set; }
        public string SEUrl { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int? DownloadID { get; set; }
        public int? DescricaoID { get; set; }
        public bool Publicado { get; set; }
        /// <summary>
        /// The listing queries in the repositories filter on Publicado only and never read this
        /// flag.
        /// </summary>
        public bool Deletado { get; set; }
        public int Ordem { get; set; }
        public bool Selo1 { get; set; }
        public bool Selo2 { get; set; }
        public bool Selo3 { get; set; }
        public bool Selo4 { get; set; }
        public bool Selo5 { get; set; }
        public bool Selo6 { get; set; }
        public bool Selo7 { get; set; }
        public bool Selo8 { get; set; }
        public bool Selo9 { get; set; }
    }
}
