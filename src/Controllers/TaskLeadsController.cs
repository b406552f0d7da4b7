/*
 * Records blog visitor activity from GET requests and answers each one with a JSON string. Each
 * action builds a tb_Rastreamento row keyed by the visitor's guid and adds it to the shared
 * contexto. When both name and email are known, it also runs an immediate SQL UPDATE that stamps
 * them onto earlier rows of that guid that still lack an email. SaveChanges then inserts the new
 * row. TaskLeads and TaskLeadsNewsLetter first save a contact through their repository, and the
 * context lives as long as the controller and is released in Dispose.
 */
using Dominio;
using Microsoft.EntityFrameworkCore;
using RepositorioEF;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Web.Controllers
{
    public class TaskLeadsController : Controller
    {
        /// <summary>
        /// Shared by all actions. Tracking rows are added here and written by its SaveChanges, and
        /// it is disposed together with the controller.
        /// </summary>
        readonly RepositorioEF.Contexto contexto;
        readonly RastreamentoRepositorioEF appRastreamento;
        readonly ContatoPopupBlogRepositorioEF appContatoPopupBlog;
        readonly NewsletterBlogRepositorioEF appNewsletterBlog;

        public TaskLeadsController()
        {
            this.appContatoPopupBlog = new ContatoPopupBlogRepositorioEF();
            this.contexto = new RepositorioEF.Contexto();
            this.appRastreamento = new RastreamentoRepositorioEF();
            this.appNewsletterBlog = new NewsletterBlogRepositorioEF();

        }
        public ActionResult Index()
        {
            return View();
        }


        /// <summary>
        /// Saves a blog popup lead. The reply is "deu=&lt;new contact id&gt;" for a new email,
        /// "deu=0" when the email is already stored and "nao=0" on any exception.
        /// </summary>
        [AcceptVerbsAttribute(HttpVerbs.Get)]
        public JsonResult TaskLeads(string nome, string email, string conversao, string guidH)
        {
            string retorno = "";
            try
            {
                // A contact is created only when no stored contact has exactly this email. In both
                // cases a tracking row is written.
                if (appContatoPopupBlog.ListarTodos().Where(x => x.Email == email).Count() == 0)
                {
                    Dominio.tb_ContatoPopupBlog ct = new Dominio.tb_ContatoPopupBlog();

                    ct.Nome = nome;
                    ct.Email = email;
                    ct.NomeConversao = conversao;
                    ct.DataCriacao = DateTime.Now;

                    // The guid is parsed before SalvarRetorno, so a null or malformed guidH throws
                    // here and nothing is saved.
                    Guid guid = Guid.Parse(guidH);

                    // The id returned here is what the reply reports: a contact saved as 42 gives
                    // "deu=42".
                    int ids = appContatoPopupBlog.SalvarRetorno(ct);


                    Dominio.tb_Rastreamento rastrear = new Dominio.tb_Rastreamento();
                    rastrear.Guid = guid;
                    // Empty strings become null so the row counts as having no email, which keeps
                    // it eligible for the backfill UPDATE.
                    rastrear.Email = (email == "") ? null : email;
                    rastrear.Nome = (nome == "") ? null : nome;
                    rastrear.Acao = "Envio de Formulário";
                    rastrear.AcaoID = 0;
                    rastrear.TipoID = 10;
                    rastrear.Pulou = false;
                    rastrear.Score = 0;
                    rastrear.Pagina = "Blog";
                    rastrear.DataCriacao = DateTime.Now;

                    contexto.Rastreamento.Add(rastrear);

                    // The UPDATE runs at once against the database, before SaveChanges, so it only
                    // touches rows already stored. The {0} to {2} placeholders are sent as
                    // parameters.
                    if(!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(nome))
                    {
                        string set = "UPDATE tb_Rastreamento SET Email = {0}, Nome = {1} WHERE Guid = {2} AND (Email IS NULL " +
                          " OR Email = '')";
                        contexto.Database.ExecuteSqlCommand(set, email, nome, guid);
                    }

                    // Inserts the tracking row added above.
                    contexto.SaveChanges();

                    retorno = "deu" + "=" + ids;
                }
                else
                {
                    // The email is already known, so no contact is saved, but the visit is still
                    // tracked in the same way.
                    Guid guid = Guid.Parse(guidH);

                    Dominio.tb_Rastreamento rastrear = new Dominio.tb_Rastreamento();
                    rastrear.Guid = guid;
                    rastrear.Email = (email == "") ? null : email;
                    rastrear.Nome = (nome == "") ? null : nome;
                    rastrear.Acao = "Envio de Formulário";
                    rastrear.AcaoID = 0;
                    rastrear.TipoID = 10;
                    rastrear.Pulou = false;
                    rastrear.Score = 0;
                    rastrear.Pagina = "Blog";
                    rastrear.DataCriacao = DateTime.Now;

                    contexto.Rastreamento.Add(rastrear);

                    if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(nome))
                    {
                        string set = "UPDATE tb_Rastreamento SET Email = {0}, Nome = {1} WHERE Guid = {2} AND (Email IS NULL " +
                          " OR Email = '')";
                        contexto.Database.ExecuteSqlCommand(set, email, nome, guid);
                    }

                    contexto.SaveChanges();

                    retorno = "deu" + "=" + 0;
                }
            }
            catch
            {
                // Any failure, including a bad guid, gives this reply. A contact saved before a
                // later failure stays saved.
                retorno = "nao" + "=" + 0;
            }

            return Json(retorno, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Logs that the visitor read a post. The action text is "Leu post " followed by the title,
        /// and the reply is "sim" or "nao".
        /// </summary>
        [AcceptVerbsAttribute(HttpVerbs.Get)]
        public JsonResult TaskLeituraBlog(string guid, string nome, string email, string titulo)
        {
            string retorno = "";

            try
            {
                // A null or malformed guid throws, which makes the reply "nao" with nothing
                // written.
                Guid guidObj = Guid.Parse(guid);

                Dominio.tb_Rastreamento rastrear = new Dominio.tb_Rastreamento();
                rastrear.Guid = guidObj;
                rastrear.Email = (email == "") ? null : email;
                rastrear.Nome = (nome == "") ? null : nome;
                rastrear.Acao = "Leu post " + titulo;
                rastrear.AcaoID = 0;
                rastrear.TipoID = 10;
                rastrear.Pulou = false;
                rastrear.Score = 0;
                rastrear.Pagina = "Blog";
                rastrear.DataCriacao = DateTime.Now;

                contexto.Rastreamento.Add(rastrear);

                if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(nome))
                {
                    string set = "UPDATE tb_Rastreamento SET Email = {0}, Nome = {1} WHERE Guid = {2} AND (Email IS NULL " +
                      " OR Email = '')";
                    contexto.Database.ExecuteSqlCommand(set, email, nome, guidObj);
                }

                contexto.SaveChanges();

                retorno = "sim";
            }
            catch (Exception)
            {
                retorno = "nao";
            }
            

            return Json(retorno, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Saves a newsletter subscriber and a tracking row with TipoID 2 and page "Newsletter
        /// Blog", without checking for a repeated email as TaskLeads does. The reply is the string
        /// "true" or "false", not a JSON boolean.
        /// </summary>
        [AcceptVerbsAttribute(HttpVerbs.Get)]
        public JsonResult TaskLeadsNewsLetter(string nome, string email, string guidH)
        {
            string retorno = "";

            try
            {
                Dominio.tb_NewsletterBlog ct = new Dominio.tb_NewsletterBlog();

                ct.Nome = nome;
                ct.Email = email;
                ct.DataCriacao = DateTime.Now;

                // The guid is parsed before Salvar, so a bad guidH stops the call before anything
                // is saved.
                Guid guid = Guid.Parse(guidH);

                appNewsletterBlog.Salvar(ct);

                Dominio.tb_Rastreamento rastrear = new Dominio.tb_Rastreamento();
                rastrear.Guid = guid;
                rastrear.Email = (email == "") ? null : email;
                rastrear.Nome = (nome == "") ? null : nome;
                rastrear.Acao = "Envio de Formulário";
                rastrear.AcaoID = 0;
                rastrear.TipoID = 2;
                rastrear.Pulou = false;
                rastrear.Score = 0;
                rastrear.Pagina = "Newsletter Blog";
                rastrear.DataCriacao = DateTime.Now;

                contexto.Rastreamento.Add(rastrear);

                if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(nome))
                {
                    string set = "UPDATE tb_Rastreamento SET Email = {0}, Nome = {1} WHERE Guid = {2} AND (Email IS NULL " +
                      " OR Email = '')";
                    contexto.Database.ExecuteSqlCommand(set, email, nome, guid);
                }

                contexto.SaveChanges();

                retorno = "true";
            }
            catch
            {
                retorno = "false";
            }


            return Json(retorno, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Only the context is disposed here, not the repositories.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                contexto.Dispose();
            base.Dispose(disposing);
        }
    }
}
