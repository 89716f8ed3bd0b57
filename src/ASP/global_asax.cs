// Classes that the pages only create.

public class ExcelFile
{
}

namespace ExportCSV.Classes
{
    public class ClsSQLCSV
    {
    }
}

namespace ASP
{
    // The application class of the site (Global.asax).
    public class global_asax : System.Web.HttpApplication
    {
    }
}
