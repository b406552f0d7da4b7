/*
 * Provides the CMS actions for user accounts: a filtered list, create and edit with uniqueness and
 * password rules, and delete. Each action redirects to /CMS when no session account exists.
 * Passwords are stored as a hash made by Security.CustomPrincipal with a salt created when the
 * user is inserted. On edit, the posted PasswordHash is compared with the stored hash to decide
 * whether a new password was typed. Each successful insert, update or delete is logged with the
 * session's UsuarioID.
 */
using Dominio;
using Dominio.Estruturas;
using RepositorioEF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace Web.Areas.CMS.Controllers
{
    public class UsuariosController : Controller
    {
        private readonly UsuarioRepositorioEF appUsuario;
        private readonly LogRepositorioEF appLog;
        private readonly UsuarioTipoRepositorioEF appUsuarioTipo;

        public UsuariosController()
        {
            appUsuario = new UsuarioRepositorioEF();
            appUsuarioTipo = new UsuarioTipoRepositorioEF();
            appLog = new LogRepositorioEF();
        }

        /// <summary>
        /// Filters users by a creation period and by case-insensitive substrings of Nome, Email and
        /// Login, skipping empty fields. The TempData["Collection"] handling is the same as in the
        /// product filter.
        /// </summary>
        public IEnumerable<tb_Usuario> AplicarFiltro(FormCollection collection)
        {
            IEnumerable<tb_Usuario> dados = appUsuario.ListarTodos();
            if (collection != null)
            {
                if (collection.Count > 0)
                {
                    string dt1 = collection["Periodo1"];
                    string dt2 = collection["Periodo2"];
                    // The Nome, Email and Login keys must be present in a non-empty form, since
                    // ToLower on null throws. The period fields may be missing.
                    string nome = collection["Nome"].ToLower();
                    string email = collection["Email"].ToLower();
                    string login = collection["Login"].ToLower();

                    //PERIODO 1 = true; PERIODO 2 = true;
                    if (!string.IsNullOrEmpty(dt1) && !string.IsNullOrEmpty(dt2))
                    {
                        // Dates are parsed by Convert.ToDateTime with the current culture, and the
                        // start is truncated to midnight.
                        DateTime dataInicio = Convert.ToDateTime(dt1).Date;
                        // The end is widened to the last tick of that day, so an end of 10/05
                        // still includes records created at 23:59:59 on 10/05.
                        DateTime dataFim = Convert.ToDateTime(dt2).Date.AddDays(1).AddTicks(-1);
                        
                        dados = dados.Where(x => x.DataCriacao >= dataInicio && x.DataCriacao <= dataFim);
                    }
                    //PERIODO 1 = true; PERIODO 2 = false;
                    else if (!string.IsNullOrEmpty(dt1))
                    {
                        DateTime dataInicio = Convert.ToDateTime(dt1).Date;
                        dados = dados.Where(x => x.DataCriacao >= dataInicio);
                    }
                    //PERIODO 1 = false; PERIODO 2 = true;
                    else if (!string.IsNullOrEmpty(dt2))
                    {
                        DateTime dataFim = Convert.ToDateTime(dt2).Date.AddDays(1).AddTicks(-1);
                        dados = dados.Where(x => x.DataCriacao <= dataFim);
                    }

                    if (!string.IsNullOrEmpty(nome))
                        dados = dados.Where(x => x.Nome.ToLower().Contains(nome));

                    if (!string.IsNullOrEmpty(email))
                        dados = dados.Where(x => x.Email.ToLower().Contains(email));

                    if (!string.IsNullOrEmpty(login))
                        dados = dados.Where(x => x.Login.ToLower().Contains(login));

                    TempData["Collection"] = collection;
                }
                else TempData["Collection"] = null;
            }
            return dados;
        }

        public ActionResult Lista(FormCollection collection)
        {
            if (Security.SessionPersister.Account == null)
                return Redirect("/CMS");

            var dados = AplicarFiltro(collection);
            return View(dados);
        }
        
        /// <summary>
        /// A new user starts with UsuarioID 0 and UsuarioTipoID 1. An id that matches no user
        /// returns to Lista.
        /// </summary>
        public ActionResult Cadastro(string id)
        {
            if (Security.SessionPersister.Account == null)
                return Redirect("/CMS");

            tb_Usuario usuario = new tb_Usuario();
            usuario.UsuarioID = 0;
            usuario.UsuarioTipoID = 1;

            if (!string.IsNullOrEmpty(id))
            {
                var item = appUsuario.ListarPorId(id);
                if (item != null)
                {
                    return View(item);
                }
                return RedirectToAction("Lista");
            }
            return View(usuario);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Cadastro(tb_Usuario usuario, FormCollection formC)
        {
            if (Security.SessionPersister.Account == null)
                return Redirect("/CMS");

            // Every saved user gets type 1 regardless of the form. The TipoID model-state entry is
            // removed so it cannot fail validation.
            usuario.UsuarioTipoID = 1;
            ModelState.Remove("TipoID");
            if (ModelState.IsValid)
            {
                // On insert, login and e-mail must be unused by any user, compared
                // case-insensitively, and the typed password must have at least 6 characters. The
                // first rule that fails sets the message, and the form is shown again.
                if (usuario.UsuarioID == 0)
                {
                    if (appUsuario.ListarTodos().Count(x => x.Login.ToLower() == usuario.Login.ToLower()) > 0)
                    {
                        TempData["MensagemTipo"] = "Cadastro de Usuários";
                        TempData["MensagemSite"] = "Login já cadastrado.";
                    }
                    else if (appUsuario.ListarTodos().Count(x => x.Email.ToLower() == usuario.Email.ToLower()) > 0)
                    {
                        TempData["MensagemTipo"] = "Cadastro de Usuários";
                        TempData["MensagemSite"] = "E-mail já cadastrado.";
                    }
                    else if (usuario.PasswordHash.Length < 6)
                    {
                        TempData["MensagemTipo"] = "Cadastro de Usuários";
                        TempData["MensagemSite"] = "Informe no mínimo 6 caractres!";
                    }
                    else
                    {
                        // The new salt from CreateSalt(5) is kept in SaltKey and combined with the
                        // plain text to produce the stored hash. A new GUID is assigned as well.
                        string saltKey = Security.CustomPrincipal.CreateSalt(5);
                        string password = Security.CustomPrincipal.CreatePasswordHash(usuario.PasswordHash, saltKey);
                        usuario.SaltKey = saltKey;
                        usuario.PasswordHash = password;
                        usuario.GUID = Guid.NewGuid();

                        appUsuario.Salvar(usuario);

                        appLog.GerarLog("Inseriu", usuario, Security.SessionPersister.Account.UsuarioID);

                        return RedirectToAction("Cadastro", "Usuarios", new { id = usuario.UsuarioID });
                    }
                }
                else
                {
                    // On edit, the same checks apply, but the user being edited is left out of the
                    // uniqueness counts. The length rule checks the posted value, whether that is
                    // the stored hash or a newly typed password.
                    if (appUsuario.ListarTodos().Count(x => x.Login.ToLower() == usuario.Login.ToLower() && x.UsuarioID != usuario.UsuarioID) > 0)
                    {
                        TempData["MensagemTipo"] = "Cadastro de Usuários";
                        TempData["MensagemSite"] = "Login já cadastrado.";
                    }
                    else if (appUsuario.ListarTodos().Count(x => x.Email.ToLower() == usuario.Email.ToLower() && x.UsuarioID != usuario.UsuarioID) > 0)
                    {
                        TempData["MensagemTipo"] = "Cadastro de Usuários";
                        TempData["MensagemSite"] = "E-mail já cadastrado.";
                    }
                    else if (usuario.PasswordHash.Length < 6)
                    {
                        TempData["MensagemTipo"] = "Cadastro de Usuários";
                        TempData["MensagemSite"] = "Informe no mínimo 6 caractres!";
                    }
                    else
                    {
                        // A posted value that differs from the stored hash is treated as a new
                        // plain-text password and hashed with the SaltKey bound from the form. A
                        // value equal to the stored hash is saved unchanged.
                        if (usuario.PasswordHash != appUsuario.ListarPorId(usuario.UsuarioID.ToString()).PasswordHash)
                            usuario.PasswordHash = Security.CustomPrincipal.CreatePasswordHash(usuario.PasswordHash, usuario.SaltKey);
                        appUsuario.Salvar(usuario);

                        appLog.GerarLog("Atualizou", usuario, Security.SessionPersister.Account.UsuarioID);

                        return RedirectToAction("Lista");
                    }
                }
            }
            return View(usuario);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Excluir(string id)
        {
            if (Security.SessionPersister.Account == null)
                return Redirect("/CMS");

            // Loads the user, deletes it and then logs the removed object.
            var item = appUsuario.ListarPorId(id);
            appUsuario.Excluir(item);

            appLog.GerarLog("Deletou", item, Security.SessionPersister.Account.UsuarioID);

            return RedirectToAction("Lista");
        }
    }
}
