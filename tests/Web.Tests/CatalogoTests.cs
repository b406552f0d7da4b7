/*
 * End-to-end tests of the CMS catalog screens, driven through Site and checked directly in the
 * database with lowercase SQL. They cover creating, editing, reordering, publishing, filtering and
 * deleting categories, along with the delete log entry. They also cover product creation with two
 * uploads, rejection of duplicate names, list filters and deletion. Further tests handle image and
 * related-product management. The last checks that generated public pages stop serving an
 * unpublished product after SetIdioma runs with limpar=true.
 */
using System;
using System.Net;
using Xunit;

namespace Web.Tests
{
    public class CatalogoTests
    {
        /// <summary>
        /// Each test instance builds its own Site through Entrar for CMS requests; public pages are
        /// checked with plain new Site() instances.
        /// </summary>
        readonly Site site = new Site().Entrar();

        /// <summary>
        /// Creates a category through the Cadastro form with id 0, then looks its id up by name, so
        /// callers pass Site.Unico names; Publicado is sent as True or False.
        /// </summary>
        int Categoria(string nome, bool publicado = true)
        {
            site.Formulario("/CMS/Categoria/Cadastro", "/CMS/Categoria/Cadastro", "CategoriaID", "0", "Nome", nome, "SEUrl", nome, "Ordem", "1", "Publicado", publicado.ToString());
            // The lowercase table and column names match what Contexto maps.
            return (int)Site.Sql("SELECT categoriaid FROM tb_categoria WHERE nome = @p0", nome);
        }

        /// <summary>
        /// Creates a product, passing arquivos straight to Upload, and returns the redirect target
        /// plus the response HTML; Publicado is sent lowercased here.
        /// </summary>
        Criado Produto(string nome, int categoria, bool publicado = true, params string[] arquivos)
        {
            var resposta = site.Upload("/CMS/Produto/Cadastro", "/CMS/Produto/Cadastro",
                new[] { "ProdutoID", "0", "Nome", nome, "CategoriaID", categoria.ToString(), "Chamada", "Texto de " + nome, "Ordem", "1", "Publicado", publicado.ToString().ToLower() }, arquivos);
            return new Criado(Site.Destino(resposta), Site.Ler(resposta));
        }

        public class Criado
        {
            public string Destino; public string Html;
            public Criado(string destino, string html) { Destino = destino; Html = html; }
            /// <summary>
            /// The id is the last path segment, so /CMS/Produto/Cadastro/42 gives 42; a target
            /// without a numeric tail throws.
            /// </summary>
            public int Id { get { return int.Parse(Destino.Substring(Destino.LastIndexOf('/') + 1)); } }
        }

        [Fact]
        public void CategoriasCadastroFiltrosOrdemPublicadoExclusao()
        {
            var nome = Site.Unico("cat");
            int id = Categoria(nome);
            // Renaming an existing category must redirect to the category list.
            Assert.Equal("/CMS/Categoria/Lista", Site.Destino(site.Formulario("/CMS/Categoria/Cadastro/" + id, "/CMS/Categoria/Cadastro",
                "CategoriaID", id.ToString(), "Nome", nome + "b", "SEUrl", nome, "Ordem", "1", "Publicado", "true")));
            // Both list actions answer with a JSON string true, hence the escaped quotes.
            Assert.Equal("\"true\"", Site.Ler(site.Post("/CMS/Categoria/AlterarOrdemLista", "categoriaID", id.ToString(), "ordem", "7")));
            Assert.Equal("\"true\"", Site.Ler(site.Post("/CMS/Categoria/AlterarPublicadoLista", "categoriaID", id.ToString(), "publicado", "false")));
            // One query checks the new order, the new name and the unpublished flag together, so
            // any failed update leaves no matching row.
            Assert.Equal(7, Site.Sql("SELECT ordem FROM tb_categoria WHERE categoriaid = @p0 AND nome = @p1 AND NOT publicado", id, nome + "b"));

            // An upper-cased filter must still find the unpublished category, and the filter box
            // must echo the typed text.
            var lista = Site.Ler(site.Post("/CMS/Categoria/Lista", "Nome", nome.ToUpper(), "Publicado", "false"));
            Assert.Contains(nome + "b</td>", lista);
            Assert.Contains("value=\"" + nome.ToUpper() + "\"", lista);
            // With Publicado true the category must be absent; the echoed filter value is stripped
            // first so it does not count as a hit.
            Assert.DoesNotContain(nome, Site.Ler(site.Post("/CMS/Categoria/Lista", "Nome", nome, "Publicado", "true")).Replace("value=\"" + nome, ""));

            site.Formulario("/CMS/Categoria/Lista", "/CMS/Categoria/Excluir/" + id);
            Assert.Null(Site.Sql("SELECT 1 FROM tb_categoria WHERE categoriaid = @p0", id));
            // Deletion must leave a Deletou log row whose Objeto is the class name and key, the
            // format GerarLog writes.
            Assert.Equal("Deletou", Site.Sql("SELECT acao FROM tb_log WHERE objeto = @p0 ORDER BY logid DESC LIMIT 1", "tb_Categoria " + id));
        }

        [Fact]
        public void ProdutosCadastroComImagensDuplicadoFiltrosEExclusao()
        {
            var nome = Site.Unico("Produto Ação ");
            // The second category serves only as a filter that must exclude the product.
            int categoria = Categoria(Site.Unico("cat")), outra = Categoria(Site.Unico("cat"));
            var criado = Produto(nome, categoria, true, "file", "file2");
            Assert.StartsWith("/CMS/Produto/Cadastro/", criado.Destino);
            // The expected SEUrl is the name lowercased, with spaces turned into hyphens and ç and
            // ã unaccented. Title must start with the name and " | ", and Description must equal
            // Chamada.
            Assert.Equal(nome.ToLower().Replace(" ", "-").Replace("ç", "c").Replace("ã", "a"), Site.Sql("SELECT seurl FROM tb_produto WHERE produtoid = @p0 AND title LIKE @p1 AND description = @p2", criado.Id, nome + " | %", "Texto de " + nome));

            var edicao = site.Texto(criado.Destino);
            // The edit page must show both uploads under /images/produto/, and the second must be
            // downloadable.
            var imagem = System.Text.RegularExpressions.Regex.Matches(edicao, "src=\"(/images/produto/[^\"]+)\"");
            Assert.Equal(2, imagem.Count);
            Assert.Equal(HttpStatusCode.OK, site.Get(imagem[1].Groups[1].Value).StatusCode);

            // Creating the product again with the name upper-cased must be refused, so the
            // duplicate check ignores letter case.
            Assert.Contains("Produto já cadastrado!", Produto(nome.ToUpper(), categoria).Html);

            Assert.Contains(nome, Site.Ler(site.Post("/CMS/Produto/Lista", "Nome", nome, "CategoriaID", categoria.ToString(), "Publicado", "true")));
            // Matching on the name followed by "<" avoids counting the echoed filter text as a
            // hit.
            Assert.DoesNotContain(nome + "<", Site.Ler(site.Post("/CMS/Produto/Lista", "Nome", nome, "CategoriaID", outra.ToString(), "Publicado", "")));
            // Product toggles go through GET query strings; after unpublishing, a Publicado true
            // filter over all categories must hide the product.
            Assert.Equal("\"true\"", site.Texto("/CMS/Produto/AlterarPublicadoLista?produtoID=" + criado.Id + "&publicado=false"));
            Assert.Equal("\"true\"", site.Texto("/CMS/Produto/AlterarOrdemLista?produtoID=" + criado.Id + "&ordem=5"));
            Assert.DoesNotContain(nome + "<", Site.Ler(site.Post("/CMS/Produto/Lista", "Nome", nome, "CategoriaID", "", "Publicado", "true")));
            Assert.Equal(5, Site.Sql("SELECT ordem FROM tb_produto WHERE produtoid = @p0 AND NOT publicado", criado.Id));

            site.Formulario("/CMS/Produto/Lista", "/CMS/Produto/Excluir/" + criado.Id);
            Assert.Null(Site.Sql("SELECT 1 FROM tb_produto WHERE produtoid = @p0", criado.Id));
        }

        [Fact]
        public void ImagensERelacionadosDoProduto()
        {
            int categoria = Categoria(Site.Unico("cat"));
            var produto = Produto(Site.Unico("p"), categoria);
            var outro = Produto(Site.Unico("p"), categoria);
            var pagina = produto.Destino;

            // Adds one image at order 3, then finds its row by product and order.
            site.Upload(pagina, "/CMS/Produto/AdicionarImagem", new[] { "ProdutoID", produto.Id.ToString(), "Ordem", "3" }, "fileImage");
            var imagem = (int)Site.Sql("SELECT produtoimagemid FROM tb_produtoimagem WHERE produtoid = @p0 AND ordem = 3", produto.Id);
            Assert.Contains("/images/produto/", site.Texto(pagina));
            // Uploading with no file must lead to a page showing the required-field message.
            Assert.Contains("O campo Imagem é obrigatório.", site.Texto(Site.Destino(site.Upload(pagina, "/CMS/Produto/AdicionarImagem", new[] { "ProdutoID", produto.Id.ToString(), "Ordem", "1" }))));
            Assert.Equal("\"true\"", site.Texto("/CMS/Produto/AlterarOrdemImagem?produtoImagemID=" + imagem + "&produtoID=" + produto.Id + "&ordem=4"));
            Assert.Equal(4, Site.Sql("SELECT ordem FROM tb_produtoimagem WHERE produtoimagemid = @p0", imagem));
            site.Formulario(pagina, "/CMS/Produto/ExcluirImagem/" + imagem + "?produtoID=" + produto.Id);
            Assert.Null(Site.Sql("SELECT 1 FROM tb_produtoimagem WHERE produtoimagemid = @p0", imagem));

            site.Formulario(pagina, "/CMS/Produto/AdicionarProdutoRelacionado", "ProdutoID", produto.Id.ToString(), "RelacaoProdutoID", outro.Id.ToString());
            // Adding the same pair a second time must be rejected, with the message on the page
            // the redirect leads to.
            Assert.Contains("Produto já relacionado", site.Texto(Site.Destino(site.Formulario(pagina, "/CMS/Produto/AdicionarProdutoRelacionado", "ProdutoID", produto.Id.ToString(), "RelacaoProdutoID", outro.Id.ToString()))));
            var relacao = (int)Site.Sql("SELECT produtorelacionadoid FROM tb_produtorelacionado WHERE produtoid = @p0 AND relacaoprodutoid = @p1", produto.Id, outro.Id);
            site.Formulario(pagina, "/CMS/Produto/ExcluirProdutoRelacionado/" + relacao + "?produtoID=" + produto.Id);
            Assert.Null(Site.Sql("SELECT 1 FROM tb_produtorelacionado WHERE produtorelacionadoid = @p0", relacao));
        }

        [Fact]
        public void PaginasGeradasELimpeza()
        {
            var cat = Site.Unico("cat");
            int categoria = Categoria(cat);
            var nome = Site.Unico("p");
            var produto = Produto(nome, categoria);
            var fica = Produto(Site.Unico("p"), categoria);
            // The pages list must contain the path built from the category name and the product
            // name.
            Assert.Contains("/" + cat + "/" + nome, site.Texto("/CMS/Paginas"));

            // Generates the category page, after which a fresh Site can read it and find the
            // product name.
            Assert.Equal("\"true\"", site.Texto("/CMS/Paginas/Pagina?id=" + categoria + "&tipo=categoria"));
            Assert.Contains(nome, new Site().Texto("/" + cat + "/"));
            // Both product pages are generated so that one can be checked after the cleanup below.
            Assert.Equal("\"true\"", site.Texto("/CMS/Paginas/Pagina?id=" + produto.Id + "&tipo=produto"));
            Assert.Equal("\"true\"", site.Texto("/CMS/Paginas/Pagina?id=" + fica.Id + "&tipo=produto"));
            Assert.Contains("Texto de " + nome, new Site().Texto("/" + cat + "/" + nome + "/"));

            // After unpublishing the first product and calling SetIdioma with limpar=true, its
            // page must answer 404 while the other product's page still answers 200.
            site.Get("/CMS/Produto/AlterarPublicadoLista?produtoID=" + produto.Id + "&publicado=false");
            Assert.Equal("\"true\"", site.Texto("/CMS/Paginas/SetIdioma?idioma=pt&limpar=true"));
            Assert.Equal(HttpStatusCode.NotFound, new Site().Get("/" + cat + "/" + nome + "/").StatusCode);
            Assert.Equal(HttpStatusCode.OK, new Site().Get("/" + cat + "/" + Site.Sql("SELECT seurl FROM tb_produto WHERE produtoid = @p0", fica.Id) + "/").StatusCode);
        }
    }
}
