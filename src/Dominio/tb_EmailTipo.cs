/*
 * Entity for an email type; its key is not generated by the database, so Global.asax seeds ids 1
 * to 4 explicitly.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dominio
{
    public class tb_EmailTipo
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int EmailTipoID { get; set; }
        public string Nome { get; set; }
        public int? EmailEnvioID { get; set; }
    }
}
