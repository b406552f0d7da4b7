/*
 * Handles CMS sign-in, sign-out and the forgotten-password request. Sign-in state lives in
 * SessionPersister: Index, the GET LogIn and LogOut clear it, and a successful POST LogIn sets
 * Username after AccountModel.login accepts the credentials. Access events are logged with
 * GerarLog using user ID 0. EsqueciSenha mails a recovery link ending in guid=<value>, which
 * MinhaContaController parses.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Mvc;

using Web.Models;
using Web.Security;
using RepositorioEF;
using Dominio;
using System.Web.Security;
using System.Linq;


namespace Web.Areas.CMS.Controllers
{
    public class LoginController : Controller
    {
        private readonly UsuarioRepositorioEF appUsuario;
        private readonly LogRepositorioEF appLog;
        public LoginController()
        {
            appUsuario = new UsuarioRepositorioEF();
            appLog = new LogRepositorioEF();
        }

        public ActionResult Index()
        {
            SessionPersister.Username = "";
            SessionPersister.Account = null;

            return View();
        }

        [HttpGet]
        public ActionResult LogIn()
        {
            SessionPersister.Username = "";
            SessionPersister.Account = null;
            return View("Index");
        }

        /// <summary>
        /// The Logoff entry is written before the session is cleared, and it passes user ID 0.
        /// </summary>
        public ActionResult LogOut()
        {
            appLog.GerarLog("Logoff", null, 0);
            SessionPersister.Username = "";
            SessionPersister.Account = null;
            Session.Abandon();
            Session.Clear();
            HttpContext.User = null;
            return View("Index");
        }

        /// <summary>
        /// Login and PasswordHash from the posted form go to AccountModel.login, and a non-null
        /// result leads to the Produto list. The invalid-login message and log entry appear only
        /// when both fields were filled, so an empty submission simply shows the form again.
        /// </summary>
        [HttpPost]
        public ActionResult LogIn(tb_Usuario avm)
        {
                AccountModel accoutUserModel = new AccountModel();
                if (!string.IsNullOrEmpty(avm.Login) && !string.IsNullOrEmpty(avm.PasswordHash) && accoutUserModel.login(avm.Login, avm.PasswordHash) != null)
                {
                    SessionPersister.Username = avm.Login;
                    appLog.GerarLog("Acesso", null, 0);
                    return RedirectToAction("Lista", "Produto");
                }
                else
                {
                    if (!string.IsNullOrEmpty(avm.Login) && !string.IsNullOrEmpty(avm.PasswordHash))
                    {
                        TempData["MensagemTipo"] = "Login";
                        TempData["MensagemSite"] = "Usuário ou senha inválida.";
                        appLog.GerarLog("Acesso inválido", null, 0, avm.Login);
                    }
                    return View("Index");
                }
        }

        [Authorize]
        [AllowAnonymous]
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult EsqueciSenha(string email)
        {
            string bloResult = "";
            // The address must equal a stored Email exactly; unlike the list filters, nothing is
            // lowercased here.
            int bloCount = appUsuario.ListarTodos().Where(x => x.Email == email).Count();

            if (bloCount > 0)
            {
                bool emailResult = false;

                tb_Usuario objUsuario = appUsuario.ListarTodos().Where(x => x.Email == email).FirstOrDefault();
                // Sorting descending on "linked to EmailTipoID 1" puts such accounts first, since
                // true sorts above false. FirstOrDefault then takes the first one.
                tb_EmailEnvio objEmailEnvio = new EmailEnvioRepositorioEF().ListarTodos().OrderByDescending(x => x.tb_EmailTipo.Any(y => y.EmailTipoID == 1)).FirstOrDefault();
                ConfigEmailType objConfigEmail = new EmailEnvioRepositorioEF().RetornaDadosSmtpId(objEmailEnvio.EmailEnvioID);

                string urlSite = ConfigurationManager.AppSettings["UrlSite"];
                // The GUID built from the user ID goes into the link as
                // /CMS/MinhaConta/EsqueciSenha/guid=<guid>. MinhaConta's LerGuidRecuperacao later
                // splits that route value on '='.
                Guid guid = new Library().CreateGuidByUserID(objUsuario.UsuarioID.ToString());
                    
                string bodyEmail = "Olá," + "<br />";
                bodyEmail = bodyEmail + "Você solicitou a recuperação de senha de seu cadastro na " + ConfigurationManager.AppSettings["SiteName"] + "<br />";
                bodyEmail = bodyEmail + "Seu e-mail de cadastro é " + email + "<br /><br />";
                bodyEmail += "Para cadastrar uma nova senha de acesso " + @"<a href='" + urlSite + "/CMS/MinhaConta/EsqueciSenha/guid=" + Convert.ToString(guid) + @"'>clique aqui</a>." + "<br /><br />";
                bodyEmail += "Atenciosamente.";

                emailResult = Library.SendMail(objConfigEmail, objConfigEmail.Email, objUsuario.Email, null, null, "Recuperação de senha", bodyEmail, null, false);

                if (emailResult)
                    bloResult = "Mensagem enviada para o e-mail cadastrado.";
                else
                    bloResult = "Falha ao enviar o e-mail!";
            }
            else
            {
                bloResult = "E-mail não cadastrado!";
            }
            
            return Json(bloResult, JsonRequestBehavior.AllowGet);
        }
    }
}
