/*
 * Entity for a submitted message with name, email, phone, CNPJ and text. Convertido is a status
 * set by callers; RevendaRepositorioEF adds no logic and does not fill DataCriacao.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dominio
{
    public class tb_Revenda
    {
        [Key]
        public int RevendaID { get; set; }
        public string Nome { get; set; }
        public string Email { get; set; }
        public string Telefone { get; set; }
        public string CNPJ { get; set; }
        public string Mensagem { get; set; }
        public bool Convertido { get; set; }
        public DateTime DataCriacao { get; set; }
    }
}
