/*
 * Entity for one audit entry written by GerarLog, where Objeto holds the class name and key, such
 * as "tb_Categoria 12".
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dominio
{
    public class tb_Log
    {
        [Key]
        public int LogID { get; set; }
        public string Acao { get; set; }
        public string Objeto { get; set; }
        public int UsuarioID { get; set; }
        public string Login { get; set; }
        public DateTime DataCriacao { get; set; }
    }
}
