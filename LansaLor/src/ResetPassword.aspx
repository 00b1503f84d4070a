<%@ Page Language="C#" Inherits="LansaLor.ResetPassword" %>
<%@ Register Src="~/controls/outside_Header.ascx" TagPrefix="uc" TagName="outside_Header" %>
<%@ Register Src="~/controls/outside_footer.ascx" TagPrefix="uc" TagName="outside_footer" %>
<!DOCTYPE html>
<html>
<head>
    <title>Customer Portal - Set a New Password</title>
    <link href="css/site.css" rel="stylesheet" type="text/css" />
</head>
<body>
    <form id="form1" runat="server" defaultbutton="btnSubmit">
        <uc:outside_Header ID="outside" runat="server" />
        <div class="content login">
            <asp:Panel ID="PasswordPanel" runat="server">
                <div>
                    <asp:Label ID="Label1" runat="server" AssociatedControlID="txtPassword1" Text="New password:" />
                    <asp:TextBox ID="txtPassword1" runat="server" TextMode="Password" />
                    <asp:Label ID="Label2" runat="server" CssClass="hint" Text="At least 8 characters, with a letter. Passwords are case sensitive." />
                    <asp:RequiredFieldValidator ID="rfvPassword1" runat="server" ControlToValidate="txtPassword1"
                        ErrorMessage="Please enter a password." Display="Dynamic" CssClass="error" />
                    <asp:RegularExpressionValidator ID="revPassword1" runat="server" ControlToValidate="txtPassword1"
                        ValidationExpression=".{8,}" ErrorMessage="The password must have at least 8 characters." Display="Dynamic" CssClass="error" />
                    <asp:RegularExpressionValidator ID="revPassword2" runat="server" ControlToValidate="txtPassword1"
                        ValidationExpression=".*[A-Za-z].*" ErrorMessage="The password must have a letter." Display="Dynamic" CssClass="error" />
                </div>
                <div>
                    <asp:Label ID="Label3" runat="server" AssociatedControlID="txtPassword2" Text="New password again:" />
                    <asp:TextBox ID="txtPassword2" runat="server" TextMode="Password" />
                    <asp:CompareValidator ID="cvPassword2" runat="server" ControlToValidate="txtPassword2" ControlToCompare="txtPassword1"
                        ErrorMessage="The passwords do not match." Display="Dynamic" CssClass="error" />
                </div>
                <asp:Button ID="btnSubmit" runat="server" Text="Set Password" OnClick="btnSubmit_Click" />
            </asp:Panel>
            <asp:Label ID="lblError" runat="server" CssClass="error" Visible="false" />
            <asp:Label ID="lblSuccess" runat="server" CssClass="message" Visible="false" Text="Your password has been set." />
            <a href="Default.aspx">Log in</a>
        </div>
        <uc:outside_footer ID="footer" runat="server" />
    </form>
</body>
</html>
