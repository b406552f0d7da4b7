/*
 * Entity for a name and email subscription with a creation time; NewsletterBlogRepositorioEF
 * leaves DataCriacao to the caller.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dominio
{
    public class tb_NewsletterBlog
    {
        [Key]
        public int NewsletterBlogID { get; set; }
        public string Nome { get; set; }
        public string Email { get; set; }
        public DateTime DataCriacao { get; set; }
    }
}
