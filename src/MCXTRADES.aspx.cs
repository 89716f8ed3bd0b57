/*
 * Hosts a web form whose page load runs no code, so requests only render its markup, with typed
 * access to the profile and the application instance.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Net.Mail;
using CrystalDecisions.Shared;
using System.Data.SqlClient;

using CrystalDecisions.CrystalReports.Engine;

public class management_MCXTRADES : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected HtmlForm form1;

    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return ((System.Web.Profile.DefaultProfile)(this.Context.Profile)); }
    }
    protected ASP.global_asax ApplicationInstance
    {
        get { return ((ASP.global_asax)(this.Context.ApplicationInstance)); }
    }
    /// <summary>
    /// Empty handler: the page adds no server-side behaviour on load or postback.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
    }
}
