namespace SiteMonitor
{
    public partial class Dashboard
    {
        protected global::System.Web.UI.WebControls.Literal selectHostsLiteral;
    }
}
