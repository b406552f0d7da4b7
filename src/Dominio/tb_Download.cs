/*
 * Entity for a stored file, where Nome is the saved file name and Diretorio its site-relative
 * path, as written by SaveImagePath.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dominio
{
    public class tb_Download
    {
        [Key]
        public int DownloadID { get; set; }
        public string Nome { get; set; }
        public string Diretorio { get; set; }
        public DateTime DataCriacao { get; set; }
    }
}
