/*
 * Entity holding a contact's name, email, phone and company, keyed by ContatoPopupID and saved
 * through ContatoPopupRepositorioEF with no extra logic.
 */
using System.ComponentModel.DataAnnotations;

namespace Dominio
{
    public class tb_ContatoPopup
    {
        [Key]
        public int ContatoPopupID { get; set; }
        public string Nome { get; set; }
        public string Email { get; set; }
        public string Telefone { get; set; }
        public string Empresa { get; set; }
    }
}
