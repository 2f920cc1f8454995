/*
 * Registers a Web Forms page as a gadget in the CMS assets pane, limited to two roles. The
 * code-behind only declares the page's controls and does nothing on load.
 */
using System;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Plugins
{
    using EPiServer;
    using EPiServer.Cms.Shell.ViewComposition;
    using EPiServer.Shell.WebForms;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    /// <summary>
    /// MinHeight and MaxHeight are both 200, so the gadget's height stays fixed.
    /// </summary>
    [IFrameComponent(
        AllowedRoles = "Administrators,WebAdmins",
        Url = "~/Plugins/OptimizelyExperimentPlugin.aspx",
        ReloadOnContextChange = true,
        KeepUrlOnContextChange = true,
        PlugInAreas = "/episerver/cms/assets",
        Title = "Episerver Optimizely Plus",
        Categories = "cms",
        SortOrder = 201,
        MinHeight = 200,
        MaxHeight = 200
    )]
    public class OptimizelyExperimentPlugin : ContentWebFormsBase
    {
        /// <summary>
        /// ASP.NET binds these protected fields to the server controls with matching IDs in the
        /// .aspx markup, so renaming one breaks that link.
        /// </summary>
        protected HtmlGenericControl GeneralTable;
        protected global::System.Web.UI.WebControls.Panel tabView;
        protected global::System.Web.UI.WebControls.Panel Panel2;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div1;
        protected global::System.Web.UI.WebControls.Panel publishWinner;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div2;
        protected global::System.Web.UI.WebControls.Panel sce;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div3;

        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
