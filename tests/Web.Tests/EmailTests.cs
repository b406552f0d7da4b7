using System.Text.RegularExpressions;
using Xunit;

namespace Web.Tests
{
    public class EmailTests
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test starts with its own
        /// logged-in cookie session.
        /// </summary>
        readonly Site site = new Site().Entrar();

        int Conta(string email, string porta)
        {
            site.Formulario("/CMS/EmailEnvio/Cadastro", "/CMS/EmailEnvio/Cadastro", "EmailEnvioID", "0", "Email", email, "Host", "127.0.0.1", "Porta", porta, "Usuario", "", "Senha", "", "SSL", "false");
            return (int)Site.Sql("SELECT emailenvioid FROM tb_emailenvio WHERE email = @p0", email);
        }

        [Fact]
        public void ContasDeEnvioCadastroTesteFalhaEExclusao()
        {
            var email = Site.Unico("conta") + "@site.local";
            int id = Conta(email, "2525");
            // Reenviar reposts the loaded form with only Email changed. A successful save answers
            // with a redirect to the list.
            Assert.Equal("/CMS/EmailEnvio/Lista", Site.Destino(site.Reenviar("/CMS/EmailEnvio/Cadastro/" + id, "/CMS/EmailEnvio/Cadastro/" + id, "Email", "b" + email)));
            Assert.Contains("b" + email, site.Texto("/CMS/EmailEnvio/Lista"));

            var para = Site.Unico("para") + "@teste.local";
            // The endpoint answers with a JSON string, so the expected text includes the
            // surrounding quotes.
            Assert.Equal("\"E-mail enviado com sucesso!\"", Site.Ler(site.Post("/CMS/EmailEnvio/TesteEmailEnvio", "EmailIdFrom", id.ToString(), "EmailTo", para, "Mensagem", "Olá teste")));
            // Site.Email polls the local mail folder for up to about five seconds until a message
            // contains the unique recipient.
            var mensagem = Site.Email(para);
            Assert.Contains("From: b" + email, mensagem);
            Assert.Contains("Subject: Teste de envio", mensagem);
            Assert.Contains("Olá teste", mensagem);

            // The test expects any send through this port 2 account to fail and the endpoint to
            // return its failure text.
            int quebrada = Conta(Site.Unico("quebrada") + "@site.local", "2");
            Assert.Equal("\"Falha ao enviar o e-mail!\"", Site.Ler(site.Post("/CMS/EmailEnvio/TesteEmailEnvio", "EmailIdFrom", quebrada.ToString(), "EmailTo", para, "Mensagem", "x")));

            site.Formulario("/CMS/EmailEnvio/Lista", "/CMS/EmailEnvio/Excluir/" + id);
            site.Formulario("/CMS/EmailEnvio/Lista", "/CMS/EmailEnvio/Excluir/" + quebrada);
            // Sql returns null only when neither id still has a row.
            Assert.Null(Site.Sql("SELECT 1 FROM tb_emailenvio WHERE emailenvioid IN (@p0, @p1)", id, quebrada));
        }

        [Fact]
        public void RecebimentoCadastroFiltroTesteEExclusao()
        {
            // Makes every e-mail type send through the local account and returns that account's id
            // for use as the sender.
            int conta = site.ContaSmtp();
            var email = Site.Unico("rec") + "@teste.local";
            site.Formulario("/CMS/EmailRecebimento/Cadastro", "/CMS/EmailRecebimento/Cadastro", "EmailRecebimentoID", "0", "Email", email, "EmailTipoID", "2");
            var id = (int)Site.Sql("SELECT emailrecebimentoid FROM tb_emailrecebimento WHERE email = @p0", email);
            // The address was saved as type 2 and is changed to type 3 here, which the two filter
            // checks below depend on.
            site.Reenviar("/CMS/EmailRecebimento/Cadastro/" + id, "/CMS/EmailRecebimento/Cadastro/" + id, "EmailTipoID", "3");

            // Searching with the address in upper case must still find it, so the filter matches
            // without regard to case. Matching "</td>" ties the hit to a table cell rather than to
            // the echoed filter input.
            Assert.Contains(email + "</td>", Site.Ler(site.Post("/CMS/EmailRecebimento/Lista", "Tipo", "3", "Email", email.ToUpper())));
            // The type 2 filter must not list the address, which proves the edit to type 3 was
            // saved.
            Assert.DoesNotContain(email + "</td>", Site.Ler(site.Post("/CMS/EmailRecebimento/Lista", "Tipo", "2", "Email", email)));

            Assert.Equal("\"E-mail enviado com sucesso!\"", Site.Ler(site.Post("/CMS/EmailRecebimento/TesteEmailRecebimento", "EmailIdFrom", conta.ToString(), "EmailTo", email, "Mensagem", "chegou")));
            Assert.Contains("Subject: Teste de recebimento", Site.Email(email));

            site.Formulario("/CMS/EmailRecebimento/Lista", "/CMS/EmailRecebimento/Excluir/" + id);
            Assert.Null(Site.Sql("SELECT 1 FROM tb_emailrecebimento WHERE emailrecebimentoid = @p0", id));
        }

        [Fact]
        public void TemplatesCadastroTesteEPreview()
        {
            int conta = site.ContaSmtp();
            var nome = Site.Unico("tpl");
            // Sends the form as multipart with two small files, under the field names fileTopo and
            // fileRodape.
            site.Upload("/CMS/EmailTemplate/Cadastro", "/CMS/EmailTemplate/Cadastro", new[] { "EmailTemplateID", "0", "Nome", nome }, "fileTopo", "fileRodape");
            var id = Site.Sql("SELECT emailtemplateid FROM tb_emailtemplate WHERE nome = @p0", nome).ToString();
            // The target has no id. The id travels in the form's hidden EmailTemplateID input that
            // Reenviar copies from the page.
            site.Reenviar("/CMS/EmailTemplate/Cadastro/" + id, "/CMS/EmailTemplate/Cadastro", "Nome", nome + "b");
            Assert.Contains(nome + "b", site.Texto("/CMS/EmailTemplate/Lista"));

            // The preview answers with a quoted "top,bottom" pair of image URLs. Trimming the
            // quotes and splitting on the comma gives index 0 for the top image and index 1 for
            // the bottom one.
            var preview = Site.Ler(site.Post("/CMS/EmailTemplate/PreviewEmail", "EmailTemplateID", id)).Trim('"').Split(',');
            Assert.Matches("^" + Site.Url + "/images/email/.*-fileTopo.png$", preview[0]);
            Assert.Matches("^" + Site.Url + "/images/email/.*-fileRodape.png$", preview[1]);

            var para = Site.Unico("tpl") + "@teste.local";
            Assert.Equal("\"E-mail enviado com sucesso!\"", Site.Ler(site.Post("/CMS/EmailTemplate/TesteEmailEnvio", "EmailTemplateID", id, "EmailEnvioID", conta.ToString(), "EmailTo", para, "Mensagem", "corpo do teste")));
            var mensagem = Site.Email(para);
            Assert.Contains("Teste de envio - Template", mensagem);
            // Newlines are removed so that ".*" can match across lines. The body must show the top
            // URL, then the text, then the bottom URL, in that order.
            Assert.Matches(Regex.Escape(preview[0]) + ".*corpo do teste.*" + Regex.Escape(preview[1]), mensagem.Replace("\n", ""));

            site.Formulario("/CMS/EmailTemplate/Cadastro", "/CMS/EmailTemplate/Cadastro", "EmailTemplateID", "0", "Nome", nome + "vazio");
            var vazio = Site.Sql("SELECT emailtemplateid FROM tb_emailtemplate WHERE nome = @p0", nome + "vazio").ToString();
            // A template saved without files previews as "," between quotes, which is two empty
            // URLs.
            Assert.Equal("\",\"", Site.Ler(site.Post("/CMS/EmailTemplate/PreviewEmail", "EmailTemplateID", vazio)));

            site.Formulario("/CMS/EmailTemplate/Lista", "/CMS/EmailTemplate/Excluir/" + vazio);
            Assert.Null(Site.Sql("SELECT 1 FROM tb_emailtemplate WHERE emailtemplateid = @p0", int.Parse(vazio)));
        }
    }
}
