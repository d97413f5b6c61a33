<%@ Control Language="C#" AutoEventWireup="true" Inherits="ADUserWebpart.ADUserWebPart.ADUserWebPartUserControl" %>
<asp:Table ID="Table1" runat="server">
    <asp:TableRow ID="TableRow1" runat="server">
        <asp:TableCell ID="TableCell1" runat="server">Domain</asp:TableCell>
        <asp:TableCell ID="TableCell2" runat="server"><asp:TextBox ID="m_kADPath" runat="server" /></asp:TableCell>
    </asp:TableRow>
    <asp:TableRow>
        <asp:TableCell>Account</asp:TableCell>
        <asp:TableCell><asp:TextBox ID="m_kADAccessAccount" runat="server" /></asp:TableCell>
    </asp:TableRow>
    <asp:TableRow>
        <asp:TableCell>Password</asp:TableCell>
        <asp:TableCell><asp:TextBox ID="m_kADAccessPassword" TextMode="Password" runat="server" /></asp:TableCell>
    </asp:TableRow>
    <asp:TableRow>
        <asp:TableCell>Confirm password</asp:TableCell>
        <asp:TableCell><asp:TextBox ID="m_kConfirmPass" TextMode="Password" runat="server" /></asp:TableCell>
    </asp:TableRow>
    <asp:TableRow>
        <asp:TableCell><asp:Button ID="m_kApplyCredentials" Text="Apply" OnClick="m_kApplyCredentials_Click" runat="server" /></asp:TableCell>
        <asp:TableCell><asp:CompareValidator ID="m_kPasswordValidator" ControlToValidate="m_kConfirmPass" ControlToCompare="m_kADAccessPassword" ErrorMessage="The passwords differ" runat="server" /></asp:TableCell>
    </asp:TableRow>
</asp:Table>
<asp:Table ID="m_kBottomTable" runat="server">
    <asp:TableRow>
        <asp:TableCell>
            <div id="Div1" runat="server">
                <asp:Table ID="m_kUserTable" runat="server">
                    <asp:TableRow>
                        <asp:TableHeaderCell>User name</asp:TableHeaderCell>
                        <asp:TableHeaderCell>Name</asp:TableHeaderCell>
                        <asp:TableHeaderCell>E-mail</asp:TableHeaderCell>
                    </asp:TableRow>
                </asp:Table>
            </div>
        </asp:TableCell>
    </asp:TableRow>
    <asp:TableRow>
        <asp:TableCell>
            <asp:Table ID="Table2" runat="server">
                <asp:TableRow>
                    <asp:TableCell>User name</asp:TableCell>
                    <asp:TableCell><asp:TextBox ID="m_kNewUsername" runat="server" /></asp:TableCell>
                </asp:TableRow>
                <asp:TableRow>
                    <asp:TableCell>Name</asp:TableCell>
                    <asp:TableCell><asp:TextBox ID="m_kNewName" runat="server" /></asp:TableCell>
                </asp:TableRow>
                <asp:TableRow>
                    <asp:TableCell>E-mail</asp:TableCell>
                    <asp:TableCell><asp:TextBox ID="m_kNewEmail" runat="server" /></asp:TableCell>
                </asp:TableRow>
                <asp:TableRow>
                    <asp:TableCell>Password</asp:TableCell>
                    <asp:TableCell><asp:TextBox ID="m_kNewPass" TextMode="Password" runat="server" /></asp:TableCell>
                </asp:TableRow>
                <asp:TableRow>
                    <asp:TableCell>Confirm password</asp:TableCell>
                    <asp:TableCell><asp:TextBox ID="m_kNewPassConfirm" TextMode="Password" runat="server" /></asp:TableCell>
                </asp:TableRow>
                <asp:TableRow>
                    <asp:TableCell><asp:Button ID="m_kAdd" Text="Add" OnClick="m_kAdd_Click" runat="server" /></asp:TableCell>
                    <asp:TableCell><asp:CompareValidator ID="CompareValidator1" ControlToValidate="m_kNewPassConfirm" ControlToCompare="m_kNewPass" ErrorMessage="The passwords differ" runat="server" /></asp:TableCell>
                </asp:TableRow>
            </asp:Table>
        </asp:TableCell>
    </asp:TableRow>
</asp:Table>
