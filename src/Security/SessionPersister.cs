/*
 * Keeps the user's login and entity in the ASP.NET session. When the session holds a username but
 * no user, Account reloads the user from the database by login and caches it back.
 */
using System.Linq;
using System.Web;
using Dominio;
using RepositorioEF;

namespace Web.Security
{
    public static class SessionPersister
    {
        public static string Username
        {
            // An absent or non-string value reads as empty, which Account treats as no user.
            get { return HttpContext.Current.Session["username"] as string ?? ""; }
            set { HttpContext.Current.Session["username"] = value; }
        }

        public static tb_Usuario Account
        {
            get
            {
                var conta = HttpContext.Current.Session["account"] as tb_Usuario;
                if (conta == null && !string.IsNullOrEmpty(Username))
                {
                    conta = new UsuarioRepositorioEF().ListarTodos().FirstOrDefault(x => x.Login == Username);
                    Account = conta;
                }
                return conta;
            }
            set { HttpContext.Current.Session["account"] = value; }
        }
    }
}
