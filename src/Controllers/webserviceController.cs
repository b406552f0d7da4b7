/*
 * Answers GET lookups with JSON. It serves a paged product search, the site-wide block flag, and
 * whether a category/product URL points to a published product.
 */
using Dominio;
using RepositorioEF;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Web.Controllers
{
    public class webserviceController : Controller
    {
        [AcceptVerbsAttribute(HttpVerbs.Get)]
        public JsonResult ProdutoBuscaPaginada(string nPagina, string palavra)
        {
            // A null nPagina converts to page 0, and a non-numeric one throws.
            ListaPaginada pagina = new ProdutoRepositorioEF().ListaPaginacao(Convert.ToInt32(nPagina), palavra);

            return Json(pagina, JsonRequestBehavior.AllowGet);
        }
        [AcceptVerbsAttribute(HttpVerbs.Get)]
        public JsonResult StatusSite()
        {
            bool status = new Library().BloquearSite();

            return Json(status, JsonRequestBehavior.AllowGet);
        }

        [AcceptVerbsAttribute(HttpVerbs.Get)]
        public JsonResult StatusPagina(string pagina)
        {
            // A page counts as available unless it matches a known category whose product is
            // missing or unpublished.
            bool status = true;

            if (!string.IsNullOrEmpty(pagina))
            {
                pagina = pagina.ToLower().Replace("http://", "").Replace("https://", "");

                if (pagina.Split('?').Length > 1)
                {
                    pagina = pagina.Split('?')[0];
                }
                if (pagina.Split('/').Length > 2)
                {
                    var categoria = pagina.Split('/')[1];
                    var produto = pagina.Split('/')[2];

                    if (!string.IsNullOrEmpty(categoria) && !string.IsNullOrEmpty(produto))
                    {
                        var categ = new CategoriaRepositorioEF().ListarTodos().Where(x => x.SEUrl.ToLower() == categoria);
                        // An unknown category leaves status true.
                        if (categ.Count() > 0)
                        {
                            var categoriaId = categ.FirstOrDefault().CategoriaID;
                            // True only when a published product in that category has this slug.
                            // Slugs are compared in lower case.
                            status = new ProdutoRepositorioEF().ListarTodos().Where(x => x.CategoriaID == categoriaId && x.SEUrl.ToLower() == produto && x.Publicado == true).Count() > 0;
                        }
                    }
                }
            }
           
            return Json(status, JsonRequestBehavior.AllowGet);
        }
    }

}
