// Stand-in for SharePoint, a host program that can't be had here: the namespaces that
// ADUserWebPart.cs imports, empty, since it uses nothing from them.
namespace Microsoft.SharePoint.Security { }
namespace Microsoft.SharePoint.WebControls { }
namespace Microsoft.SharePoint.WebPartPages { }
