/*
 * Provides the CMS actions for products. These cover filtering the list, creating and editing a
 * product with two optional uploaded files, deleting it, and managing its images and related
 * products. Every action checks Security.SessionPersister.Account: form actions redirect to /CMS
 * when it is null, and JSON actions return a failure text. Writes go through the repositories and
 * are recorded by appLog.GerarLog with the session's UsuarioID. Image and related-product actions
 * set TempData["RetornoAcao"] and redirect back to the product's Cadastro page, so the next
 * request can read which section was changed.
 */
using Dominio;
using Dominio.Estruturas;
using RepositorioEF;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace Web.Areas.CMS.Controllers
{
    public class ProdutoController : Controller
    {
        private readonly Contexto contexto;
        private readonly ProdutoRepositorioEF appProduto;
        private readonly ProdutoImagemRepositorioEF appProdutoImagem;
        private readonly ProdutoRelacionadoRepositorioEF appProdutoRelacionado;
        private readonly DownloadRepositorioEF appDownload;
        private readonly LogRepositorioEF appLog;

        public ProdutoController()
        {
            contexto = new Contexto();
            appProduto = new ProdutoRepositorioEF();
            appProdutoImagem = new ProdutoImagemRepositorioEF();
            appProdutoRelacionado = new ProdutoRelacionadoRepositorioEF();
            appDownload = new DownloadRepositorioEF();
            appLog = new LogRepositorioEF();
        }

        /// <summary>
        /// Narrows all products by the Nome, CategoriaID and Publicado form fields, applying each
        /// only when it is non-empty. Nome is a case-insensitive substring match, CategoriaID an
        /// exact id and Publicado an exact flag. The filters are chained lazily, so they run when
        /// the view enumerates the result. A non-empty form is kept in TempData["Collection"], an
        /// empty one clears it, and a null form leaves it unchanged.
        /// </summary>
        public IEnumerable<tb_Produto> AplicarFiltro(FormCollection collection)
        {
            IEnumerable<tb_Produto> dados = appProduto.ListarTodos();
            if (collection != null)
            {
                if (collection.Count > 0)
                {
                    // All three keys must be present in a non-empty form, because ToLower on the
                    // null value of a missing key throws.
                    string nome = collection["Nome"].ToLower();
                    string catid = collection["CategoriaID"].ToLower();
                    string publicado = collection["Publicado"].ToLower();

                    if (!string.IsNullOrEmpty(nome))
                        dados = dados.Where(x => x.Nome.ToLower().Contains(nome));

                    if (!string.IsNullOrEmpty(catid))
                    {
                        // CategoriaID must parse as an int and Publicado as "true" or "false",
                        // otherwise Convert throws.
                        int categoriaId = Convert.ToInt32(catid);
                        dados = dados.Where(x => x.CategoriaID == categoriaId);
                    }

                    if (!string.IsNullOrEmpty(publicado))
                    {
                        bool fpublicado = Convert.ToBoolean(publicado);
                        dados = dados.Where(x => x.Publicado == fpublicado);
                    }

                    TempData["Collection"] = collection;
                }
                else TempData["Collection"] = null;
            }
            return dados;
        }

        public ActionResult Lista(FormCollection collection)
        {
            if (Security.SessionPersister.Account == null)
                return Redirect("/CMS");

            var dados = AplicarFiltro(collection);
            return View(dados);
        }

        /// <summary>
        /// With an id, this edits the existing product, or returns to Lista when no product has
        /// that id. Without an id, it shows a new product with ProdutoID 0, all nine seals set to
        /// true and Ordem 0.
        /// </summary>
        public ActionResult Cadastro(string id)
        {
            if (Security.SessionPersister.Account == null)
                return Redirect("/CMS");

            if (!string.IsNullOrEmpty(id))
            {
                var item = appProduto.ListarPorId(id);
                if (item != null)
                {
                    return View(item);
                }
                return RedirectToAction("Lista");
            }
            tb_Produto produto = new tb_Produto();
            produto.ProdutoID = 0;
            produto.Selo1 = true;
            produto.Selo2 = true;
            produto.Selo3 = true;
            produto.Selo4 = true;
            produto.Selo5 = true;
            produto.Selo6 = true;
            produto.Selo7 = true;
            produto.Selo8 = true;
            produto.Selo9 = true;
            produto.Ordem = 0;
            return View(produto);
        }

        /// <summary>
        /// ValidateInput(false) lets posted fields contain HTML markup. Invalid model state
        /// redisplays the form with the posted values.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [ValidateInput(false)]
        public ActionResult Cadastro(tb_Produto item, HttpPostedFileBase file, HttpPostedFileBase file2)
        {
            if (Security.SessionPersister.Account == null)
                return Redirect("/CMS");

            if (ModelState.IsValid)
            {
                // The name counts as taken when another product's name matches it
                // case-insensitively and the posted item is not marked Deletado. In that case the
                // form is shown again with a TempData message.
                if (appProduto.ListarTodos().Count(x => x.Nome.ToLower() == item.Nome.ToLower() && !item.Deletado && x.ProdutoID != item.ProdutoID) > 0)
                {
                    TempData["MensagemTipo"] = "Cadastro de Produtos";
                    TempData["MensagemSite"] = "Produto já cadastrado!";
                }
                else
                {
                    // Both uploads are optional. file sets DownloadID and file2 sets DescricaoID,
                    // each only when SaveImagePath returns a positive id; otherwise the values
                    // bound from the form stay.
                    if (file != null && file.ContentLength > 0)
                    {
                        int downloadId = appDownload.SaveImagePath("/images/produto", file, true);
                        if (downloadId > 0) item.DownloadID = downloadId;
                    }

                    if (file2 != null && file2.ContentLength > 0)
                    {
                        int downloadId = appDownload.SaveImagePath("/images/produto", file2, true);
                        if (downloadId > 0) item.DescricaoID = downloadId;
                    }

                    // ProdutoID 0 marks a new product. Only then are Title, Description and SEUrl
                    // derived; an edit saves whatever the form posted for them.
                    if (item.ProdutoID == 0)
                    {
                        // The title is the product name followed by " | " and the SiteName app
                        // setting.
                        item.Title = item.Nome + " | " + ConfigurationManager.AppSettings["SiteName"];
                        if (!string.IsNullOrEmpty(item.Chamada))
                        {
                            // Line breaks become spaces. A text longer than 160 characters is cut
                            // to its first 159, so 200 characters become 159, while 160 or fewer
                            // are kept whole.
                            var chamada = item.Chamada.Replace("\r\n", " ");
                            if (chamada.Length > 160) item.Description = chamada.Substring(0, 159);
                            else item.Description = chamada;
                        }

                        // FormD splits accented letters into a base letter plus combining marks,
                        // and the marks are dropped. Spaces then become hyphens and the result is
                        // lowercased, so "Tinta Acrílica" becomes "tinta-acrilica". Other
                        // punctuation is kept.
                        var seurl = new string(item.Nome.Normalize(NormalizationForm.FormD)
                                   .Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch)
                                                != UnicodeCategory.NonSpacingMark).ToArray());
                        item.SEUrl = seurl.Replace(' ', '-').ToLower();
                        appProduto.Salvar(item);

                        appLog.GerarLog("Inseriu", item, Security.SessionPersister.Account.UsuarioID);

                        // A new product goes back to its own edit page, keyed by item.ProdutoID
                        // after saving, so images and related products can then be added.
                        return RedirectToAction("Cadastro", "Produto", new { id = item.ProdutoID });
                    }
                    appProduto.Salvar(item);

                    appLog.GerarLog("Atualizou", item, Security.SessionPersister.Account.UsuarioID);

                    return RedirectToAction("Lista");
                }
            }
            return View(item);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Excluir(string id)
        {
            if (Security.SessionPersister.Account == null)
                return Redirect("/CMS");

            // The deleted item is logged afterwards, using the object loaded before the deletion.
            var item = appProduto.ListarPorId(id);
            appProduto.Excluir(item);

            appLog.GerarLog("Deletou", item, Security.SessionPersister.Account.UsuarioID);

            return RedirectToAction("Lista");
        }

        /// <summary>
        /// This needs a session, a positive id and a positive order. It saves and logs only when
        /// the order actually changes, but reports "true" either way. Any failed condition returns
        /// the failure text instead of "true".
        /// </summary>
        [HttpGet]
        public JsonResult AlterarOrdemLista(int produtoID, int ordem)
        {
            bool ret = false;
            if (Security.SessionPersister.Account != null && (produtoID > 0) && (ordem > 0))
            {
                var item = appProduto.ListarPorId(produtoID.ToString());
                if (item.Ordem != ordem)
                {
                    item.Ordem = ordem;
                    appProduto.Salvar(item);

                    appLog.GerarLog("Atualizou", item, Security.SessionPersister.Account.UsuarioID);
                }
                ret = true;
            }

            return Json(ret ? "true" : "Falha ao atualizar a ordem do Produto!", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Sets Publicado to the given value, and saves and logs even when the value is unchanged.
        /// </summary>
        [HttpGet]
        public JsonResult AlterarPublicadoLista(int produtoID, bool publicado)
        {
            bool ret = false;
            if (Security.SessionPersister.Account != null && produtoID > 0)
            {
                var item = appProduto.ListarPorId(produtoID.ToString());
                item.Publicado = publicado;
                appProduto.Salvar(item);

                appLog.GerarLog("Atualizou", item, Security.SessionPersister.Account.UsuarioID);

                ret = true;
            }
            return Json(ret ? "true" : "Falha ao atualizar o status do Produto!", JsonRequestBehavior.AllowGet);
        }

        //Produto Imagens
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AdicionarImagem(tb_Produto produto, HttpPostedFileBase fileImage, FormCollection collection)
        {
            if (Security.SessionPersister.Account == null)
                return Redirect("/CMS");

            // RetornoMensagem starts empty and becomes the required-field message only when no
            // file was posted. An empty file, or a save that returns no id, leaves it empty.
            TempData["RetornoMensagem"] = "";
            TempData["RetornoAcao"] = "Imagem";

            if (fileImage != null)
            {
                if (fileImage != null && fileImage.ContentLength > 0)
                {
                    int downloadId = appDownload.SaveImagePath("/images/produto", fileImage, true);
                    if (downloadId > 0)
                    {
                        tb_ProdutoImagem pimagem = new tb_ProdutoImagem();
                        pimagem.ProdutoID = produto.ProdutoID;
                        pimagem.DownloadID = downloadId;

                        // The image order is read by position, from the third form value. It
                        // therefore depends on the order of fields in the posted form and must
                        // parse as an int.
                        pimagem.Ordem = Convert.ToInt32(collection[2]);
                        appProdutoImagem.Salvar(pimagem);

                    }
                }
            }
            else TempData["RetornoMensagem"] = "O campo Imagem é obrigatório.";

            return RedirectToAction("Cadastro", "Produto", new { id = produto.ProdutoID });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ExcluirImagem(string id, int produtoID)
        {
            if (Security.SessionPersister.Account == null)
                return Redirect("/CMS");

            TempData["RetornoAcao"] = "Imagem";

            // Both the image record and its download record are dereferenced without checks, so
            // both must exist.
            var item = appProdutoImagem.ListarPorId(id);
            var download = appDownload.ListarPorId(item.DownloadID.ToString());

            var caminho = Server.MapPath(download.Diretorio);

            // The image row is removed before the download record it points to.
            appProdutoImagem.Excluir(item);
            appDownload.Excluir(download);

            appLog.GerarLog("Deletou", item, Security.SessionPersister.Account.UsuarioID);

            return RedirectToAction("Cadastro", "Produto", new { id = produtoID });
        }

        /// <summary>
        /// The new order is saved without comparing it to the current one, and the response is only
        /// the JSON value. TempData["RetornoAcao"] is left for the next page load.
        /// </summary>
        [HttpGet]
        public JsonResult AlterarOrdemImagem(int produtoImagemID, int produtoID, int ordem)
        {
            bool ret = false;
            if (Security.SessionPersister.Account != null && (produtoImagemID > 0) && (ordem > 0))
            {
                var item = appProdutoImagem.ListarPorId(produtoImagemID.ToString());
                item.Ordem = ordem;
                appProdutoImagem.Salvar(item);

                appLog.GerarLog("Atualizou", item, Security.SessionPersister.Account.UsuarioID);

                RedirectToAction("Cadastro", "Produto", new { id = produtoID });
                ret = true;
                TempData["RetornoAcao"] = "Imagem";
            }

            return Json(ret ? "true" : "Falha ao atualizar a ordem da imagem!", JsonRequestBehavior.AllowGet);
        }

        //Produto Relacionado
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AdicionarProdutoRelacionado(tb_Produto produto, FormCollection collection)
        {
            if (Security.SessionPersister.Account == null)
                return Redirect("/CMS");

            // The related product id is read by position, from the third form value, and must
            // parse as an int.
            int relacaoProdutoid = Convert.ToInt32(collection[2]);

            TempData["RetornoMensagem"] = "";
            TempData["RetornoAcao"] = "ProdutoRelacionado";
            // A pair that already exists for this product is refused, so each (ProdutoID,
            // RelacaoProdutoID) pair is stored once. The reverse pair is a separate record.
            if (appProdutoRelacionado.ListarTodos().Count(x => x.ProdutoID == produto.ProdutoID && x.RelacaoProdutoID == relacaoProdutoid) > 0)
            {
                TempData["RetornoMensagem"] = "Produto já relacionado";
            }
            else
            {
                tb_ProdutoRelacionado rel = new tb_ProdutoRelacionado();
                rel.ProdutoID = produto.ProdutoID;
                rel.RelacaoProdutoID = relacaoProdutoid;
                appProdutoRelacionado.Salvar(rel);

                appLog.GerarLog("Inseriu", rel, Security.SessionPersister.Account.UsuarioID);
            }

            return RedirectToAction("Cadastro", "Produto", new { id = produto.ProdutoID });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ExcluirProdutoRelacionado(string id, int produtoID)
        {
            if (Security.SessionPersister.Account == null)
                return Redirect("/CMS");

            TempData["RetornoAcao"] = "ProdutoRelacionado";

            // Deletes the relation by its own id. produtoID is used only to return to the
            // product's page.
            var prodRel = appProdutoRelacionado.ListarPorId(id);
            appProdutoRelacionado.Excluir(prodRel);

            appLog.GerarLog("Deletou", prodRel, Security.SessionPersister.Account.UsuarioID);

            return RedirectToAction("Cadastro", "Produto", new { id = produtoID });
        }

        /// <summary>
        /// Disposes the Contexto created in the constructor when the controller itself is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                contexto.Dispose();
            base.Dispose(disposing);
        }
    }
}
