/*
 * Starts the MVC application: it registers areas and the default {controller}/{action}/{id} route,
 * limited to Web.Controllers, and then prepares the database. CriarBanco creates the schema when
 * none exists and seeds the four email types and user type 1. When the user table is empty, it
 * then inserts one user read from appSettings. Each seeding step first checks for existing rows,
 * so later starts add nothing.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web.Mvc;
using System.Web.Routing;
using Dominio;
using RepositorioEF;
using Web.Security;

namespace Web
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            // Keeps .axd handler requests out of MVC routing; it is registered before MapRoute so
            // the default route cannot capture them.
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "home", action = "Index", id = UrlParameter.Optional },
                new[] { "Web.Controllers" });

            CriarBanco();
        }

        private static void CriarBanco()
        {
            using (var contexto = new Contexto())
            {
                // EnsureCreated builds the whole schema from the model only when the database does
                // not exist; it leaves an existing schema unchanged.
                contexto.Database.EnsureCreated();

                // Ids are set by hand because tb_EmailTipo opts out of database generation; code
                // elsewhere passes these numbers as the tipo argument.
                if (!contexto.EmailTipo.Any())
                {
                    contexto.EmailTipo.Add(new tb_EmailTipo { EmailTipoID = 1, Nome = "Recuperação de senha" });
                    contexto.EmailTipo.Add(new tb_EmailTipo { EmailTipoID = 2, Nome = "SAC" });
                    contexto.EmailTipo.Add(new tb_EmailTipo { EmailTipoID = 3, Nome = "Revenda" });
                    contexto.EmailTipo.Add(new tb_EmailTipo { EmailTipoID = 4, Nome = "Pop-up de Lead" });
                }
                if (!contexto.UsuarioTipo.Any())
                    contexto.UsuarioTipo.Add(new tb_UsuarioTipo { UsuarioTipoID = 1, Nome = "Administrador" });
                // Saved here because the user step below goes through UsuarioRepositorioEF, which
                // opens its own Contexto and cannot see rows still pending in this one.
                contexto.SaveChanges();
            }

            var usuarios = new UsuarioRepositorioEF();
            if (!usuarios.ListarTodos().Any())
            {
                // Five random bytes Base64-encode to an eight-character salt, which is stored with
                // the user and appended to the password before hashing.
                string saltKey = CustomPrincipal.CreateSalt(5);
                usuarios.Salvar(new tb_Usuario
                {
                    UsuarioTipoID = 1,
                    Nome = ConfigurationManager.AppSettings["UsuarioNome"],
                    Email = ConfigurationManager.AppSettings["UsuarioEmail"],
                    Login = ConfigurationManager.AppSettings["UsuarioLogin"],
                    SaltKey = saltKey,
                    PasswordHash = CustomPrincipal.CreatePasswordHash(ConfigurationManager.AppSettings["UsuarioSenha"], saltKey),
                    GUID = Guid.NewGuid()
                });
            }
        }
    }
}
