/*
 * Serves the CMS category screens: a filterable list, a create/edit form, deletion, and two JSON
 * endpoints that change one category's order or published flag straight from the list. Each page
 * action redirects to /CMS when SessionPersister.Account is null, and the JSON endpoints answer
 * with a failure message instead. Every Salvar or Excluir on CategoriaRepositorioEF is followed by
 * a GerarLog entry that names the action and the acting user's ID. A posted CategoriaID of 0 marks
 * an insert, and the GET form produces that value for new records.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using RepositorioEF;
using System.Linq;
using Dominio;
using System.Collections.ObjectModel;
using Web.Security;

namespace Web.Areas.CMS.Controllers
{
    public class CategoriaController : Controller
    {
        private readonly CategoriaRepositorioEF appCategoria;
        private readonly LogRepositorioEF appLog;

        public CategoriaController()
        {
            appCategoria = new CategoriaRepositorioEF();
            appLog = new LogRepositorioEF();
        }


        /// <summary>
        /// Starts from every category and narrows it with the form's Nome and Publicado fields. The
        /// Where calls only compose a lazy query, so nothing is enumerated here. A null collection
        /// returns the full list and leaves TempData alone. An empty collection returns the full
        /// list and clears TempData["Collection"].
        /// </summary>
        public IEnumerable<tb_Categoria> AplicarFiltro(FormCollection collection)
        {
            IEnumerable<tb_Categoria> lista = appCategoria.ListarTodos();
            if (collection != null)
                if (collection.Count != 0)
                {
                    string nome = collection["Nome"].ToLower();
                    string publicado = collection["Publicado"].ToLower();
                    if (!string.IsNullOrEmpty(nome))
                        lista = lista.Where(x => x.Nome.ToLower().Contains(nome));
                    if (!string.IsNullOrEmpty(publicado))
                    {
                        bool fpublicado = System.Convert.ToBoolean(publicado);
                        lista = lista.Where(x => x.Publicado == fpublicado);
                    }
                    // The submitted form is kept in TempData so a later read can restore the
                    // filter values.
                    TempData["Collection"] = collection;

                }
                else
                {
                    TempData["Collection"] = null;
                }
            return lista;
        }

        public ActionResult Lista(FormCollection collection)
        {
            if (SessionPersister.Account == null)
                return Redirect("/CMS");
            IEnumerable<tb_Categoria> lista = AplicarFiltro(collection);
            return View(lista);
        }
        /// <summary>
        /// With an id, the category is loaded for editing, and an unknown id goes back to the list.
        /// Without one, a blank category with CategoriaID 0 is shown, which the POST action treats
        /// as an insert.
        /// </summary>
        public ActionResult Cadastro(string id)
        {
            if (SessionPersister.Account == null)
                return Redirect("/CMS");

            if (!string.IsNullOrEmpty(id))
            {
                //Editar dados
                tb_Categoria objItem = appCategoria.ListarPorId(id);
                if (objItem != null)
                    return View(objItem);
                else
                    return RedirectToAction("Lista");
            }
            else
            {
                //Inserir novo
                tb_Categoria newItem = new tb_Categoria();
                newItem.CategoriaID = 0;
                return View(newItem);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Cadastro(tb_Categoria item)
        {
            if (SessionPersister.Account == null)
                return Redirect("/CMS");

            // Invalid input re-renders the form with the posted values. Both branches call Salvar
            // the same way; the ID only chooses the log label, Inseriu for 0 and Atualizou
            // otherwise.
            if (ModelState.IsValid)
            {
                if (item.CategoriaID == 0)
                {
                    appCategoria.Salvar(item);
                    appLog.GerarLog("Inseriu", item, SessionPersister.Account.UsuarioID);
                }
                else
                {
                    appCategoria.Salvar(item);
                    appLog.GerarLog("Atualizou", item, SessionPersister.Account.UsuarioID);
                }
                return RedirectToAction("Lista");
            }
            else
            {
                return View(item);
            }
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Excluir(string id)
        {
            if (SessionPersister.Account == null)
                return Redirect("/CMS");

            tb_Categoria deleteCategoria = appCategoria.ListarPorId(id);
            appCategoria.Excluir(deleteCategoria);
            appLog.GerarLog("Deletou", deleteCategoria, SessionPersister.Account.UsuarioID);
            return RedirectToAction("Lista");
        }
        /// <summary>
        /// Needs a session, a positive ID and a positive order, and replies with the JSON string
        /// "true" or a failure message. It saves and logs only when the order changes, but an
        /// unchanged order still counts as success: asking for order 3 when the category is already
        /// at 3 writes nothing and returns "true".
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult AlterarOrdemLista(int categoriaID, int ordem)
        {
            bool bloResult = false;
            if (SessionPersister.Account != null && categoriaID > 0 && ordem > 0)
            {
                tb_Categoria obj = appCategoria.ListarPorId(categoriaID.ToString());
                if (obj.Ordem != ordem)
                {
                    obj.Ordem = ordem;
                    appCategoria.Salvar(obj);
                    appLog.GerarLog("Atualizou", obj, SessionPersister.Account.UsuarioID);
                }
                bloResult = true;
            }

            return Json(bloResult ? "true" : "Falha ao atualizar a ordem da categoria!", JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Unlike AlterarOrdemLista, this saves and logs every time, even when the flag already has
        /// the requested value.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult AlterarPublicadoLista(int categoriaID, bool publicado)
        {
            bool bloResult = false;
            if (SessionPersister.Account != null && categoriaID > 0)
            {
                tb_Categoria obj = appCategoria.ListarPorId(categoriaID.ToString());
                obj.Publicado = publicado;
                appCategoria.Salvar(obj);
                appLog.GerarLog("Atualizou", obj, SessionPersister.Account.UsuarioID);
                bloResult = true;
            }

            return Json(bloResult ? "true" : "Falha ao atualizar o status da categoria!", JsonRequestBehavior.AllowGet);
        }
    }
}
