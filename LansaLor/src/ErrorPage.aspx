<%@ Page Language="C#" Inherits="LansaLor.ErrorPage" %>
<%@ Register Src="~/controls/outside_Header.ascx" TagPrefix="uc" TagName="outside_Header" %>
<!DOCTYPE html>
<html>
<head>
    <title>Customer Portal - Error</title>
    <link href="css/site.css" rel="stylesheet" type="text/css" />
</head>
<body>
    <form id="frmErrorPage" runat="server">
        <uc:outside_Header ID="outside" runat="server" />
        <div class="content">
            <h1>We are sorry, an error occurred.</h1>
            <asp:Label ID="lblRegularErrorMessage" runat="server" Text="The page could not be shown." />
            <asp:Label ID="lblStartupErrorMessage" runat="server" Visible="false" Text="The portal could not start. Please try again later." />
            <p><asp:Label ID="lblSentToDevelopment" runat="server" Visible="false" Text="The error has been reported to our developers." /></p>
            <p><asp:HyperLink ID="hlMainPage" runat="server" NavigateUrl="~/Default.aspx" Text="Return to the main page" /></p>
        </div>
    </form>
</body>
</html>
