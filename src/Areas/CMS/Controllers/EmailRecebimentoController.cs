/*
 * Manages the receiving e-mail addresses (tb_EmailRecebimento) in the CMS: a filterable list, a
 * create/edit form, deletion, and a JSON test send. It uses the same session gate, insert-on-ID-0
 * rule and GerarLog auditing as the sibling CMS controllers. For the test send, it borrows
 * EmailEnvioRepositorioEF to read the SMTP settings of the sending account chosen by EmailIdFrom.
 */
using Dominio;
using RepositorioEF;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Linq;
using System.Collections.ObjectModel;
using Web.Security;

namespace Web.Areas.CMS.Controllers
{
    public class EmailRecebimentoController : Controller
    {
        private readonly EmailRecebimentoRepositorioEF appEmailRecebimento;
        private readonly LogRepositorioEF appLog;

        public EmailRecebimentoController()
        {
            appEmailRecebimento = new EmailRecebimentoRepositorioEF();
            appLog = new LogRepositorioEF();
        }
        /// <summary>
        /// Filters in place: Email matches as a case-insensitive substring, and Tipo, converted
        /// with Convert.ToInt32, must equal EmailTipoID exactly. For example, a Tipo of "2" keeps
        /// only rows with EmailTipoID 2. The form is stored in TempData["Collection"] when it has
        /// fields and cleared otherwise.
        /// </summary>
        public ActionResult Lista(FormCollection collection)
        {
            if (Web.Security.SessionPersister.Account == null)
                return Redirect("/CMS");

            IEnumerable<tb_EmailRecebimento> lista = appEmailRecebimento.ListarTodos();

            if (collection.Count != 0)
            {
                string tipo = collection["Tipo"];
                string email = collection["Email"];

                if (!string.IsNullOrEmpty(email))
                    lista = lista.Where(x => x.Email.ToLower().Contains(email.ToLower()));

                if (!string.IsNullOrEmpty(tipo))
                {
                    int fTipo = System.Convert.ToInt32(tipo);
                    lista = lista.Where(x => x.EmailTipoID == fTipo);
                }


                TempData["Collection"] = collection;
            }
            else
            {
                TempData["Collection"] = null;
            }

            return View(lista);
        }
        /// <summary>
        /// New records carry an EmailRecebimentoID of 0, so the POST action treats them as inserts.
        /// An unknown id returns to the list.
        /// </summary>
        public ActionResult Cadastro(string id)
        {
            if (SessionPersister.Account == null)
                return Redirect("/CMS");

            if (!string.IsNullOrEmpty(id))
            {
                //Editar dados
                tb_EmailRecebimento objItem = appEmailRecebimento.ListarPorId(id);
                if (objItem != null)
                    return View(objItem);
                else
                    return RedirectToAction("Lista");
            }
            else
            {
                //Inserir novo
                tb_EmailRecebimento newItem = new tb_EmailRecebimento();
                newItem.EmailRecebimentoID = 0;
                return View(newItem);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Cadastro(tb_EmailRecebimento emailRecebimento)
        {
            if (SessionPersister.Account == null)
                return Redirect("/CMS");

            // Invalid input shows the posted object again. On valid input, both branches save the
            // same way and differ only in the log label.
            if (ModelState.IsValid)
            {
                if (emailRecebimento.EmailRecebimentoID == 0)
                {
                    appEmailRecebimento.Salvar(emailRecebimento);
                    appLog.GerarLog("Inseriu", emailRecebimento, SessionPersister.Account.UsuarioID);
                }
                else
                {
                    appEmailRecebimento.Salvar(emailRecebimento);
                    appLog.GerarLog("Atualizou", emailRecebimento, SessionPersister.Account.UsuarioID);
                }
                return RedirectToAction("Lista");
            }
            else
            {
                return View(emailRecebimento);
            }
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Excluir(string id)
        {
            if (SessionPersister.Account == null)
                return Redirect("/CMS");

            // The loaded record is deleted first and then passed to the Deletou log entry.
            tb_EmailRecebimento deleteEmailRecebimento = appEmailRecebimento.ListarPorId(id);
            appEmailRecebimento.Excluir(deleteEmailRecebimento);
            appLog.GerarLog("Deletou", deleteEmailRecebimento, SessionPersister.Account.UsuarioID);
            return RedirectToAction("Lista");
        }

        /// <summary>
        /// Sends Mensagem to EmailTo through the sending account EmailIdFrom, with the subject
        /// "Teste de recebimento". The SMTP lookup happens before the session check; without a
        /// session, SendMail is skipped and the failure text comes back.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult TesteEmailRecebimento(int EmailIdFrom, string EmailTo, string Mensagem)
        {
            var appEmailEnvio = new EmailEnvioRepositorioEF();

            // configurações de dado de envio
            ConfigEmailType configEmailType = appEmailEnvio.RetornaDadosSmtpId(EmailIdFrom);

            // Envia email
            bool bloResult = SessionPersister.Account != null && Library.SendMail(configEmailType, configEmailType.Email, EmailTo, null, null, "Teste de recebimento", Mensagem, null, false);

            // finaliza Retorno de Email
            return Json(bloResult ? "E-mail enviado com sucesso!" : "Falha ao enviar o e-mail!", JsonRequestBehavior.AllowGet);
        }
    }
}
