/*
 * Entity for a message with name, email, phone, subject and text, plus the Convertido flag and a
 * creation time; SacRepositorioEF saves it without setting any field.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dominio
{
    public class tb_Sac
    {
        [Key]
        public int SacID { get; set; }
        public string Nome { get; set; }
        public string Email { get; set; }
        public string Telefone { get; set; }
        public string Assunto { get; set; }
        public string Mensagem { get; set; }
        public bool Convertido { get; set; }
        public DateTime DataCriacao { get; set; }
    }
}
