/*
 * Returns the calling principal's mobile settings as JSON. It reads the optional Force flag
 * (default false) and passes it to GetSettings, so a true value skips the cache and reloads the
 * row from the database.
 */
using SelraNia.Mobile.Common.Entities;
using SelraNia.Server.Data.Dashboard.BusinessLogic;
using SelraNia.Mobile.Data;
using SelraNia.Server.HttpHandlers.Handlers;
using SelraNia.Shared.Web.Common.Helpers;
using System.Web;

namespace SelraNia.Server.HttpHandlers.Dashboard.Handlers
{
    public class GetMobileSettingsHandler : HandlerBase
    {

        public override void HandleRequest(HttpContext context)
        {
            bool force = context.GetValue("Force", false);
            var user = PrincipalInfo.GetPrincipal(false, false);
            var settings = MobileModal.Modal.GetSettings(user.PrincipalID, force);

            var json = JSONHelper.ToJSON(settings);
            context.Write(json);
        }
    }
}
