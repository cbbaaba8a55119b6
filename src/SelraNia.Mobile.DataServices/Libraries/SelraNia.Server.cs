/*
 * Holds the server-side pieces behind the mobile handlers. HandlerBase connects ASP.NET's handler
 * interface to each handler's HandleRequest. PrincipalInfo resolves principals: anonymous requests
 * are delegated to the mobile model, and otherwise the user is looked up by login name in
 * ABPrincipals through Dapper. DashboardModal wraps that lookup and reads the dashboard
 * configuration section. AdminLogic sends alert emails with in-memory attachments.
 */
using System.Collections;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Web;
using Dapper;
using SelraNia.Common.Config;
using SelraNia.Mobile.Data;
using SelraNia.Server.Data.Dashboard.BusinessLogic;
using SelraNia.Shared.Web.Common.Entities;

namespace SelraNia.Server.Logic
{
    public static class APIManager
    {
        public static string AssemblyName { get; set; }
    }

    public class AdminLogic
    {
        public void SendSystemAlert(AlertDetails details)
        {
            // The SmtpClient is created with no arguments, so its host and delivery settings come
            // from application configuration.
            using (MailMessage message = new MailMessage(details.From, details.To, details.Subject, details.Body))
            using (SmtpClient client = new SmtpClient())
            {
                foreach (AttachmentDetails attachment in details.Attachments)
                {
                    // Each attachment's byte array is wrapped in a MemoryStream and attached under
                    // the given file name.
                    message.Attachments.Add(new Attachment(new MemoryStream(attachment.Data), attachment.Name));
                }
                client.Send(message);
            }
        }
    }
}

namespace SelraNia.Server.HttpHandlers.Handlers
{
    public abstract class HandlerBase : IHttpHandler
    {
        public bool IsReusable
        {
            // Returning false means ASP.NET does not reuse an instance, so each request gets a new
            // handler.
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            HandleRequest(context);
        }

        public abstract void HandleRequest(HttpContext context);
    }
}

namespace SelraNia.Server.Data.Dashboard.BusinessLogic
{
    public static class PrincipalInfo
    {
        public static bool IsAnonymous()
        {
            return MobileModal.IsAnonymous();
        }

        public static PrincipalItem Login(string username, string password, long domainID)
        {
            // Passing -1 as domainID makes the first clause true, so login name and password match
            // in any domain; any other value limits the match to that DomainID.
            return Find("LoginName = @username AND Password = @password AND (@domainID = -1 OR DomainID = @domainID)", new { username, password, domainID });
        }

        public static PrincipalItem GetPrincipal(bool force, bool create)
        {
            // The force and create arguments are not used; only the anonymous check decides the
            // path.
            if (IsAnonymous())
            {
                return MobileModal.Modal.GetPrincipal();
            }
            // For an authenticated request the login name comes from the AUTH_USER server variable
            // of the current request.
            return Find("LoginName = @loginName", new { loginName = HttpContext.Current.Request.ServerVariables["AUTH_USER"] });
        }

        private static PrincipalItem Find(string where, object prms)
        {
            using (SqlConnection conn = new SqlConnection(new Databases().SelraNia))
            {
                // The caller's condition is appended to a fixed SELECT and its parameters are
                // bound by Dapper. FirstOrDefault returns the first matching row, or null when
                // none match.
                return conn.Query<PrincipalItem>("SELECT PrincipalID, LoginName, PrincipalName FROM ABPrincipals WHERE " + where, prms).FirstOrDefault();
            }
        }
    }
}

namespace SelraNia.Server.Data.Dashboard
{
    public class DashboardModal
    {
        public static DashboardModal Modal = new DashboardModal();

        public PrincipalItem GetPrincipal()
        {
            return PrincipalInfo.GetPrincipal(false, false);
        }

        public Hashtable GetConfig()
        {
            // Reads the "SelraNia.Server.Dashboard" configuration section through GlobalSettings.
            return GlobalSettings.ServerSettings["SelraNia.Server.Dashboard"];
        }
    }
}
