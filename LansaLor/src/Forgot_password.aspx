<%@ Page Language="C#" Inherits="LansaLor.ForgotPassword" %>
<%@ Register Src="~/controls/outside_Header.ascx" TagPrefix="uc" TagName="outside_Header" %>
<%@ Register Src="~/controls/outside_footer.ascx" TagPrefix="uc" TagName="outside_footer" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>Customer Portal - Password Assistance</title>
    <link href="css/site.css" rel="stylesheet" type="text/css" />
</head>
<body>
    <form id="form1" runat="server" defaultbutton="btnSubmit">
        <uc:outside_Header ID="outside" runat="server" />
        <div class="content login">
            <asp:Panel ID="Panel1" runat="server">
                <asp:Label ID="EmailAddress" runat="server" AssociatedControlID="txtEmailAddress" Text="E-mail address:" />
                <asp:TextBox ID="txtEmailAddress" runat="server" MaxLength="256" />
                <asp:Label ID="Label2" runat="server" CssClass="hint" Text="The e-mail address you log in with. A link to set a new password is sent there." />
                <asp:RequiredFieldValidator ID="rfvEmailAddress" runat="server" ControlToValidate="txtEmailAddress"
                    ErrorMessage="Please enter your e-mail address." Display="Dynamic" CssClass="error" />
                <asp:RegularExpressionValidator ID="regEmail" runat="server" ControlToValidate="txtEmailAddress"
                    ValidationExpression="[^@\s]+@[^@\s]+" ErrorMessage="Please enter a valid e-mail address." Display="Dynamic" CssClass="error" />
            </asp:Panel>
            <asp:Panel ID="Panel2" runat="server">
                <asp:Button ID="btnSubmit" runat="server" Text="Submit" OnClick="btnSubmit_Click" />
                <asp:Label ID="lblError" runat="server" CssClass="error" Visible="false" />
                <asp:Label ID="lblSuccess" runat="server" CssClass="message" Visible="false" />
            </asp:Panel>
            <a href="Default.aspx">Return to the log in page</a>
        </div>
        <uc:outside_footer ID="footer" runat="server" />
    </form>
</body>
</html>
