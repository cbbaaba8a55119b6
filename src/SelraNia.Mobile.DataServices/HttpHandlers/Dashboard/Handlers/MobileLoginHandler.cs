/*
 * Logs a mobile client in and writes the resulting principal as JSON. Anonymous requests are
 * logged in with the posted Username, Password and Domain; requests that are already authenticated
 * return the current principal and ignore the posted values.
 */
using SelraNia.Mobile.Data;
using SelraNia.Server.Data.Dashboard.BusinessLogic;
using SelraNia.Server.HttpHandlers.Handlers;
using SelraNia.Shared.Web.Common.Entities;
using SelraNia.Shared.Web.Common.Entities.Base;
using SelraNia.Shared.Web.Common.Helpers;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using Top.Service.Common.Entities;

namespace SelraNia.Server.HttpHandlers.Dashboard.Handlers
{
    public class MobileLoginHandler : HandlerBase
    {
        public override void HandleRequest(HttpContext context)
        {
            string username = context.GetValue("Username", "");
            string password = context.GetValue("Password", "");
            string domain = context.GetValue("Domain", "");
            long domainID = -1;
            // An empty or non-numeric Domain gives -1; for example, "12" gives 12, while "abc"
            // leaves the 0 that TryParse sets on failure, which is then reset to -1.
            if (!string.IsNullOrEmpty(domain) && !long.TryParse(domain, out domainID))
            {
                domainID = -1;
            }

            PrincipalItem retVal = null;

            if (PrincipalInfo.IsAnonymous())
            {
                retVal = PrincipalInfo.Login(username, password, domainID);
            }
            else
            {
                retVal = PrincipalInfo.GetPrincipal(false, false);
            }

            string json = JSONHelper.ToJSON(retVal);
            context.Write(json);
        }
    }
}
