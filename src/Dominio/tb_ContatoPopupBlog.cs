/*
 * Entity storing a name, an email, the NomeConversao label and a creation time;
 * ContatoPopupBlogRepositorioEF never fills DataCriacao, so callers must set it.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dominio
{
    public class tb_ContatoPopupBlog
    {
        [Key]
        public int ContatoPopupBlogID { get; set; }
        public string Nome { get; set; }
        public string Email { get; set; }
        public string NomeConversao { get; set; }
        public DateTime DataCriacao { get; set; }
    }
}
