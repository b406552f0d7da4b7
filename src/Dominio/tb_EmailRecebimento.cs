/*
 * Entity for one recipient address of an email type; EmailsRecebimentoSend returns every row whose
 * EmailTipoID equals the type being sent.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dominio
{
    public class tb_EmailRecebimento
    {
        [Key]
        public int EmailRecebimentoID { get; set; }
        public string Email { get; set; }
        public int EmailTipoID { get; set; }
        [ForeignKey("EmailTipoID")]
        public tb_EmailTipo tb_EmailTipo { get; set; }
    }
}
