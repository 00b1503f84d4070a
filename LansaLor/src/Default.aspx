<%@ Page Language="C#" Inherits="LansaLor._Default" %>
<%@ Register Src="~/controls/outside_Header.ascx" TagPrefix="uc" TagName="outside_Header" %>
<%@ Register Src="~/controls/outside_footer.ascx" TagPrefix="uc" TagName="outside_footer" %>
<!DOCTYPE html>
<html>
<head>
    <title>Customer Portal - Log In</title>
    <link href="css/site.css" rel="stylesheet" type="text/css" />
</head>
<body>
    <form id="form1" runat="server" defaultbutton="btnLogin">
        <uc:outside_Header ID="outside" runat="server" />
        <div class="content login">
            <asp:Label ID="lblMessage" runat="server" CssClass="message" Visible="false" />
            <asp:Panel ID="Panel1" runat="server">
                <asp:Label ID="Label1" runat="server" Text="Customer Log In" CssClass="heading" /><br />
                <asp:Label ID="lblLoginName" runat="server" AssociatedControlID="txtLoginName" Text="E-mail address:" />
                <asp:TextBox ID="txtLoginName" runat="server" />
                <asp:RequiredFieldValidator ID="rfvLoginName" runat="server" ControlToValidate="txtLoginName"
                    ErrorMessage="Please enter your e-mail address." Display="Dynamic" />
                <asp:RegularExpressionValidator ID="regLoginName" runat="server" ControlToValidate="txtLoginName"
                    ValidationExpression="[^@\s]+@[^@\s]+" ErrorMessage="Please enter a valid e-mail address." Display="Dynamic" />
            </asp:Panel>
            <asp:Panel ID="Panel2" runat="server">
                <asp:Label ID="Label2" runat="server" Text="Passwords are case sensitive." CssClass="hint" /><br />
                <asp:Label ID="Label3" runat="server" AssociatedControlID="txtPassword" Text="Password:" />
                <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" />
                <asp:RequiredFieldValidator ID="rfvPassword" runat="server" ControlToValidate="txtPassword"
                    ErrorMessage="Please enter your password." Display="Dynamic" />
            </asp:Panel>
            <asp:Panel ID="Panel3" runat="server">
                <asp:Button ID="btnLogin" runat="server" Text="Log In" OnClick="btnLogin_Click" />
                <asp:Label ID="lblLoginFailed" runat="server" CssClass="error" Visible="false"
                    Text="The e-mail address or password is not correct." />
            </asp:Panel>
            <asp:Panel ID="Panel4" runat="server" CssClass="links">
                <asp:HyperLink ID="hlNewAccount" runat="server" NavigateUrl="~/NewUser.aspx" Text="Create a login" />
                <asp:HyperLink ID="hlForgotPass" runat="server" NavigateUrl="~/Forgot_password.aspx" Text="Forgot your password?" />
                <asp:HyperLink ID="hlConvertAccount" runat="server" NavigateUrl="~/NewUser.aspx"
                    Text="Logged in before with a name instead of an e-mail address? Create an e-mail login" />
            </asp:Panel>
        </div>
        <uc:outside_footer ID="footer" runat="server" />
    </form>
</body>
</html>
