/*
 * Covers CMS user accounts: creation with login, e-mail and password-length rules, edits through
 * Reenviar, the list's period and text filters, deletion, Minha Conta self-service and password
 * recovery by an e-mailed link. Each credential check logs in with a new Site, so it proves the
 * password independently of the admin session.
 */
using System;
using Xunit;

namespace Web.Tests
{
    public class UsuariosTests
    {
        readonly Site site = new Site().Entrar();

        string[] Usuario(string login, string senha = "segredo1", string email = null)
        {
            return new[] { "UsuarioID", "0", "UsuarioTipoID", "1", "Nome", "Nome " + login, "Email", email ?? login + "@teste.local", "Login", login, "PasswordHash", senha };
        }

        int Criar(string login)
        {
            var destino = Site.Destino(site.Formulario("/CMS/Usuarios/Cadastro", "/CMS/Usuarios/Cadastro", Usuario(login)));
            // A successful create redirects to a URL, and the new user's id is read from the text
            // after its last '/'.
            return int.Parse(destino.Substring(destino.LastIndexOf('/') + 1));
        }

        [Fact]
        public void UsuariosCadastroRegrasEdicaoFiltrosEExclusao()
        {
            var login = Site.Unico("u");
            int id = Criar(login);
            new Site().Entrar(login, "segredo1");
            // The stored passwordhash must differ from the plain password, and the creation date
            // must be today.
            Assert.Equal(DateTime.Today, Site.Sql("SELECT datacriacao::date FROM tb_usuario WHERE usuarioid = @p0 AND passwordhash <> 'segredo1'", id));

            // The login differs only by case and comes with a fresh e-mail, so the duplicate check
            // has to ignore case.
            Assert.Contains("Login já cadastrado.", Site.Ler(site.Formulario("/CMS/Usuarios/Cadastro", "/CMS/Usuarios/Cadastro", Usuario(login.ToUpper(), email: Site.Unico("e")))));
            Assert.Contains("E-mail já cadastrado.", Site.Ler(site.Formulario("/CMS/Usuarios/Cadastro", "/CMS/Usuarios/Cadastro", Usuario(Site.Unico("u"), email: login + "@teste.local"))));
            // Five characters, one below the six-character minimum.
            Assert.Contains("Informe no mínimo 6 caractres!", Site.Ler(site.Formulario("/CMS/Usuarios/Cadastro", "/CMS/Usuarios/Cadastro", Usuario(Site.Unico("u"), "12345"))));

            Assert.Equal("/CMS/Usuarios/Lista", Site.Destino(site.Reenviar("/CMS/Usuarios/Cadastro/" + id, "/CMS/Usuarios/Cadastro/" + id, "Nome", "Outro " + login)));
            // Editing only the name resends the form's PasswordHash value, yet the old password
            // must still work.
            new Site().Entrar(login, "segredo1");
            site.Reenviar("/CMS/Usuarios/Cadastro/" + id, "/CMS/Usuarios/Cadastro/" + id, "PasswordHash", "trocada1");
            new Site().Entrar(login, "trocada1");

            string hoje = DateTime.Today.ToString("yyyy-MM-dd"), amanha = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), ontem = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
            // Filters with "OUTRO" in a different case and with only the start of the e-mail.
            Func<string, string, string> lista = (p1, p2) => Site.Ler(site.Post("/CMS/Usuarios/Lista", "Periodo1", p1, "Periodo2", p2, "Nome", "OUTRO", "Email", login + "@", "Login", login));
            Assert.Contains("Outro " + login + "</td>", lista(hoje, hoje));
            // The chosen start date must be echoed back into the filter input.
            Assert.Contains("value=\"" + hoje + "\"", lista(hoje, ""));
            Assert.Contains("Outro " + login + "</td>", lista("", hoje));
            // A start date of tomorrow or an end date of yesterday must hide a user created today.
            Assert.DoesNotContain("Outro " + login + "</td>", lista(amanha, ""));
            Assert.DoesNotContain("Outro " + login + "</td>", lista("", ontem));

            site.Formulario("/CMS/Usuarios/Lista", "/CMS/Usuarios/Excluir/" + id);
            Assert.Null(Site.Sql("SELECT 1 FROM tb_usuario WHERE usuarioid = @p0", id));
        }

        [Fact]
        public void MinhaContaDadosESenha()
        {
            var login = Site.Unico("u");
            int id = Criar(login);
            var conta = new Site().Entrar(login, "segredo1");
            Assert.Contains("value=\"" + login + "@teste.local\"", conta.Texto("/CMS/MinhaConta"));

            Assert.Contains("E-mail já cadastrado.", Site.Ler(conta.Formulario("/CMS/MinhaConta", "/CMS/MinhaConta", "UsuarioID", id.ToString(), "Nome", "X", "Email", "admin@site.local")));
            Assert.Equal("/CMS/Usuarios/Lista", Site.Destino(conta.Formulario("/CMS/MinhaConta", "/CMS/MinhaConta", "UsuarioID", id.ToString(), "Nome", "Novo", "Email", "n" + login + "@teste.local")));
            Assert.Equal("Novo", Site.Sql("SELECT nome FROM tb_usuario WHERE usuarioid = @p0 AND email = @p1", id, "n" + login + "@teste.local"));

            Func<string, string, string, string> alterar = (atual, nova, confirmacao) => Site.Ler(conta.Post("/CMS/MinhaConta/AlterarSenha", "id", id.ToString(), "senhaAtual", atual, "senhaNova", nova, "senhaConfirmacao", confirmacao));
            Assert.Equal("\"Senha atual está incorreta!\"", alterar("errada", "novasenha", "novasenha"));
            Assert.Equal("\"As senhas estão diferentes!\"", alterar("segredo1", "novasenha", "outrasenha"));
            Assert.Equal("\"Informe no mínimo 6 caractres!\"", alterar("segredo1", "12345", "12345"));
            // A successful change answers with an empty JSON string.
            Assert.Equal("\"\"", alterar("segredo1", "novasenha", "novasenha"));
            new Site().Entrar(login, "novasenha");
            // The old password no longer logs in, so there is no redirect.
            Assert.Null(Site.Destino(new Site().Post("/CMS/Login/LogIn", "Login", login, "PasswordHash", "segredo1")));
        }

        [Fact]
        public void RecuperacaoDeSenhaPorEmail()
        {
            site.ContaSmtp();
            var login = Site.Unico("u");
            Criar(login);
            var visitante = new Site();
            Assert.Equal("\"E-mail não cadastrado!\"", Site.Ler(visitante.Post("/CMS/Login/EsqueciSenha", "email", "nao" + login + "@teste.local")));
            Assert.Equal("\"Mensagem enviada para o e-mail cadastrado.\"", Site.Ler(visitante.Post("/CMS/Login/EsqueciSenha", "email", login + "@teste.local")));

            var email = Site.Email(login + "@teste.local");
            // Pulls the recovery path, with its GUID, out of the e-mail's absolute link.
            var link = System.Text.RegularExpressions.Regex.Match(email, Site.Url + "(/CMS/MinhaConta/EsqueciSenha/guid=[0-9a-f-]+)").Groups[1].Value;
            Assert.Contains("Nome " + login, visitante.Texto(link));
            // An unknown GUID redirects to the home page.
            Assert.Equal("/", Site.Destino(visitante.Get("/CMS/MinhaConta/EsqueciSenha/guid=" + Guid.NewGuid())));

            var usuario = Site.Sql("SELECT usuarioid FROM tb_usuario WHERE login = @p0", login).ToString();
            Assert.Contains("As senhas estão diferentes!", Site.Ler(visitante.Formulario(link, link, "UsuarioID", usuario, "NovaSenha", "recuperada", "ConfirmaSenha", "outra")));
            Assert.Contains("Informe no mínimo 6 caractres!", Site.Ler(visitante.Formulario(link, link, "UsuarioID", usuario, "NovaSenha", "curta", "ConfirmaSenha", "curta")));
            Assert.Equal("/CMS", Site.Destino(visitante.Formulario(link, link, "UsuarioID", usuario, "NovaSenha", "recuperada", "ConfirmaSenha", "recuperada")));
            new Site().Entrar(login, "recuperada");
            // Once the password has been reset, the same link only redirects home.
            Assert.Equal("/", Site.Destino(visitante.Get(link)));
        }
    }
}
