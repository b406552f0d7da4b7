/*
 * Returns the default view for this page, with no model or logic.
 */
using System.Web.Mvc;

namespace Web.Controllers
{
    public class quem_somosController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
