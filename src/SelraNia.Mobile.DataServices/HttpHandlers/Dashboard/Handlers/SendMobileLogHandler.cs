/*
 * Forwards the whole raw request body, read as bytes, to the mobile model's SendLog.
 */
using SelraNia.Mobile.Data;
using SelraNia.Server.HttpHandlers.Handlers;
using System.Web;

namespace SelraNia.Server.HttpHandlers.Dashboard.Handlers
{
    public class SendMobileLogHandler : HandlerBase
    {
        public override void HandleRequest(HttpContext context)
        {
            MobileModal.Modal.SendLog(context.Request.BinaryRead(context.Request.TotalBytes));
        }
    }
}
