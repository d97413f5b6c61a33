<%@ Page Language="C#" %>
<%@ Register TagPrefix="ad" Namespace="ADUserWebpart.ADUserWebPart" Assembly="ADUserWebpart" %>
<%-- Stands in for a SharePoint page holding the web part. Mono's WebPart can't render its
     own frame, so the page renders the part's child controls in its place. --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        m_kPartHolder.SetRenderMethodDelegate(delegate(HtmlTextWriter oWriter, Control oHolder)
        {
            foreach (Control oControl in ((Control)m_kPart).Controls)
                oControl.RenderControl(oWriter);
        });
    }
</script>
<html>
<body>
    <form id="m_kForm" runat="server">
        <asp:PlaceHolder ID="m_kPartHolder" runat="server">
            <ad:ADUserWebPart ID="m_kPart" runat="server" />
        </asp:PlaceHolder>
    </form>
</body>
</html>
