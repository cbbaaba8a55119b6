/*
 * Serves each principal's mobile settings and support requests through one lazily created shared
 * instance. On a cache miss, settings are read from the ABMobileSettings table, deserialized from
 * their JSON grouping columns, given the dashboard config and cached by principal ID. Saving
 * updates the cache first, then serializes the settings and upserts the row. Principals come from
 * decrypted service credentials when the request has no authenticated user, and from the dashboard
 * layer otherwise. SendLog mails the server log and a proxy log passed in by the caller to the
 * configured support address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Dapper;
using System.Data;
using System.Data.SqlClient;
using SelraNia.Common.Types;
using SelraNia.Common.Config;
using SelraNia.Common.Logging;
using SelraNia.Mobile.Common.Entities;
using SelraNia.Shared.Web.Common.Entities;
using SelraNia.Shared.Web.Common.Entities.Base;
using SelraNia.Shared.Web.Common.Helpers;
using SelraNia.Server.Logic;
using SelraNia.Server.Data.Dashboard;
using System.Collections;

namespace SelraNia.Mobile.Data
{
    public class MobileModal
    {
        /// <summary>
        /// Set by the Modal getter on first access and reused for every later access.
        /// </summary>
        private static MobileModal _modal = null;
        private Log.InnerLog Log;

        public static MobileModal Modal
        {
            get
            {
                // The first access creates the instance and sets APIManager.AssemblyName once;
                // later accesses skip both.
                if (_modal == null)
                {
                    _modal = new MobileModal();
                    APIManager.AssemblyName = "SelraNia.Server";
                }
                return _modal;
            }
        }

        public MobileModal()
        {
            Log = SelraNia.Common.Logging.Log.ServerLog;
        }

        /// <summary>
        /// Builds a new, unopened connection on each call from the SelraNia connection string;
        /// Dapper opens and closes a closed connection around each query it runs.
        /// </summary>
        private SqlConnection GetConn()
        {
            Databases databases = new Databases();
            return new SqlConnection(databases.SelraNia);
        }

        /// <summary>
        /// When IsAnonymous holds, credentials are decrypted from the service header and passed to
        /// Login with domain ID -1; otherwise the principal from the dashboard layer is returned as
        /// is.
        /// </summary>
        public PrincipalItem GetPrincipal()
        {
            Top.Service.Common.Entities.User user;
            PrincipalItem retVal = new PrincipalItem();
            if (IsAnonymous())
            {
                user = Top.Service.Common.Header.ServiceUserInfo.DecryptInfo();
                retVal = Server.Data.Dashboard.BusinessLogic.PrincipalInfo.Login(user.Username, user.Password, -1);
            }
            else
            {
                retVal = DashboardModal.Modal.GetPrincipal();
            }
            return retVal;
        }
        /// <summary>
        /// True when the AUTH_USER server variable is null or empty, which means the web server
        /// reports no authenticated user for the current request.
        /// </summary>
        public static bool IsAnonymous()
        {
            return string.IsNullOrEmpty(HttpContext.Current.Request.ServerVariables["AUTH_USER"]);
        }

        public MobileSettingsItem GetSettings(long principalID, bool force)
        {
            Log.Debug($"Entering GetSettings parameters are: principalID: {principalID}");
            // With force set, the cache is not read, so the row is reloaded and the cached entry
            // replaced; for example, GetSettings(42, true) queries and re-caches even when
            // principal 42 is already cached.
            MobileSettingsItem settings = force ? null : EntityBaseCache<MobileSettingsItem>.GetItem(principalID);
            if (settings == null)
            {
                SqlConnection conn = GetConn();

                string comm = @"
						SELECT TOP 1
							[PrincipalID]
							,[RightGrouping] AS [RightGroupingJSON]
							,[CenterGrouping] AS [CenterGroupingJSON]
							,[LeftGrouping] AS [LeftGroupingJSON]
						FROM ABMobileSettings
						WHERE PrincipalID = @PrincipalID";

                var prms = new DynamicParameters();
                prms.Add("@PrincipalID", principalID, DbType.Int64, ParameterDirection.Input);
                List<MobileSettingsItem> resultSettings = conn.Query<MobileSettingsItem>(comm, prms, null, true, null, CommandType.Text).ToList();

                MobileSettingsItem retVal;

                // If the principal has no row, the result is a fresh item carrying only the
                // PrincipalID, which is still deserialized, configured and cached like a loaded
                // one.
                if (resultSettings.Count <= 0)
                {
                    retVal = new MobileSettingsItem();
                    retVal.PrincipalID = principalID;
                }
                else
                {
                    retVal = resultSettings[0];
                }
                settings = retVal;

                Log.Debug($"Exiting GetSettings parameters are: principalID: {principalID}, RightGroupingJSON: {settings.RightGroupingJSON}, CenterGroupingJSON: {settings.CenterGroupingJSON}, LeftGroupingJSON: {settings.LeftGroupingJSON}");

                //Deserialize json to properties used by the client
                settings.Deserialize();

                //Get the config here then don't have to get the config every call to the server that needs it
                settings.Config = DashboardModal.Modal.GetConfig();

                //Cache so we don't have to pull every time 
                EntityBaseCache<MobileSettingsItem>.SaveItem(principalID, settings, null, false);
            }
            return settings;
        }

        /// <summary>
        /// The cache is updated before the JSON is serialized and written, so the cache already
        /// holds the new settings while the database write runs, and still holds them if Execute
        /// throws.
        /// </summary>
        public void SaveSettings(MobileSettingsItem settings)
        {
            //cache config
            settings.Config = DashboardModal.Modal.GetConfig();
            //update cache
            EntityBaseCache<MobileSettingsItem>.SaveItem(settings.PrincipalID, settings, null, false);

            Log.Debug($"Entering SaveSettings parameters are: principalID: {settings.PrincipalID}, RightGroupingJSON: {settings.RightGroupingJSON}, CenterGroupingJSON: {settings.CenterGroupingJSON}, LeftGroupingJSON: {settings.LeftGroupingJSON}");

            //serialize properties used by the client to json before saving to the db
            settings.Serialize();

            //save to db
            var prms = new DynamicParameters();
            prms.Add("@PrincipalID", settings.PrincipalID, DbType.Int64, ParameterDirection.Input);
            prms.Add("@RightGrouping", settings.RightGroupingJSON, DbType.String, ParameterDirection.Input);
            prms.Add("@CenterGrouping", settings.CenterGroupingJSON, DbType.String, ParameterDirection.Input);
            prms.Add("@LeftGrouping", settings.LeftGroupingJSON, DbType.String, ParameterDirection.Input);
            // One batch acts as an upsert: the SELECT sets @@ROWCOUNT, zero rows leads to an
            // INSERT, and any match leads to an UPDATE of the three grouping columns.
            var cmd = $@"SELECT * FROM ABMobileSettings WHERE PrincipalID = @PrincipalID
            IF (@@ROWCOUNT = 0)
            BEGIN
	            INSERT INTO ABMobileSettings 
				(
					PrincipalID
					,RightGrouping
					,CenterGrouping
					,LeftGrouping
				) 
				VALUES (@PrincipalID, @RightGrouping, @CenterGrouping, @LeftGrouping)
            END
            ELSE
                BEGIN
	                UPDATE ABMobileSettings SET 
		            RightGrouping = @RightGrouping, CenterGrouping = @CenterGrouping, LeftGrouping = @LeftGrouping
	                WHERE PrincipalID = @PrincipalID
                END";
            SqlConnection conn = GetConn();
            conn.Execute(cmd, prms, null, null, CommandType.Text);

            Log.Debug($"Exiting SaveSettings");
        }

        /// <summary>
        /// Joins the items with a comma and a space; an empty sequence gives an empty string.
        /// </summary>
        private string LogJoinList(IEnumerable<string> list)
        {
            return string.Join(", ", list.ToArray());
        }

        public void SendLog(byte[] mobileProxyLog)
        {
            PrincipalItem principal = DashboardModal.Modal.GetPrincipal();

            byte[] log;
            // Locks the shared log object while the file is read, so concurrent SendLog calls read
            // the file one at a time.
            lock (Log)
            {
                log = File.ReadAllBytes(Log.GetLogPath());
            }
            // The support address is both sender and recipient; the body identifies the current
            // principal, and both logs are attached.
            string emailAddress = GlobalSettings.ServerSettings["SelraNia.Server.Alert"].AsString("SupportServiceEmailAddress");
            string body = $"Sent by UserID: {principal.PrincipalID}\r\nLoginName: {principal.LoginName}\r\nName: {principal.PrincipalName}\r\n";
            AlertDetails details = new AlertDetails()
            {
                From = emailAddress,
                To = emailAddress,
                Subject = "Dashboard log sent by: " + principal.PrincipalName,
                Body = body,
                Attachments = new List<AttachmentDetails>()
                {
                    new AttachmentDetails("MobileService.log", log),
                    new AttachmentDetails("MobileProxy.log", mobileProxyLog)
                }
            };
            AdminLogic logic = new AdminLogic();
            logic.SendSystemAlert(details);
        }
    }
}
