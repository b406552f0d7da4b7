/*
 * Builds static HTML copies of the public category and product pages from the CMS. Index lists
 * every category and every published product, with a running order number and the site-relative
 * URL under which each copy lives. Pagina renders one item through its public Razor view, using
 * GerarPagina and RenderRazorViewToString, and writes it to index.html in a folder that mirrors
 * that URL. It reports success only if the file exists afterwards. SetIdioma, when asked to clear,
 * removes product folders under category folders whose names match no published product. Each
 * action checks Security.SessionPersister.Account before doing any work.
 */
using Dominio;
using Dominio.Estruturas;
using RepositorioEF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace Web.Areas.CMS.Controllers
{
    public class PaginasController : Controller
    {
        /// <summary>
        /// The repositories are created once per controller instance, in the constructor.
        /// </summary>
        private readonly ProdutoRepositorioEF appProduto;
        private readonly CategoriaRepositorioEF appCategoria;
        private readonly LogRepositorioEF appLog;

        public PaginasController()
        {
            appProduto = new ProdutoRepositorioEF();
            appCategoria = new CategoriaRepositorioEF();
            appLog = new LogRepositorioEF();
        }

        /// <summary>
        /// Redirects to the CMS root when no account is in session. Categories are added first and
        /// published products after them, so Ordem counts on across both groups: with 3 categories
        /// and 2 published products, the products get 4 and 5.
        /// </summary>
        public ActionResult Index()
        {
            if (Security.SessionPersister.Account == null)
                return Redirect("/CMS");

            int ordem = 0;
            List<PaginasHibridasType> lista = new List<PaginasHibridasType>();
            foreach (var categoria in appCategoria.ListarTodos())
            {
                ordem++;
                lista.Add(new PaginasHibridasType
                    {
                        Ordem = ordem,
                        ID = categoria.CategoriaID.ToString(),
                        Tipo = "categoria",
                        Grupo = "Categoria",
                        Url = "/" + categoria.SEUrl,
                        Portugues = "-"
                    });
            }

            // A product URL nests the product's SEUrl under its category's SEUrl, which is the
            // same folder layout GerarPagina writes to. For example, category "tintas" and product
            // "x" give "/tintas/x".
            foreach (var produto in appProduto.ListarTodos().Where(x => x.Publicado))
            {
                ordem++;
                lista.Add(new PaginasHibridasType
                    {
                        Ordem = ordem,
                        ID = produto.ProdutoID.ToString(),
                        Tipo = "produto",
                        Grupo = "Produto",
                        Url = "/" + produto.tb_Categoria.SEUrl + "/" + produto.SEUrl,
                        Portugues = "-"
                    });
            }

            return View(lista);
        }

        /// <summary>
        /// Any logged-in caller gets "true", whether or not the cleanup ran and whether or not it
        /// failed. Only limpar equal to "true", in any letter case, starts the cleanup.
        /// </summary>
        [HttpGet]
        public JsonResult SetIdioma(string idioma, string limpar)
        {
            if (Security.SessionPersister.Account == null)
                return Json("false", JsonRequestBehavior.AllowGet);

            if (limpar.ToLower() == "true")
            {
                // Any exception during the scan or a deletion stops the rest of the cleanup
                // without reporting it.
                try
                {
                    #region Excluir Pasta não Utilizados
                    foreach (var categoria in appCategoria.ListarTodos())
                    {
                        // Each category's folder sits at the site root under its SEUrl. Categories
                        // that have no folder are skipped.
                        var seurl = categoria.SEUrl + "/";
                        var pasta = Server.MapPath("~/" + seurl);
                        if (Directory.Exists(pasta))
                        {
                            foreach (var item in Directory.GetDirectories(pasta))
                            {
                                var nome = Path.GetFileName(item);

                                if (!string.IsNullOrEmpty(nome))
                                {
                                    var pro = nome.ToLower().Trim();
                                    // A subfolder is kept only if some published product has an
                                    // SEUrl equal to the folder name. The folder name is
                                    // lowercased and trimmed, and the SEUrl is lowercased. The
                                    // product list is queried again for every subfolder.
                                    if (appProduto.ListarTodos().Count(x => x.SEUrl.ToLower() == pro && x.Publicado) == 0)
                                    {
                                        string path = Path.Combine(Server.MapPath("~/" + seurl), pro);
                                        if (Directory.Exists(path))
                                        {
                                            // This removes the folder of a name that no published
                                            // product uses.
                                            new Library().DeleteDirectory(path);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }
                catch
                { }
            }

            return Json("true", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// A tipo other than "categoria" or "produto" leaves retorno false. After GerarPagina
        /// succeeds, the result is confirmed by checking that index.html exists at the same path
        /// GerarPagina wrote to.
        /// </summary>
        [HttpGet]
        public JsonResult Pagina(string id, string tipo, string idioma)
        {
            bool retorno = false;
            if (Security.SessionPersister.Account == null)
                Response.Redirect("/CMS");
            else
            {
                if (tipo == "categoria")
                {
                    var catitem = appCategoria.ListaCategoria(id);
                    retorno = GerarPagina("categoria", catitem, null);
                    if (retorno)
                    {
                        // This rebuilds the category folder exactly as GerarPagina does, from the
                        // site root plus the category SEUrl.
                        string diretorio = Path.Combine(Server.MapPath("~/"), catitem.SEUrl);
                        string path = Path.Combine(diretorio, "index.html");
                        retorno = System.IO.File.Exists(path);
                    }
                }
                else if (tipo == "produto")
                {
                    var produto = appProduto.ListarPorId(id);
                    retorno = GerarPagina("produto", null, produto);

                    if (retorno)
                    {
                        // The product folder is the category SEUrl folder joined with the product
                        // SEUrl, matching GerarPagina.
                        string diretorio = Path.Combine(Server.MapPath("~/" + produto.tb_Categoria.SEUrl), produto.SEUrl);
                        string path = Path.Combine(diretorio, "index.html");
                        retorno = System.IO.File.Exists(path);
                    }
                }
            }
            return Json(retorno ? "true" : "false", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Only one of categoria or produto is used, chosen by opcao. Any exception, such as a null
        /// item or a failing render, becomes false.
        /// </summary>
        private bool GerarPagina(string opcao, CategoriaItem categoria, tb_Produto produto)
        {
            try
            {
                string diretorio = "";
                if (opcao == "categoria")
                {
                    diretorio = Path.Combine(Server.MapPath("~/"), categoria.SEUrl);
                }
                else if (opcao == "produto")
                {
                    diretorio = Path.Combine(Server.MapPath("~/" + produto.tb_Categoria.SEUrl), produto.SEUrl);
                }

                // The folder is created when it is missing. Any existing index.html is deleted, so
                // each call replaces the page completely.
                if (!Directory.Exists(diretorio)) Directory.CreateDirectory(diretorio);

                string path = diretorio + "/index.html";
                if (System.IO.File.Exists(path)) System.IO.File.Delete(path);

                // The file is created and closed first, so AppendText then writes into an empty
                // file.
                System.IO.File.Create(path).Close();
                using (TextWriter textWriter = System.IO.File.AppendText(path))
                {
                    if (opcao == "categoria")
                    {
                        // Category pages render the produto_categoria view with the CategoriaItem
                        // as model. Product pages render produto_detalhes with the tb_Produto as
                        // model.
                        var v = RenderRazorViewToString("~/Views/produto_categoria/Index.cshtml", categoria);
                        textWriter.WriteLine(v);
                    }
                    else if (opcao == "produto")
                    {
                        var v = RenderRazorViewToString("~/Views/produto_detalhes/Index.cshtml", produto);
                        textWriter.WriteLine(v);
                    }

                    textWriter.Close();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Renders a view into a string, using this controller's context, ViewData and TempData,
        /// and looks the view up as a partial view.
        /// </summary>
        public string RenderRazorViewToString(string viewName, object model)
        {
            // This sets the model on the controller's own ViewData, so it stays set on this
            // controller after the call.
            ViewData.Model = model;
            using (var sw = new StringWriter())
            {
                // If the path finds no view, viewResult.View is null and Render throws.
                // GerarPagina turns that exception into false.
                var viewResult = ViewEngines.Engines.FindPartialView(ControllerContext, viewName);
                var viewContext = new ViewContext(ControllerContext, viewResult.View,
                                             ViewData, TempData, sw);
                viewResult.View.Render(viewContext, sw);
                // The view is released to its engine once rendering into the writer has finished.
                viewResult.ViewEngine.ReleaseView(ControllerContext, viewResult.View);
                return sw.GetStringBuilder().ToString();
            }
        }
    }
}
