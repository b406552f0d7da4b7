/*
 * Handles the site's public forms and click tracking over GET and answers with JSON strings.
 * GravaAcao turns a JSON list of "field,value" pairs into one tb_Rastreamento row. GravaPopup runs
 * a two-step lead popup: a call with a name creates the contact and links it by guid to the
 * visitor's tracking rows, and a later call with a phone, carrying the id from the first reply,
 * completes that contact; each step mails the recipient list selected by 4. Sac and Revenda save
 * their form, build an HTML message from encoded values and mail it, reporting success when at
 * least one send succeeds. All actions share one context, which is disposed with the controller.
 */
using Dominio;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using RepositorioEF;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Web.Controllers
{
    public class homeController : Controller
    {
        /// <summary>
        /// Shared across actions. Tracking and popup rows are added or changed here and written by
        /// its SaveChanges.
        /// </summary>
        readonly RepositorioEF.Contexto contexto;
        readonly RastreamentoRepositorioEF appRastreamento;
        readonly ContatoPopupRepositorioEF appContatoPopup;
        readonly SacRepositorioEF appSac;
        readonly RevendaRepositorioEF appRevenda;

        public homeController()
        {
            this.contexto = new RepositorioEF.Contexto();
            this.appRastreamento = new RastreamentoRepositorioEF();
            this.appContatoPopup = new ContatoPopupRepositorioEF();
            this.appSac = new SacRepositorioEF();
            this.appRevenda = new RevendaRepositorioEF();
        }
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// valor must be a JSON array of strings, each in the form "field,value", e.g.
        /// ["guid,&lt;guid&gt;","origem,3","acao,Home - Clicou banner"]. pulou is "true" or
        /// anything else.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get)]
        public JsonResult GravaAcao(string valor, string tipoID, string pulou)
        {
            try
            {
                List<string> newRegister = JsonConvert.DeserializeObject<List<string>>(valor);

                Dominio.tb_Rastreamento obj = new Dominio.tb_Rastreamento();

                foreach (var item in newRegister)
                {
                    // The field is the text before the first comma and the value is all the text
                    // after it, so a value may itself contain commas. An item with no comma fails
                    // at index 1, and the action then returns null.
                    string campo = item.Split(',')[0];
                    string value = item.Split(new[] { ',' }, 2)[1];

                    // Field names are compared in lower case. Unknown fields are ignored, and a
                    // repeated field overwrites the earlier value.
                    if (campo.ToLower() == "origem")
                    {
                        // The "origem" field fills TipoID. A non-numeric value throws and ends the
                        // action.
                        obj.TipoID = Convert.ToInt32(value);
                    }
                    else if (campo.ToLower() == "guid")
                    {
                        obj.Guid = Guid.Parse(value);
                    }
                    else if (campo.ToLower() == "email")
                    {
                        obj.Email = value;
                    }
                    else if (campo.ToLower() == "nome")
                    {
                        obj.Nome = value;
                    }
                    else if (campo.ToLower() == "acao")
                    {
                        // For "Home - Clicou banner", the text before the first '-' is "Home ",
                        // and dropping its last character gives Pagina "Home". Removing every
                        // "Home - " then leaves Acao "Clicou banner". A value that starts with '-'
                        // makes the Substring length -1 and throws.
                        if (value.Contains("-"))
                        {
                            string pagina = (value.Split('-')[0]).Substring(0, (value.Split('-')[0]).Length - 1);
                            obj.Acao = System.Text.RegularExpressions.Regex.Replace(value, System.Text.RegularExpressions.Regex.Escape(pagina) + " - ", "");
                            obj.Pagina = (value.Split('-')[0]).Substring(0, (value.Split('-')[0]).Length - 1);
                        }
                        else if (value.Contains("Menu"))
                        {
                            obj.Acao = value;
                            obj.Pagina = System.Text.RegularExpressions.Regex.Split(value, "Menu")[1].Substring(1, System.Text.RegularExpressions.Regex.Split(value, "Menu")[1].Length - 1);
                        }
                        else
                        {
                            obj.Acao = value;
                        }
                    }
                    else if (campo.ToLower() == "acaoid")
                    {
                        obj.AcaoID = Convert.ToInt32(value);
                    }
                }
                // Only the exact string "true" sets Pulou. Any other value, including "True" or
                // null, leaves it false.
                if (pulou == "true")
                {
                    obj.Pulou = true;
                }
                else
                {
                    obj.Pulou = false;
                }
                // Score is always stored as 0, and DataCriacao as the server's current time.
                obj.Score = 0;
                obj.DataCriacao = DateTime.Now;

                contexto.Rastreamento.Add(obj);
                contexto.SaveChanges();

                return Json("deu", JsonRequestBehavior.AllowGet);
            }
            catch
            {
                // Any failure, such as bad JSON, a malformed guid or a number that won't convert,
                // returns null instead of a JSON result.
                return null;
            }
        }

        /// <summary>
        /// A call with nome saves the contact and replies "deu=&lt;id&gt;". A later call with
        /// telefone and that id as idRetorno adds phone and company to the same contact. Both
        /// blocks can run in one call, and any exception replies "false".
        /// </summary>
        [AcceptVerbsAttribute(HttpVerbs.Get)]
        public JsonResult GravaPopup(string nome, string email, string telefone, string empresa, string guid, string idRetorno)
        {
            try
            {
                int ids = 0;
                // Step one runs only when a name is given. Otherwise ids stays 0 and the reply is
                // "deu=0".
                if (!string.IsNullOrEmpty(nome))
                {
                    tb_ContatoPopup ct = new Dominio.tb_ContatoPopup();

                    ct.Nome = nome;
                    ct.Email = email;

                    // The guid is parsed before saving, so a bad guid aborts the call before the
                    // contact is stored.
                    Guid uniqueId = Guid.Parse(guid);

                    ids = appContatoPopup.SalvarRetorno(ct);

                    string set = "UPDATE tb_Rastreamento SET Email = {0}, Nome = {1}, PopupContatoID = {2} WHERE Guid = {3} AND (Email IS NULL "+
                        " OR Email = '')";
                    // Stamps the email, name and new contact id onto this guid's tracking rows
                    // that still have no email. A null email is sent as an empty string.
                    contexto.Database.ExecuteSqlCommand(set, email ?? "", nome, ids, uniqueId);
                    contexto.SaveChanges();

                    string mensagem1 = "Dados do contato<br /><br />";
                    // Values are HTML-encoded because they are placed inside an HTML mail body.
                    mensagem1 += "Nome: " + HttpUtility.HtmlEncode(nome) + "<br />";
                    mensagem1 += "E-mail: " + HttpUtility.HtmlEncode(email);

                    //Envia Email
                    bool enviado = false;

                    ConfigEmailType configEmailWeb;

                    // Returns the recipient list selected by 4 and, through configEmailWeb, the
                    // sender settings used for every message.
                    var listaEmailsWeb = new EmailRecebimentoRepositorioEF().EmailsRecebimentoSend(4, out configEmailWeb);

                    foreach (var item in listaEmailsWeb)
                    {
                        // Each recipient gets a separate message. A false result does not stop the
                        // loop or change the reply.
                        bool env = Library.SendMail(configEmailWeb, configEmailWeb.Email, item.Email, null, null, ConfigurationManager.AppSettings["SiteName"] + " - Pop-Up de Lead", mensagem1, null, false);
                        if (env)
                        {
                            enviado = env;
                        }
                    }
                }

                // Step two runs only when a phone is given.
                if (!string.IsNullOrEmpty(telefone))
                {
                    int idR = 0;

                    if (!string.IsNullOrEmpty(idRetorno))
                    {
                        // A missing idRetorno leaves idR at 0. A non-numeric one throws, and the
                        // reply is "false".
                        idR = Convert.ToInt32(idRetorno);
                    }

                    // The contact from step one is looked up by id. When none matches, the email
                    // is used instead.
                    tb_ContatoPopup retorno = contexto.ContatoPopup.Where(x => x.ContatoPopupID == idR).FirstOrDefault();

                    if (retorno != null)
                    {
                        retorno.Telefone = telefone;
                        retorno.Empresa = empresa;

                        contexto.SaveChanges();
                    }
                    else
                    {
                        // With no id match and no email, nothing is stored, but the mail below is
                        // still sent.
                        if (!string.IsNullOrEmpty(email))
                        {
                            var contatosEmail = contexto.ContatoPopup.Where(x => x.Email == email);
                            if (contatosEmail.Count() > 0)
                            {
                                // When several contacts share the email, only the first one
                                // returned is updated.
                                tb_ContatoPopup retornoEmail = contatosEmail.FirstOrDefault();

                                retornoEmail.Telefone = telefone;
                                retornoEmail.Empresa = empresa;

                                contexto.SaveChanges();
                            }
                            else
                            {
                                // No contact has this email, so a new one is created with all four
                                // fields. nome may be empty here.
                                tb_ContatoPopup obj = new Dominio.tb_ContatoPopup();

                                obj.Nome = nome;
                                obj.Email = email;
                                obj.Telefone = telefone;
                                obj.Empresa = empresa;

                                appContatoPopup.SalvarRetorno(obj);
                                contexto.SaveChanges();
                            }
                        }
                    }

                    // This mail is sent in every step-two call, whichever branch above ran.
                    string mensagem = "Dados do contato<br /><br />";
                    mensagem += "Nome: " + HttpUtility.HtmlEncode(nome) + "<br />";
                    mensagem += "E-mail: " + HttpUtility.HtmlEncode(email) + "<br />";
                    mensagem += "Empresa: " + HttpUtility.HtmlEncode(empresa) + "<br />";
                    mensagem += "Telefone: " + HttpUtility.HtmlEncode(telefone);

                    //Envia Email
                    bool enviado = false;

                    ConfigEmailType configEmail;

                    var listaEmails = new EmailRecebimentoRepositorioEF().EmailsRecebimentoSend(4, out configEmail);

                    foreach (var item in listaEmails)
                    {
                        bool env = Library.SendMail(configEmail, configEmail.Email, item.Email, null, null, ConfigurationManager.AppSettings["SiteName"] + " - Pop-Up de Lead", mensagem, null, false);
                        if (env)
                        {
                            enviado = env;
                        }
                    }
                }
                // ids is the contact id from step one, or 0 when step one did not run. A new
                // contact 15 gives "deu=15".
                return Json("deu" + "=" + ids, JsonRequestBehavior.AllowGet);
            }
            catch
            {
                return Json("false", JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Saves a customer-service message, links the name and email to the visitor's guid and
        /// mails the details to the recipient list selected by 2. A null argument throws on
        /// Replace, and the reply is then "false".
        /// </summary>
        [AcceptVerbsAttribute(HttpVerbs.Get)]
        public JsonResult Sac(string nome, string email, string telefone, string assunto, string mensagem, string GuidH)
        {
            try
            {
                Dominio.tb_Sac obj = new Dominio.tb_Sac();
                
                // Apostrophes become spaces before trimming, so " D'Avila " becomes "D Avila".
                obj.Nome = nome.Replace("'", " ").Trim();
                obj.Email = email.Replace("'", " ").Trim();
                obj.Telefone = telefone.Replace("'", " ").Trim();
                obj.Assunto = assunto.Replace("'", " ").Trim();
                obj.Mensagem = mensagem.Replace("'", " ").Trim();

                // The guid is parsed before the save, so a malformed GuidH stores nothing.
                Guid obtido = Guid.Parse(GuidH);

                //Cadastrar nos emails
                Dominio.tb_Sac sac = new Dominio.tb_Sac();
                
                // The cleaned values are copied into a new entity, which also gets the creation
                // time and Convertido false.
                sac.Nome = obj.Nome;
                sac.Email = obj.Email;
                sac.Telefone = obj.Telefone;
                sac.Assunto = obj.Assunto;
                sac.Mensagem = obj.Mensagem;
                sac.DataCriacao = DateTime.Now;
                sac.Convertido = false;

                appSac.Salvar(sac);

                //cadastra primeiro no Rastreamento para filtrar mais tarde.
                Dominio.tb_Rastreamento rastrear = new Dominio.tb_Rastreamento();
                // This tracking row also carries TipoForm, which the other tracking rows in these
                // controllers leave unset.
                rastrear.Guid = obtido;
                rastrear.Email = sac.Email;
                rastrear.Nome = sac.Nome;
                rastrear.Acao = "Envio de Formulário";
                rastrear.Pagina = "SAC";
                rastrear.TipoForm = "Cadastro de SAC";
                rastrear.AcaoID = 0;
                rastrear.TipoID = 2;
                rastrear.Pulou = false;
                rastrear.Score = 0;
                rastrear.DataCriacao = DateTime.Now;

                contexto.Rastreamento.Add(rastrear);

                string set = "UPDATE tb_Rastreamento SET Email = {0}, Nome = {1} WHERE Guid = {2} AND (Email IS NULL " +
                      " OR Email = '')";
                // Runs before SaveChanges and without a check here, so earlier rows of this guid
                // without an email receive the cleaned name and email even when those are empty.
                contexto.Database.ExecuteSqlCommand(set, sac.Email, sac.Nome, obtido);

                contexto.SaveChanges();

                string mensagem1 = "Dados do contato<br /><br />";
                mensagem1 += "Nome: " + HttpUtility.HtmlEncode(sac.Nome) + "<br />";
                mensagem1 += "E-mail: " + HttpUtility.HtmlEncode(sac.Email) + "<br />";
                mensagem1 += "Telefone: " + HttpUtility.HtmlEncode(sac.Telefone) + "<br />";
                mensagem1 += "Assunto: " + HttpUtility.HtmlEncode(sac.Assunto) + "<br />";
                // Newlines in the encoded message become <br /> so line breaks survive in the HTML
                // mail.
                mensagem1 += "Mensagem:<br /> " + HttpUtility.HtmlEncode(sac.Mensagem).Replace("\n", "<br />");

                //Envia Email
                bool enviado = false;

                ConfigEmailType configEmail;

                var listaEmails = new EmailRecebimentoRepositorioEF().EmailsRecebimentoSend(2, out configEmail);

                foreach (var item in listaEmails)
                {
                    bool env = Library.SendMail(configEmail, configEmail.Email, item.Email, null, null, ConfigurationManager.AppSettings["SiteName"] + " - SAC", mensagem1, null, false);
                    if (env)
                    {
                        enviado = env;
                    }
                }

                //Se conseguir enviar para os 2 email, retorna sucesso, se falhar para 2 é falha 
                if (enviado)
                {
                    // "deu" means at least one recipient accepted the mail. An empty recipient
                    // list gives "false" even though the message is already saved.
                    return Json("deu", JsonRequestBehavior.AllowGet);
                }
                else
                {
                    // TempData keeps the failure note only for the next request. It is set on both
                    // failure paths.
                    TempData["MensagemTipo"] = "SAC";
                    TempData["MensagemSite"] = "Falha ao enviar a Mensagem...";

                    return Json("false", JsonRequestBehavior.AllowGet);
                }
            }
            catch
            {
                TempData["MensagemTipo"] = "SAC";
                TempData["MensagemSite"] = "Falha ao enviar a Mensagem...";

                return Json("false", JsonRequestBehavior.AllowGet);
            }

        }
        /// <summary>
        /// Follows the same flow as Sac for reseller requests, but writes no tracking row. The mail
        /// goes to the recipient list selected by 3.
        /// </summary>
        [AcceptVerbsAttribute(HttpVerbs.Get)]
        public JsonResult Revenda(string nome, string email, string telefone, string cnpj, string mensagem, string GuidH)
        {
            try
            {
                Dominio.tb_Revenda obj = new Dominio.tb_Revenda();

                obj.Nome = nome.Replace("'", " ").Trim();
                obj.Email = email.Replace("'", " ").Trim();
                obj.Telefone = telefone.Replace("'", " ").Trim();
                obj.CNPJ = cnpj.Replace("'", " ").Trim();
                obj.Mensagem = mensagem.Replace("'", " ").Trim();

                // Because the guid is parsed here, a malformed GuidH aborts with "false" before
                // anything is saved.
                Guid obtido = Guid.Parse(GuidH);

                //Cadastrar nos emails
                Dominio.tb_Revenda rev = new Dominio.tb_Revenda();

                rev.Nome = obj.Nome;
                rev.Email = obj.Email;
                rev.Telefone = obj.Telefone;
                rev.CNPJ = obj.CNPJ;
                rev.Mensagem = obj.Mensagem;
                rev.DataCriacao = DateTime.Now;
                rev.Convertido = false;

                appRevenda.Salvar(rev);
                contexto.SaveChanges();

                string mensagem1 = "Dados do contato<br /><br />";
                mensagem1 += "Nome: " + HttpUtility.HtmlEncode(rev.Nome) + "<br />";
                mensagem1 += "E-mail: " + HttpUtility.HtmlEncode(rev.Email) + "<br />";
                mensagem1 += "Telefone: " + HttpUtility.HtmlEncode(rev.Telefone) + "<br />";
                mensagem1 += "CNPJ: " + HttpUtility.HtmlEncode(rev.CNPJ) + "<br />";
                mensagem1 += "Mensagem:<br /> " + HttpUtility.HtmlEncode(rev.Mensagem).Replace("\n", "<br />");

                //Envia Email
                bool enviado = false;

                ConfigEmailType configEmail;

                var listaEmails = new EmailRecebimentoRepositorioEF().EmailsRecebimentoSend(3, out configEmail);

                foreach (var item in listaEmails)
                {
                    bool env = Library.SendMail(configEmail, configEmail.Email, item.Email, null, null, ConfigurationManager.AppSettings["SiteName"] + " - Quero Revender", mensagem1, null, false);
                    if (env)
                    {
                        enviado = env;
                    }
                }

                //Se conseguir enviar para os 2 email, retorna sucesso, se falhar para 2 é falha 
                if (enviado)
                {
                    // As in Sac, one accepted send is enough for "deu".
                    return Json("deu", JsonRequestBehavior.AllowGet);
                }
                else
                {
                    TempData["MensagemTipo"] = "Quero Revender";
                    TempData["MensagemSite"] = "Falha ao enviar a Mensagem...";

                    return Json("false", JsonRequestBehavior.AllowGet);
                }
            }
            catch
            {
                TempData["MensagemTipo"] = "Quero Revender";
                TempData["MensagemSite"] = "Falha ao enviar a Mensagem...";

                return Json("false", JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Only the context is disposed, not the repositories created in the constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                contexto.Dispose();
            base.Dispose(disposing);
        }
    }
}
