/*
 * Entity linking one tb_Download to a product by ProdutoID, with Ordem as the display order;
 * ProdutoImagemRepositorioEF always loads the download along with it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dominio
{
    public class tb_ProdutoImagem
    {
        [Key]
        public int ProdutoImagemID { get; set; }
        public int ProdutoID { get; set; }
        public int DownloadID { get; set; }
        [ForeignKey("DownloadID")]
        public tb_Download tb_Download { get; set; }
        public int Ordem { get; set; }
    }
}
