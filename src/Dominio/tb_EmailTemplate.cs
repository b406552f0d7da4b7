/*
 * Entity naming a template whose optional header and footer download ids become images wrapped
 * around the body in SendMail.
 */
using System.ComponentModel.DataAnnotations;

namespace Dominio
{
    public class tb_EmailTemplate
    {
        [Key]
        public int EmailTemplateID { get; set; }
        public string Nome { get; set; }
        public int? TopoDownloadID { get; set; }
        public int? RodapeDownloadID { get; set; }
    }
}
