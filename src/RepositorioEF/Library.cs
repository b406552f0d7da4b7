/*
 * Shared helpers. SendMail can wrap the body with template header and footer images, then builds
 * an HTML message and sends it over SMTP using the given config, reporting success as a boolean.
 * CreateGuidByUserID stores a fresh SenhaGuid on a user, DeleteDirectory removes a folder tree,
 * and BloquearSite reads a configuration flag.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Mail;
using Dominio;

namespace RepositorioEF
{
    public class Library
    {
        public static bool SendMail(ConfigEmailType config, string de, string para, string cc, string cco, string assunto, string corpo, string anexo, bool altaPrioridade)
        {
            try
            {
                // The template id goes through ListarPorId, so it must parse as an integer; an id
                // with no row makes the next line throw, and SendMail then returns false.
                if (!string.IsNullOrEmpty(config.EmailTemplateID))
                {
                    var template = new EmailTemplateRepositorioEF().ListarPorId(config.EmailTemplateID);
                    corpo = Imagem(template.TopoDownloadID) + corpo + Imagem(template.RodapeDownloadID);
                }

                using (var mensagem = new MailMessage())
                using (var smtp = new SmtpClient(config.Host, config.Porta))
                {
                    mensagem.From = new MailAddress(de);
                    // The To, CC and Bcc lists accept comma-separated addresses; a malformed
                    // address throws and ends in false.
                    mensagem.To.Add(para);
                    if (!string.IsNullOrEmpty(cc)) mensagem.CC.Add(cc);
                    if (!string.IsNullOrEmpty(cco)) mensagem.Bcc.Add(cco);
                    if (!string.IsNullOrEmpty(anexo)) mensagem.Attachments.Add(new Attachment(anexo));
                    mensagem.Subject = assunto;
                    mensagem.Body = corpo;
                    mensagem.IsBodyHtml = true;
                    mensagem.Priority = altaPrioridade ? MailPriority.High : MailPriority.Normal;

                    smtp.EnableSsl = config.SSL;
                    if (!string.IsNullOrEmpty(config.Usuario))
                        smtp.Credentials = new NetworkCredential(config.Usuario, config.Senha);
                    smtp.Send(mensagem);
                }
                return true;
            }
            catch
            {
                // Any failure, from the template lookup to SMTP delivery, is reported only as
                // false.
                return false;
            }
        }

        private static string Imagem(int? downloadID)
        {
            var download = downloadID.HasValue ? new DownloadRepositorioEF().ListarPorId(downloadID.ToString()) : null;
            if (download == null)
                return "";
            // UrlSite and Diretorio are joined with no separator added, and an absent id or row
            // contributes an empty string.
            return "<img src=\"" + ConfigurationManager.AppSettings["UrlSite"] + download.Diretorio + "\" /><br />";
        }

        public Guid CreateGuidByUserID(string usuarioID)
        {
            var repositorio = new UsuarioRepositorioEF();
            var usuario = repositorio.ListarPorId(usuarioID);
            usuario.SenhaGuid = Guid.NewGuid();
            repositorio.Salvar(usuario);
            // An unknown user id makes ListarPorId return null, so the assignment above throws.
            return usuario.SenhaGuid.Value;
        }

        public void DeleteDirectory(string diretorio)
        {
            Directory.Delete(diretorio, true);
        }

        public bool BloquearSite()
        {
            // A missing setting counts as false; any value other than true or false, in any letter
            // case, throws FormatException.
            return Convert.ToBoolean(ConfigurationManager.AppSettings["BloquearSite"] ?? "false");
        }
    }
}
