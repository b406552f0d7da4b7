using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Web.Tests
{
    // Um navegador: cookies, o token antiforgery do formulário e o login no CMS.
    public class Site
    {
        public const string Url = "http://127.0.0.1:8080";
        const string Banco = "Host=127.0.0.1;Port=5432;Database=site;Username=site;Password=site";
        readonly HttpClient http;

        public Site()
        {
            // With auto-redirect off, 302 answers come back as-is so Destino can read them. The
            // cookie container holds both the session cookie and the antiforgery cookie.
            http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false })
            { BaseAddress = new Uri(Url), Timeout = TimeSpan.FromMinutes(3) };
        }

        /// <summary>
        /// Adds the first 8 hex characters of a new GUID to the prefix, so test data does not
        /// collide with earlier runs.
        /// </summary>
        public static string Unico(string prefixo) { return prefixo + Guid.NewGuid().ToString("N").Substring(0, 8); }

        public HttpResponseMessage Get(string url) { return http.GetAsync(url).Result; }

        public string Texto(string url) { return Ler(Get(url)); }

        /// <summary>
        /// Decodes HTML entities so that assertions can compare accented text and quotes as plain
        /// characters.
        /// </summary>
        public static string Ler(HttpResponseMessage resposta) { return WebUtility.HtmlDecode(resposta.Content.ReadAsStringAsync().Result); }

        public HttpResponseMessage Post(string url, params string[] campos)
        {
            var pares = new List<KeyValuePair<string, string>>();
            // The fields come as alternating names and values. An odd count throws on the last
            // name. Repeated names are sent in the order given.
            for (int i = 0; i < campos.Length; i += 2) pares.Add(new KeyValuePair<string, string>(campos[i], campos[i + 1]));
            return http.PostAsync(url, new FormUrlEncodedContent(pares)).Result;
        }

        // POST de um formulário com [ValidateAntiForgeryToken]: o token vem primeiro, como no formulário
        public HttpResponseMessage Formulario(string pagina, string url, params string[] campos)
        {
            // Reading the token with a GET also stores the matching antiforgery cookie, which the
            // POST then sends along.
            return Post(url, new[] { "__RequestVerificationToken", Token(pagina) }.Concat(campos).ToArray());
        }

        public HttpResponseMessage Upload(string pagina, string url, string[] campos, params string[] arquivos)
        {
            var conteudo = new MultipartFormDataContent { { new StringContent(Token(pagina)), "__RequestVerificationToken" } };
            for (int i = 0; i < campos.Length; i += 2) conteudo.Add(new StringContent(campos[i + 1]), campos[i]);
            foreach (var nome in arquivos)
                conteudo.Add(new ByteArrayContent(new byte[] { 0x89, 0x50, 0x4E, 0x47 }), nome, nome + ".png");
            return http.PostAsync(url, conteudo).Result;
        }

        string Token(string pagina)
        {
            return Regex.Match(Texto(pagina), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        }

        public static string Destino(HttpResponseMessage resposta)
        {
            // Returns null when there is no Location header. The base URL is removed, so absolute
            // and relative redirects both compare as a bare path.
            return resposta.Headers.Location == null ? null : resposta.Headers.Location.OriginalString.Replace(Url, "");
        }

        public Site Entrar(string login = "admin", string senha = "admin123")
        {
            // The test fails here unless the login redirects to the product list. Returning this
            // lets a caller chain it onto new Site().
            Assert.Equal("/CMS/Produto/Lista", Destino(Post("/CMS/Login/LogIn", "Login", login, "PasswordHash", senha)));
            return this;
        }

        // Todos os campos do primeiro formulário da página, com os valores trocados
        public HttpResponseMessage Reenviar(string pagina, string url, params string[] trocas)
        {
            // Takes every input whose name comes before its value. Checkboxes are kept only when
            // checked, and inputs without a value attribute are skipped.
            var campos = Regex.Matches(Texto(pagina), "<input [^>]*name=\"([^\"]+)\"[^>]*value=\"([^\"]*)\"").Where(m => !m.Value.Contains("checkbox") || m.Value.Contains("checked")).Select(m => new[] { m.Groups[1].Value, m.Groups[2].Value }).ToList();
            // Every page field that has a replaced name is dropped. The replacements are then
            // added at the end, so ("Nome","X") sends Nome=X once, after the other fields.
            for (int i = 0; i < trocas.Length; i += 2) campos.RemoveAll(c => c[0] == trocas[i]);
            return Post(url, campos.SelectMany(c => c).Concat(trocas).ToArray());
        }

        // A conta de envio do servidor SMTP local, a que envia por todos os tipos de e-mail
        public int ContaSmtp()
        {
            // min picks the lowest id when several local accounts exist.
            var id = Sql("SELECT min(emailenvioid) FROM tb_emailenvio WHERE host = '127.0.0.1' AND porta = 2525");
            // min over no rows yields SQL NULL, which ExecuteScalar returns as DBNull rather than
            // null.
            if (id is DBNull)
            {
                Formulario("/CMS/EmailEnvio/Cadastro", "/CMS/EmailEnvio/Cadastro", "EmailEnvioID", "0", "Email", "site@site.local", "Host", "127.0.0.1", "Porta", "2525", "Usuario", "", "Senha", "", "SSL", "false");
                id = Sql("SELECT min(emailenvioid) FROM tb_emailenvio WHERE host = '127.0.0.1' AND porta = 2525");
            }
            // There is no WHERE clause, so every e-mail type now sends through this account. That
            // is how tests undo a change they made to a single type.
            Sql("UPDATE tb_emailtipo SET emailenvioid = @p0", id);
            return (int)id;
        }

        public static object Sql(string sql, params object[] valores)
        {
            using (var conexao = new NpgsqlConnection(Banco))
            {
                conexao.Open();
                var comando = new NpgsqlCommand(sql, conexao);
                // The values are bound as p0, p1 and so on, matching @p0 and @p1 in the SQL. The
                // type comes from the CLR value, which is why string GUIDs are cast with ::uuid in
                // queries.
                for (int i = 0; i < valores.Length; i++) comando.Parameters.AddWithValue("p" + i, valores[i]);
                // Gives the first column of the first row. The result is null when there are no
                // rows and DBNull when the value is NULL.
                return comando.ExecuteScalar();
            }
        }

        // A mensagem que o servidor SMTP guardou com todos estes textos (o corpo já decodificado)
        public static string Email(params string[] textos)
        {
            var pasta = Path.Combine(Raiz, "run", "mail", "new");
            // Up to 50 passes with 100 ms between them, so the wait lasts about five seconds.
            for (int i = 0; i < 50; i++, Thread.Sleep(100))
                foreach (var arquivo in Directory.GetFiles(pasta))
                {
                    // The first blank line separates the headers from the body.
                    var partes = File.ReadAllText(arquivo).Split("\n\n", 2);
                    // When the headers mention base64, the body is decoded as UTF-8 so body text
                    // can be matched. The headers are kept raw.
                    var texto = partes[0] + "\n\n" + (partes[0].Contains("base64") ? System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(partes[1])) : partes[1]);
                    // All the texts must appear, and the first matching file wins. Older messages
                    // stay in the folder, so callers search for unique strings.
                    if (textos.All(texto.Contains)) return texto;
                }
            return null;
        }

        static string Raiz
        {
            get
            {
                var pasta = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(pasta, "start.sh"))) pasta = Path.GetDirectoryName(pasta);
                return pasta;
            }
        }
    }
}
