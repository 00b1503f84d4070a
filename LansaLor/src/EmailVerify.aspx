<%@ Page Language="C#" Inherits="LansaLor.EmailVerify" %>
<%@ Register Src="~/controls/outside_Header.ascx" TagPrefix="uc" TagName="outside_Header" %>
<%@ Register Src="~/controls/outside_footer.ascx" TagPrefix="uc" TagName="outside_footer" %>
<!DOCTYPE html>
<html>
<head>
    <title>Customer Portal - E-mail Verification</title>
    <link href="css/site.css" rel="stylesheet" type="text/css" />
</head>
<body>
    <form id="form1" runat="server">
        <uc:outside_Header ID="outside" runat="server" />
        <div class="content login">
            <asp:Label ID="lblVerified" runat="server" CssClass="message" Visible="false"
                Text="Thank you, your e-mail address is verified and your login is active." />
            <asp:Label ID="lblError" runat="server" CssClass="message" Visible="false"
                Text="This link is not valid, or the login has been set inactive. Please contact support." />
            <a href="Default.aspx">Log in</a>
        </div>
        <uc:outside_footer ID="footer" runat="server" />
    </form>
</body>
</html>
