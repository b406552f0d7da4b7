/*
 * Checks the public site as an anonymous visitor: pages open, GravaAcao tracking, the two-step
 * lead popup, the SAC and reseller forms that e-mail registered recipients, blog leads, and
 * webservice search and status. Chamar sends GET query strings, and most answers are JSON strings
 * compared through Json. Recebedor uses a separate logged-in CMS Site to register a recipient for
 * an e-mail type. It also makes all types send through the local SMTP account, so Site.Email can
 * find the resulting messages.
 */
using System;
using System.Net;
using Xunit;

namespace Web.Tests
{
    public class SiteTests
    {
        readonly Site visitante = new Site();

        /// <summary>
        /// Adds the quotes a JSON-encoded string carries, for example Json("deu") gives "deu"
        /// inside quotes.
        /// </summary>
        static string Json(string texto) { return "\"" + texto + "\""; }

        string Chamar(string url, params string[] campos)
        {
            var consulta = "";
            // Only the values are URL-encoded. For example ("a","1","b","x y") becomes
            // "?a=1&b=x+y".
            for (int i = 0; i < campos.Length; i += 2) consulta += (i == 0 ? "?" : "&") + campos[i] + "=" + WebUtility.UrlEncode(campos[i + 1]);
            return Site.Ler(visitante.Get(url + consulta));
        }

        string Recebedor(string tipo)
        {
            // The tipo text is posted as EmailTipoID for the new recipient address.
            var email = Site.Unico("rec" + tipo) + "@teste.local";
            var cms = new Site().Entrar();
            cms.ContaSmtp();
            cms.Formulario("/CMS/EmailRecebimento/Cadastro", "/CMS/EmailRecebimento/Cadastro", "EmailRecebimentoID", "0", "Email", email, "EmailTipoID", tipo);
            return email;
        }

        [Fact]
        public void PaginasAbrem()
        {
            foreach (var pagina in new[] { "/", "/quem_somos", "/offline", "/TaskLeads" })
                Assert.Equal(HttpStatusCode.OK, visitante.Get(pagina).StatusCode);
        }

        [Fact]
        public void RastreamentoSeparaPaginaEAcao()
        {
            var guid = Guid.NewGuid();
            // valor is a JSON array of "key,value" strings. The query below expects "Home - Clicou
            // em produtos" to be stored as page Home and action "Clicou em produtos".
            Assert.Equal(Json("deu"), Chamar("/home/GravaAcao", "valor", "[\"origem,1\",\"guid," + guid + "\",\"acao,Home - Clicou em produtos\",\"acaoid,3\"]"));
            // Here the action has no page prefix. The test expects page Contato and pulou set from
            // the query flag.
            Assert.Equal(Json("deu"), Chamar("/home/GravaAcao", "valor", "[\"origem,1\",\"guid," + guid + "\",\"acao,Menu Contato\"]", "pulou", "true"));
            Assert.Equal(3, Site.Sql("SELECT acaoid FROM tb_rastreamento WHERE guid = @p0 AND pagina = 'Home' AND acao = 'Clicou em produtos' AND NOT pulou", guid));
            Assert.Equal(true, Site.Sql("SELECT pulou FROM tb_rastreamento WHERE guid = @p0 AND pagina = 'Contato' AND acao = 'Menu Contato'", guid));
        }

        [Fact]
        public void PopupDeLeadEmDuasEtapas()
        {
            var recebedor = Recebedor("4");
            var guid = Guid.NewGuid().ToString();
            var email = Site.Unico("lead") + "@teste.local";
            // A visit first creates the tracking row for this guid, and the popup later attaches
            // its id to that row.
            Chamar("/home/GravaAcao", "valor", "[\"origem,1\",\"guid," + guid + "\",\"acao,Home - Visita\"]");

            var resposta = Chamar("/home/GravaPopup", "nome", "Lead", "email", email, "guid", guid);
            Assert.StartsWith("\"deu=", resposta);
            // The answer looks like "deu=57". After the quotes are trimmed, Substring(4) leaves
            // "57".
            int id = int.Parse(resposta.Trim('"').Substring(4));
            Assert.Equal(id, Site.Sql("SELECT popupcontatoid FROM tb_rastreamento WHERE guid = @p0::uuid AND email = @p1", guid, email));
            Assert.NotNull(Site.Email("To: " + recebedor, "Pop-Up de Lead", email));

            // The second step sends idRetorno to complete the same lead, and answers deu=0.
            Assert.Equal("\"deu=0\"", Chamar("/home/GravaPopup", "email", email, "telefone", "1199", "empresa", "ACME", "guid", guid, "idRetorno", id.ToString()));
            // string_agg returns "ACME" only if exactly one row has this e-mail and phone.
            Assert.Equal("ACME", Site.Sql("SELECT string_agg(empresa, ',') FROM tb_contatopopup WHERE email = @p0 AND telefone = '1199'", email));
            Assert.NotNull(Site.Email("To: " + recebedor, "Telefone: 1199", email));

            // An unreadable guid makes the popup answer false and store nothing.
            Assert.Equal(Json("false"), Chamar("/home/GravaPopup", "nome", "Lead", "email", "x" + email, "guid", "ruim"));
            Assert.Null(Site.Sql("SELECT 1 FROM tb_contatopopup WHERE email = @p0", "x" + email));
        }

        [Fact]
        public void SacERevendaEnviamParaOsRecebedores()
        {
            // Removes every type 3 recipient, so the first reseller request has nobody to e-mail.
            Site.Sql("DELETE FROM tb_emailrecebimento WHERE emailtipoid = 3");
            var email = Site.Unico("cliente") + "@teste.local";
            var guid = Guid.NewGuid().ToString();
            // With no recipient the answer is false, yet the row is still stored, as the count
            // below checks.
            Assert.Equal(Json("false"), Chamar("/home/Revenda", "nome", "R", "email", email, "telefone", "1", "cnpj", "123", "mensagem", "sem recebedor", "GuidH", guid));
            Assert.Equal(1L, Site.Sql("SELECT count(*) FROM tb_revenda WHERE email = @p0", email));

            var revenda = Recebedor("3");
            Assert.Equal(Json("deu"), Chamar("/home/Revenda", "nome", "R", "email", email, "telefone", "1", "cnpj", "123", "mensagem", "quero revender", "GuidH", guid));
            Assert.NotNull(Site.Email("To: " + revenda, "Quero Revender", "quero revender"));

            var sac = Recebedor("2");
            // The newline in the message must appear as <br /> in the e-mail.
            Assert.Equal(Json("deu"), Chamar("/home/Sac", "nome", "S", "email", email, "telefone", "1", "assunto", "Dúvida", "mensagem", "linha 1\nlinha 2", "GuidH", guid));
            Assert.NotNull(Site.Email("To: " + sac, "linha 1<br />linha 2", email));
            Assert.Equal("SAC", Site.Sql("SELECT pagina FROM tb_rastreamento WHERE guid = @p0::uuid AND email = @p1", guid, email));
            Assert.Equal(Json("false"), Chamar("/home/Sac", "nome", "S", "email", email, "telefone", "1", "assunto", "x", "mensagem", "x", "GuidH", "ruim"));
        }

        [Fact]
        public void RevendaSaiDaContaDoTipo()
        {
            var revenda = Recebedor("3");
            var cms = new Site().Entrar();
            var conta = Site.Unico("conta3") + "@site.local";
            cms.Formulario("/CMS/EmailEnvio/Cadastro", "/CMS/EmailEnvio/Cadastro", "EmailEnvioID", "0", "Email", conta, "Host", "127.0.0.1", "Porta", "2525", "Usuario", "", "Senha", "", "SSL", "false");
            // Only type 3 is pointed at the new account, so the From header can prove which
            // account was used.
            Site.Sql("UPDATE tb_emailtipo SET emailenvioid = (SELECT emailenvioid FROM tb_emailenvio WHERE email = @p0) WHERE emailtipoid = 3", conta);
            var mensagem = Site.Unico("tipo3");
            try
            {
                Assert.Equal(Json("deu"), Chamar("/home/Revenda", "nome", "R", "email", "r@teste.local", "telefone", "1", "cnpj", "1", "mensagem", mensagem, "GuidH", Guid.NewGuid().ToString()));
                Assert.NotNull(Site.Email("From: " + conta, "To: " + revenda, mensagem));
            }
            finally { cms.ContaSmtp(); }
        }

        [Fact]
        public void BlogContatoLeituraENewsletter()
        {
            var email = Site.Unico("blog") + "@teste.local";
            var guid = Guid.NewGuid().ToString();
            var novo = Chamar("/TaskLeads/TaskLeads", "nome", "B", "email", email, "conversao", "Ebook", "guidH", guid);
            // The first conversion answers deu= followed by the id of the new row.
            Assert.Equal(Json("deu=" + Site.Sql("SELECT contatopopupblogid FROM tb_contatopopupblog WHERE email = @p0 AND nomeconversao = 'Ebook'", email)), novo);
            // Repeating the same e-mail and conversion answers deu=0, but tracking still records a
            // second Blog row.
            Assert.Equal(Json("deu=0"), Chamar("/TaskLeads/TaskLeads", "nome", "B", "email", email, "conversao", "Ebook", "guidH", guid));
            Assert.Equal(2L, Site.Sql("SELECT count(*) FROM tb_rastreamento WHERE guid = @p0::uuid AND pagina = 'Blog'", guid));
            Assert.Equal(Json("nao=0"), Chamar("/TaskLeads/TaskLeads", "nome", "B", "email", "x" + email, "conversao", "Ebook", "guidH", "ruim"));
            Assert.Null(Site.Sql("SELECT 1 FROM tb_contatopopupblog WHERE email = @p0", "x" + email));

            // A read with an empty name and e-mail is still tracked, as "Leu post " followed by
            // the title.
            Assert.Equal(Json("sim"), Chamar("/TaskLeads/TaskLeituraBlog", "guid", guid, "nome", "", "email", "", "titulo", "Post 1"));
            Assert.Equal(1L, Site.Sql("SELECT count(*) FROM tb_rastreamento WHERE guid = @p0::uuid AND acao = 'Leu post Post 1'", guid));
            Assert.Equal(Json("true"), Chamar("/TaskLeads/TaskLeadsNewsLetter", "nome", "N", "email", email, "guidH", guid));
            Assert.Equal(1L, Site.Sql("SELECT count(*) FROM tb_newsletterblog WHERE email = @p0", email));
        }

        [Fact]
        public void WebServiceBuscaEStatus()
        {
            var cms = new Site().Entrar();
            var cat = Site.Unico("ws");
            var palavra = Site.Unico("w");
            cms.Formulario("/CMS/Categoria/Cadastro", "/CMS/Categoria/Cadastro", "CategoriaID", "0", "Nome", cat, "SEUrl", cat, "Ordem", "1", "Publicado", "true");
            var categoria = Site.Sql("SELECT categoriaid FROM tb_categoria WHERE nome = @p0", cat).ToString();
            // Three products share the unique word. bool.ToString posts "True" or "False", so only
            // the "oculto" product is unpublished.
            foreach (var nome in new[] { "a" + palavra, "b" + palavra, "oculto" + palavra })
                cms.Upload("/CMS/Produto/Cadastro", "/CMS/Produto/Cadastro", new[] { "ProdutoID", "0", "Nome", nome, "CategoriaID", categoria, "Ordem", "1", "Publicado", (!nome.StartsWith("oculto")).ToString() });

            // An upper-case search must return only the two published products.
            var busca = Chamar("/webservice/ProdutoBuscaPaginada", "nPagina", "1", "palavra", palavra.ToUpper());
            Assert.Contains("\"TotalRegistros\":2", busca);
            Assert.Contains("a" + palavra, busca);
            Assert.DoesNotContain("oculto", busca);

            Assert.Equal("false", Chamar("/webservice/StatusSite"));
            // The test expects true for a published product, even with a full URL and a query
            // string. It expects false for a hidden or missing product under an existing category,
            // and true under an unknown category.
            Assert.Equal("true", Chamar("/webservice/StatusPagina", "pagina", "http://127.0.0.1:8080/" + cat + "/a" + palavra + "?x=1"));
            Assert.Equal("false", Chamar("/webservice/StatusPagina", "pagina", "/" + cat + "/oculto" + palavra));
            Assert.Equal("false", Chamar("/webservice/StatusPagina", "pagina", "/" + cat + "/nenhum"));
            Assert.Equal("true", Chamar("/webservice/StatusPagina", "pagina", "/outra" + cat + "/nenhum"));
        }
    }
}
