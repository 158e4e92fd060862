namespace SiteMonitor
{
    public partial class About
    {
        protected global::System.Web.UI.WebControls.Label lbVersion;
    }
}
