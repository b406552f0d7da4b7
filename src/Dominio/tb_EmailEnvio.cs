using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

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
        public ICollection<tb_EmailTipo> tb_EmailTipo { get; set; }
    }
}
