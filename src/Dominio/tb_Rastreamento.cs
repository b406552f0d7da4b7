/*
 * Entity for one tracked event. It holds a Guid, a form type, the visitor's name and email, the
 * page and action, an optional PopupContatoID, the Pulou flag, a score and a timestamp.
 * RastreamentoRepositorioEF stores it without setting any field.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dominio
{
    public class tb_Rastreamento
    {
        [Key]
        public int RastreamentoID { get; set; }
        public Guid Guid { get; set; }
        public int TipoID { get; set; }
        public string TipoForm { get; set; }
        public string Nome { get; set; }
        public string Email { get; set; }
        public string Pagina { get; set; }
        public string Acao { get; set; }
        public int AcaoID { get; set; }
        public int? PopupContatoID { get; set; }
        public bool Pulou { get; set; }
        public int Score { get; set; }
        public DateTime DataCriacao { get; set; }
    }
}
