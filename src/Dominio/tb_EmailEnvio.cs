/*
 * Entity for one outgoing SMTP account. The tb_EmailTipo collection lists the email types tied to
 * it: the foreign key EmailEnvioID sits on tb_EmailTipo. EmailEnvioRepositorioEF loads this
 * collection with Include, and EmailRecebimentoRepositorioEF queries it to pick the account for a
 * given type.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dominio
{
    public class tb_EmailEnvio
    {
        [Key]
        public int EmailEnvioID { get; set; }
        public string Email { get; set; }
        public string Host { get; set; }
        public int Porta { get; set; }
        public string Usuario { get; set; }
        public string Senha { get; set; }
        public bool SSL { get; set; }
        [ForeignKey("EmailEnvioID")]
        public ICollection<tb_EmailTipo> tb_EmailTipo { get; set; }
    }
}
