namespace ASP
{
    // The application class of the site (Global.asax).
    public class global_asax : System.Web.HttpApplication
    {
    }
}
