/*
 * Returns the controller's default view, with no data or logic.
 */
using System.Web.Mvc;

namespace Web.Controllers
{
    public class offlineController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
