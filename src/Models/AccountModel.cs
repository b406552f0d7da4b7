/*
 * Checks credentials. It takes the first user whose Login matches exactly, recomputes the hash
 * from the given password and that user's stored salt, and returns the user only on a match,
 * otherwise null.
 */
using System.Linq;
using Dominio;
using RepositorioEF;
using Web.Security;

namespace Web.Models
{
    public class AccountModel
    {
        public tb_Usuario login(string login, string password)
        {
            var usuario = new UsuarioRepositorioEF().ListarTodos().FirstOrDefault(x => x.Login == login);
            if (usuario != null && usuario.PasswordHash == CustomPrincipal.CreatePasswordHash(password, usuario.SaltKey))
                return usuario;
            return null;
        }
    }
}
