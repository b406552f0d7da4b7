/*
 * Lets a signed-in CMS user edit their own name and e-mail or change their password. It also lets
 * a user without a session reset a forgotten password through the GUID link mailed by
 * LoginController. The reset takes two steps: the GET EsqueciSenha finds the user whose SenhaGuid
 * matches the link. The POST then checks that GUID again from the route before storing a new hash
 * from CustomPrincipal.CreatePasswordHash and the user's SaltKey. Successful changes are logged
 * with GerarLog.
 */
using Dominio;
using RepositorioEF;
using System.Web.Mvc;
using Web.Security;
using System.Linq;

namespace Web.Areas.CMS.Controllers
{
    public class MinhaContaController : Controller
    {

        private readonly UsuarioRepositorioEF appUsuario;
        private readonly LogRepositorioEF appLog;
        public MinhaContaController()
        {
            appUsuario = new UsuarioRepositorioEF();
            appLog = new LogRepositorioEF();
        }
        /// <summary>
        /// The view gets a fresh tb_Usuario holding only these six fields copied from the stored
        /// user, not the loaded entity itself.
        /// </summary>
        public ActionResult Index()
        {
            if (SessionPersister.Account == null)
                return Redirect("/CMS");
            tb_Usuario usuarioLista = new tb_Usuario();
            tb_Usuario usuario = appUsuario.ListarPorId(SessionPersister.Account.UsuarioID.ToString());

            usuarioLista.UsuarioID = usuario.UsuarioID;
            usuarioLista.Email = usuario.Email;
            usuarioLista.Nome = usuario.Nome;
            usuarioLista.Login = usuario.Login;
            usuarioLista.PasswordHash = usuario.PasswordHash;
            usuarioLista.UsuarioTipoID = usuario.UsuarioTipoID;

            
            return View(usuarioLista);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Index(tb_Usuario usuario)
        {
            // If the posted UsuarioID differs from the session's, the caller is sent away, so a
            // user can edit only their own account.
            if (SessionPersister.Account == null || usuario.UsuarioID != SessionPersister.Account.UsuarioID)
                return Redirect("/CMS");

            if (ModelState.IsValid)
            {

                tb_Usuario user = appUsuario.ListarPorId(usuario.UsuarioID.ToString());
                // Counts non-deleted users other than this one with the same e-mail. Any match
                // rejects the change and re-shows the stored values, not the posted ones.
                int bloCount = appUsuario.ListarTodos().Where(x => x.Email == usuario.Email && x.Deletado == false && x.UsuarioID != user.UsuarioID).Count();

                if (bloCount > 0)
                {
                    TempData["MensagemTipo"] = "Minha Conta";
                    TempData["MensagemSite"] = "E-mail já cadastrado.";
                    tb_Usuario usuarioLista = new tb_Usuario();

                    usuarioLista.UsuarioID = user.UsuarioID;
                    usuarioLista.Email = user.Email;
                    usuarioLista.Nome = user.Nome;
                    usuarioLista.Login = user.Login;
                    usuarioLista.PasswordHash = user.PasswordHash;
                    usuarioLista.UsuarioTipoID = user.UsuarioTipoID;

                    return View(usuarioLista);   
                }
                else
                {
                    // Only Nome and Email are copied onto the loaded entity, so other posted
                    // fields never reach Salvar. The log entry receives the posted object.
                    user.Nome = usuario.Nome;
                    user.Email = usuario.Email;
                    appUsuario.Salvar(user);
                    appLog.GerarLog("Atualizou", usuario, SessionPersister.Account.UsuarioID);
                    return RedirectToAction("Lista", "Usuarios");
                }
            }
            else
            {
                return View(usuario);
            }
        }

        [HttpGet]
        public ActionResult EsqueciSenha(string id = "")
        {
            tb_Usuario usuario = new tb_Usuario();
            
            // Without an id, or with a GUID that no user's SenhaGuid holds, the visitor is sent to
            // the site root.
            if (!string.IsNullOrEmpty(id))
            {

                System.Guid guid = LerGuidRecuperacao(id) ?? System.Guid.Empty;
                
                if (appUsuario.ListarTodos().Where(x => x.SenhaGuid == guid).Count() == 0)
                {
                    return Redirect("/");
                }
                else
                {
                    tb_Usuario data = appUsuario.ListarTodos().Where(x => x.SenhaGuid == guid).FirstOrDefault();
                    usuario.Login = data.Login;
                    usuario.Nome = data.Nome;
                    usuario.UsuarioID = data.UsuarioID;
                    
                }
                
                    
            }
            else
            {
                return Redirect("/");
            }

            return View(usuario);
        }


        /// <summary>
        /// The GUID is read again from the route id of the posted URL and must equal the user's
        /// stored SenhaGuid, so the UsuarioID field alone is not enough. The two new passwords must
        /// match and be at least 6 characters after trimming. On success, SenhaGuid becomes null,
        /// so the same link no longer finds the user, and the log uses the user's own ID. On
        /// failure, for example "abc12", the form is shown again with only login, name and ID.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EsqueciSenha(FormCollection collection)
        {

            tb_Usuario usuario = new tb_Usuario();
            string id = collection["UsuarioID"];
            string senhaNova = collection["NovaSenha"];
            string senhaConfirmacao = collection["ConfirmaSenha"];


            tb_Usuario objUser = appUsuario.ListarPorId(id);
            System.Guid? guidRecuperacao = LerGuidRecuperacao(System.Convert.ToString(RouteData.Values["id"]));
            if (objUser == null || !guidRecuperacao.HasValue || !objUser.SenhaGuid.HasValue || objUser.SenhaGuid.Value != guidRecuperacao.Value)
            {
                return Redirect("/");
            }
            if (senhaNova == senhaConfirmacao)
            {
                if (senhaNova.Trim().Length >= 6)
                {
                    string passwordHash = CustomPrincipal.CreatePasswordHash(senhaNova, objUser.SaltKey);
                    objUser.PasswordHash = passwordHash;
                    objUser.SenhaGuid = null;
                    appUsuario.Salvar(objUser);
                    appLog.GerarLog("Atualizou", objUser, objUser.UsuarioID);
                    return Redirect("/CMS");
                }
                else
                {
                    TempData["MensagemTipo"] = "Minha Conta";
                    TempData["MensagemSite"] = "Informe no mínimo 6 caractres!";
                }
                     
            }
            else
            {
                TempData["MensagemTipo"] = "Minha Conta";
                TempData["MensagemSite"] = "As senhas estão diferentes!";
            }


            usuario.Login = objUser.Login;
            usuario.Nome = objUser.Nome;
            usuario.UsuarioID = objUser.UsuarioID;
            return View(usuario);

        }

        /// <summary>
        /// Takes the text after the last '=' and parses it as a GUID, so both "guid=&lt;value&gt;"
        /// and a bare GUID yield &lt;value&gt;. Null, empty or unparsable input gives null.
        /// </summary>
        private static System.Guid? LerGuidRecuperacao(string valor)
        {
            if (string.IsNullOrEmpty(valor))
                return null;
            string[] partes = valor.Split('=');
            System.Guid guid;
            if (System.Guid.TryParse(partes[partes.Length - 1], out guid))
                return guid;
            return null;
        }
        
        /// <summary>
        /// The user comes from the id argument. The current password is checked by hashing it with
        /// the stored SaltKey and comparing it with PasswordHash. The new pair must then match and
        /// be at least 6 trimmed characters. Success replies with an empty string, each failed rule
        /// replies with its message, and a missing session replies "false".
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult AlterarSenha(string id = null, string senhaAtual = null, string senhaNova = null, string senhaConfirmacao = null)
        {

            string bloResult = "";
            if (SessionPersister.Account == null)
                return Json("false", JsonRequestBehavior.AllowGet);
            tb_Usuario objUser = appUsuario.ListarPorId(id);
            string currentPasswordHash = CustomPrincipal.CreatePasswordHash(senhaAtual, objUser.SaltKey);
            
            if (objUser.PasswordHash == currentPasswordHash)
            {
                if (senhaNova == senhaConfirmacao)
                {
                    if (senhaNova.Trim().Length >= 6)
                    {
                        string passwordHash = CustomPrincipal.CreatePasswordHash(senhaNova, objUser.SaltKey);
                        objUser.PasswordHash = passwordHash;
                        appUsuario.Salvar(objUser);
                        appLog.GerarLog("Atualizou", objUser, SessionPersister.Account.UsuarioID);
                        Redirect("/CMS");

                    }
                    else
                    {
                        bloResult = "Informe no mínimo 6 caractres!";
                    }
                     
                }
                else
                {
                    bloResult = "As senhas estão diferentes!";
                }
            }
            else
            {
                bloResult = "Senha atual está incorreta!";
            }



            return Json(bloResult, JsonRequestBehavior.AllowGet);
        }
    }
}
