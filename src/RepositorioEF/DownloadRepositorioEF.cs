/*
 * Saves an uploaded file under a site-relative folder, creating the folder when needed. It then
 * records the file as a tb_Download and returns the new row's id.
 */
using System;
using System.IO;
using System.Web;
using Dominio;

namespace RepositorioEF
{
    public class DownloadRepositorioEF : RepositorioBase<tb_Download>
    {
        public int SaveImagePath(string pasta, HttpPostedFileBase arquivo, bool nomeUnico, bool minusculo = true)
        {
            string nome = Path.GetFileName(arquivo.FileName);
            if (minusculo)
                nome = nome.ToLower();
            // When both flags are set, photo.JPG becomes 32 hex digits, a hyphen and photo.jpg, so
            // uploads with the same name do not overwrite each other.
            if (nomeUnico)
                nome = Guid.NewGuid().ToString("N") + "-" + nome;

            string fisico = HttpContext.Current.Server.MapPath("~" + pasta);
            Directory.CreateDirectory(fisico);
            arquivo.SaveAs(Path.Combine(fisico, nome));

            return SalvarRetorno(new tb_Download { Nome = nome, Diretorio = pasta + "/" + nome, DataCriacao = DateTime.Now });
        }
    }
}
