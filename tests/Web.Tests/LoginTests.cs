/*
 * Checks the CMS login gate. Without a session, CMS pages redirect to /CMS and actions either
 * answer 404 or return their failure text. Logging in, logging out and a wrong password each leave
 * a row in tb_log. Every test builds its own Site, so each one starts with no cookies.
 */
using Xunit;

namespace Web.Tests
{
    public class LoginTests
    {
        [Fact]
        public void UsuarioEntraESai()
        {
            var site = new Site();
            // Site turns off automatic redirects, so the redirect to the login page can be read
            // from the Location header.
            Assert.Equal("/CMS", Site.Destino(site.Get("/CMS/Categoria/Lista")));
            site.Entrar();
            Assert.Equal(System.Net.HttpStatusCode.OK, site.Get("/CMS/Categoria/Lista").StatusCode);
            site.Get("/CMS/Login/LogOut");
            Assert.Equal("/CMS", Site.Destino(site.Get("/CMS/Categoria/Lista")));
            // Reading the newest tb_log row works only because tests run one at a time, so no
            // other test can log in between.
            Assert.Equal("Logoff", Site.Sql("SELECT acao FROM tb_log ORDER BY logid DESC LIMIT 1"));
        }

        [Fact]
        public void SemLoginOCmsNaoMudaNada()
        {
            var visitante = new Site();
            // Each request below comes from a visitor with no session. Each one must be refused,
            // with a redirect, a 404 or a failure answer.
            Assert.Equal("/CMS", Site.Destino(visitante.Get("/CMS/Usuarios/Cadastro/1")));
            Assert.Equal(System.Net.HttpStatusCode.NotFound, visitante.Get("/CMS/Categoria/Excluir/0").StatusCode);
            Assert.Equal("\"false\"", visitante.Texto("/CMS/Paginas/SetIdioma?idioma=pt&limpar=true"));
            Assert.Equal("\"false\"", Site.Ler(visitante.Post("/CMS/MinhaConta/AlterarSenha", "id", "1", "senhaAtual", "admin123", "senhaNova", "x", "senhaConfirmacao", "y")));
            Assert.Equal("\"Falha ao atualizar a ordem da categoria!\"", Site.Ler(visitante.Post("/CMS/Categoria/AlterarOrdemLista", "categoriaID", "1", "ordem", "9")));
            Assert.Equal("\"Falha ao enviar o e-mail!\"", Site.Ler(visitante.Post("/CMS/EmailEnvio/TesteEmailEnvio", "EmailIdFrom", "1", "EmailTo", "x@teste.local", "Mensagem", "x")));
        }

        [Fact]
        public void SenhaErradaMostraMensagemEGravaLog()
        {
            // A unique, unknown login makes the log row for this attempt the only row with that
            // login.
            var login = Site.Unico("x");
            var resposta = new Site().Post("/CMS/Login/LogIn", "Login", login, "PasswordHash", "errada");
            Assert.Contains("Usuário ou senha inválida.", Site.Ler(resposta));
            Assert.Equal("Acesso inválido", Site.Sql("SELECT acao FROM tb_log WHERE login = @p0", login));
        }

        [Fact]
        public void CampoVazioSoMostraOFormulario()
        {
            // With an empty password the form is shown again, without the invalid-credentials
            // message.
            var html = Site.Ler(new Site().Post("/CMS/Login/LogIn", "Login", "admin", "PasswordHash", ""));
            Assert.Contains("name=\"PasswordHash\"", html);
            Assert.DoesNotContain("inválida", html);
        }
    }
}
