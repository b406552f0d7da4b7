/*
 * Maintains e-mail templates in the CMS, each with an optional header (Topo) and footer (Rodape)
 * image stored as a download record. Cadastro saves uploaded images through
 * DownloadRepositorioEF.SaveImagePath and writes the returned IDs onto the template before saving
 * it. PreviewEmail turns those IDs back into absolute image URLs for the client. TesteEmailEnvio
 * sends a test through a chosen sending account with the template ID set on the SMTP settings. No
 * action here writes a GerarLog entry.
 */
using Dominio;
using RepositorioEF;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Web.Mvc;
using Web.Security;
using Newtonsoft.Json;

namespace Web.Areas.CMS.Controllers
{
    public class EmailTemplateController : Controller
    {
        private readonly EmailTemplateRepositorioEF appEmailTemplate;
        private readonly DownloadRepositorioEF appDownload;

        public EmailTemplateController()
        {
            appEmailTemplate = new EmailTemplateRepositorioEF();
            appDownload = new DownloadRepositorioEF();
        }
        public ActionResult Lista()
        {
            if (SessionPersister.Account == null)
                return Redirect("/CMS");
            IEnumerable<tb_EmailTemplate> lista = appEmailTemplate.ListarTodos();
        
            return View(lista);
        }
        public ActionResult Cadastro(string id)
        {
            if (SessionPersister.Account == null)
                return Redirect("/CMS");

            if (!string.IsNullOrEmpty(id))
            {
                //Editar dados
                tb_EmailTemplate objItem = appEmailTemplate.ListarPorId(id);
                if (objItem != null)
                    return View(objItem);
                else
                    return RedirectToAction("Lista");
            }
            else
            {
                //Inserir novo
                tb_EmailTemplate newItem = new tb_EmailTemplate();
                newItem.EmailTemplateID = 0;
                return View(newItem);
            }
        }

        /// <summary>
        /// Resolves header and footer separately. A posted file replaces the stored ID when it has
        /// content and SaveImagePath returns a positive ID. With no file, the ID already on the
        /// posted template is kept. A file that is present but empty, or whose save returns 0 or
        /// less, leaves the value at 0. For example, no new header with TopoDownloadID 12 keeps 12,
        /// while an empty header upload ends as null.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Cadastro(tb_EmailTemplate EmailTemplate, HttpPostedFileBase fileTopo, HttpPostedFileBase fileRodape)
        {
            if (SessionPersister.Account == null)
                return Redirect("/CMS");

            if (ModelState.IsValid)
            {
                int bloTopoThumbIdUp = 0;
                int bloRodapeThumbIdUp = 0;
                if (fileTopo != null)
                {
                    if (fileTopo.ContentLength > 0)
                    {
                        int bloThumbIdUp = appDownload.SaveImagePath("/images/email", fileTopo, true, false);
                        if (bloThumbIdUp > 0)
                        {
                            bloTopoThumbIdUp = bloThumbIdUp;
                        }
                    }
                }
                else if (EmailTemplate.TopoDownloadID != null)
                {
                    bloTopoThumbIdUp = (int) EmailTemplate.TopoDownloadID;
                }
                if (fileRodape != null)
                {
                    if (fileRodape.ContentLength > 0)
                    {
                        int bloThumbIdRodape = appDownload.SaveImagePath("/images/email", fileRodape, true, false);
                        if (bloThumbIdRodape > 0)
                        {
                            bloRodapeThumbIdUp = bloThumbIdRodape;
                        }
                    }
                }
                else if (EmailTemplate.RodapeDownloadID != null)
                {
                    bloRodapeThumbIdUp = (int) EmailTemplate.RodapeDownloadID;
                }

                // Zero stands for no image, so it is stored as null instead of 0.
                EmailTemplate.TopoDownloadID = bloTopoThumbIdUp > 0 ? bloTopoThumbIdUp : (int?)null;
                EmailTemplate.RodapeDownloadID = bloRodapeThumbIdUp > 0 ? bloRodapeThumbIdUp : (int?)null;

                // Insert and update go through the same Salvar call; the two branches are
                // identical.
                if (EmailTemplate.EmailTemplateID == 0)
                {
                    appEmailTemplate.Salvar(EmailTemplate);
                }
                else
                {
                    appEmailTemplate.Salvar(EmailTemplate);
                }
                return RedirectToAction("Lista");
            }
            else
            {
                return View(EmailTemplate);
            }
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Excluir(string id)
        {
            if (SessionPersister.Account == null)
                return Redirect("/CMS");

            // Only the template record is deleted here; its header and footer download records are
            // left as they are.
            tb_EmailTemplate deleteEmailTemplate = appEmailTemplate.ListarPorId(id);
            appEmailTemplate.Excluir(deleteEmailTemplate);
            return RedirectToAction("Lista");
        }
        /// <summary>
        /// The settings loaded for EmailEnvioID carry EmailTemplateID into SendMail along with the
        /// message. The lookup runs before the session check, and without a session SendMail is
        /// skipped and the failure text is returned.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult TesteEmailEnvio(string EmailTemplateID, int EmailEnvioID, string EmailTo, string Mensagem)
        {
            var appEmailEnvio = new EmailEnvioRepositorioEF();

            // configurações de dado de envio
            ConfigEmailType configEmailType = appEmailEnvio.RetornaDadosSmtpId(EmailEnvioID);
            configEmailType.EmailTemplateID = EmailTemplateID;

            // Envia email
            bool bloResult = SessionPersister.Account != null && Library.SendMail(configEmailType, configEmailType.Email, EmailTo, null, null, "Teste de envio - Template", Mensagem, null, false);

            // finaliza Retorno de Email
            return Json(bloResult ? "E-mail enviado com sucesso!" : "Falha ao enviar o e-mail!", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns one JSON string, "header,footer". Each part is UrlSite plus that download's
        /// Diretorio, or empty when the template has no such image, so a template with neither
        /// image gives ",". ListarPorId on the template is called four times here.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult PreviewEmail(string EmailTemplateID)
        {
            string bloTopo = appEmailTemplate.ListarPorId(EmailTemplateID).TopoDownloadID.HasValue ? appEmailTemplate.ListarPorId(EmailTemplateID).TopoDownloadID.ToString() : "";
            string bloRodape = appEmailTemplate.ListarPorId(EmailTemplateID).RodapeDownloadID.HasValue ? appEmailTemplate.ListarPorId(EmailTemplateID).RodapeDownloadID.ToString() : "";

            string urlSite = ConfigurationManager.AppSettings["UrlSite"];

            string outStr = "";
            if (bloTopo == "" && bloRodape == "")
            {
                outStr = string.Format("{0},{1}", "", "");
            }
            else if (bloTopo != "" && bloRodape == "")
            {
                outStr = string.Format("{0},{1}", (urlSite + appDownload.ListarPorId(bloTopo).Diretorio), "");
            }
            else if (bloTopo == "" && bloRodape != "")
            {
                outStr = string.Format("{0},{1}", "", (urlSite + appDownload.ListarPorId(bloRodape).Diretorio));
            }
            else
            {
                outStr = string.Format("{0},{1}", (urlSite + appDownload.ListarPorId(bloTopo).Diretorio), (urlSite + appDownload.ListarPorId(bloRodape).Diretorio));
            }

            outStr = outStr.Replace("http://", "http:///");
            outStr = outStr.Replace("https://", "https:///");
            outStr = outStr.Replace("//", "/");
            return Json(outStr, JsonRequestBehavior.AllowGet);
        }
    }
}
