/*
 * Saves the calling principal's mobile settings: it reads the "Settings" request value as JSON,
 * stamps it with the current principal's ID, saves it, and writes the updated object back as JSON.
 */
using Newtonsoft.Json;
using SelraNia.Mobile.Common.Entities;
using SelraNia.Mobile.Data;
using SelraNia.Server.HttpHandlers.Handlers;
using SelraNia.Shared.Web.Common.Helpers;
using System.Web;

namespace SelraNia.Server.HttpHandlers.Dashboard.Handlers
{
    public class SaveMobileSettingsHandler : HandlerBase
    {
        public override void HandleRequest(HttpContext context)
        {
            var settings = JsonConvert.DeserializeObject<MobileSettingsItem>(context.GetValue("Settings", ""));
            // The client's PrincipalID is always replaced, so the settings are saved under the
            // principal resolved for this request.
            settings.PrincipalID = MobileModal.Modal.GetPrincipal().PrincipalID;
            MobileModal.Modal.SaveSettings(settings);

            context.Write(JSONHelper.ToJSON(settings));
        }
    }
}
