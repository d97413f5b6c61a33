using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls;
using System.ComponentModel;

namespace ADUserWebpart.ADUserWebPart
{
    /// <summary>
    /// Hidden from the designer toolbox; this part only hosts the user control loaded below, and
    /// all of the form logic lives there.
    /// </summary>
    [ToolboxItemAttribute(false)]
    public class ADUserWebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        // Visual Studio might automatically update this path when you change the Visual Web Part project item.
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/ADUserWebpart/ADUserWebPart/ADUserWebPartUserControl.ascx";

        protected override void CreateChildControls()
        {
            // The path must match where the .ascx is deployed, or LoadControl throws when the part
            // renders.
            Control oControl = Page.LoadControl(_ascxPath);
            Controls.Add(oControl);
        }
    }

}
