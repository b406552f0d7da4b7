/*
 * Registers the CMS area's two routes. Both routes only look for controllers in the
 * Web.Areas.CMS.Controllers namespace.
 */
using System.Web.Mvc;

namespace Web.Areas.CMS
{
    public class CMSAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "CMS";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "CMS_default",
                "CMS/{controller}/{action}/{id}",
                new { controller = "Login", action = "Index", id = UrlParameter.Optional },
                new string[] { "Web.Areas.CMS.Controllers" }
            );
            // Routes are matched in order. A URL of up to four segments takes the first route and
            // goes to Login by default, so only a five-segment URL that carries a tipo value
            // reaches this one.
            context.MapRoute(
              "CMS_leads",
              "CMS/{controller}/{action}/{id}/{tipo}",
              new { controller = "Leads", action = "Index", id = UrlParameter.Optional, tipo = UrlParameter.Optional },
              new string[] { "Web.Areas.CMS.Controllers" }
          );
        }
    }
}
