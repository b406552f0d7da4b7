/*
 * Manages the outgoing e-mail accounts (tb_EmailEnvio) in the CMS: a list, a create/edit form,
 * deletion, and a JSON endpoint that sends a test message through a chosen account. Page actions
 * redirect to /CMS without a session, and each save or delete is logged with GerarLog under the
 * acting user's ID. A posted EmailEnvioID of 0 means insert, and the GET form produces that value
 * for new records.
 */
using Dominio;
using RepositorioEF;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Web.Security;

namespace Web.Areas.CMS.Controllers
{
    public class EmailEnvioController : Controller
    {
        private readonly EmailEnvioRepositorioEF appEmailEnvio;
        private readonly LogRepositorioEF appLog;

        public EmailEnvioController()
        {
            appEmailEnvio = new EmailEnvioRepositorioEF();
            appLog = new LogRepositorioEF();
        }
        public ActionResult Lista()
        {
            if (SessionPersister.Account == null)
                return Redirect("/CMS");
            IEnumerable<tb_EmailEnvio> lista = appEmailEnvio.ListarTodos();
            return View(lista);
        }
        /// <summary>
        /// An existing ID opens the edit form, and an unknown ID returns to the list rather than
        /// showing an empty form.
        /// </summary>
        public ActionResult Cadastro(string id)
        {
            if (SessionPersister.Account == null)
                return Redirect("/CMS");

            if (!string.IsNullOrEmpty(id))
            {
                //Editar dados
                tb_EmailEnvio objItem = appEmailEnvio.ListarPorId(id);
                if (objItem != null)
                    return View(objItem);
                else
                    return RedirectToAction("Lista");
            }
            else
            {
                //Inserir novo
                tb_EmailEnvio newItem = new tb_EmailEnvio();
                newItem.EmailEnvioID = 0;
                return View(newItem);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Cadastro(tb_EmailEnvio emailEnvio)
        {
            if (SessionPersister.Account == null)
                return Redirect("/CMS");

            // Both branches save the same way; the ID only picks the log label, Inseriu or
            // Atualizou. Invalid input shows the posted object again.
            if (ModelState.IsValid)
            {
                if (emailEnvio.EmailEnvioID == 0)
                {
                    appEmailEnvio.Salvar(emailEnvio);
                    appLog.GerarLog("Inseriu", emailEnvio, SessionPersister.Account.UsuarioID);
                }
                else
                {
                    appEmailEnvio.Salvar(emailEnvio);
                    appLog.GerarLog("Atualizou", emailEnvio, SessionPersister.Account.UsuarioID);
                }
                return RedirectToAction("Lista");
            }
            else
            {
                return View(emailEnvio);
            }
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Excluir(string id)
        {
            if (SessionPersister.Account == null)
                return Redirect("/CMS");

            tb_EmailEnvio deleteEmailEnvio = appEmailEnvio.ListarPorId(id);
            appEmailEnvio.Excluir(deleteEmailEnvio);
            appLog.GerarLog("Deletou", deleteEmailEnvio, SessionPersister.Account.UsuarioID);
            return RedirectToAction("Lista");
        }
        /// <summary>
        /// Loads the SMTP settings for EmailIdFrom and sends Mensagem to EmailTo, using that
        /// account's own address as the sender. The settings lookup runs before the session is
        /// checked. The &amp;&amp; short-circuit only keeps SendMail from running without a
        /// session, and in that case the reply is the failure text.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult TesteEmailEnvio(int EmailIdFrom, string EmailTo, string Mensagem)
        {
            // configurações de dado de envio
            ConfigEmailType configEmailType = appEmailEnvio.RetornaDadosSmtpId(EmailIdFrom);

            // Envia email
            bool bloResult = SessionPersister.Account != null && Library.SendMail(configEmailType, configEmailType.Email, EmailTo, null, null, "Teste de envio", Mensagem, null, false);

            // finaliza Retorno de Email
            return Json(bloResult ? "E-mail enviado com sucesso!" : "Falha ao enviar o e-mail!", JsonRequestBehavior.AllowGet);
        }
    }
}
