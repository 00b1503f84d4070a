<%@ Page Language="C#" MasterPageFile="~/inner.master" Inherits="LansaLor.home._default" Title="Welcome" %>
<asp:Content ContentPlaceHolderID="cphContent" runat="server">
    <h1>Welcome</h1>
    <div id="SystemMessageDiv" runat="server" class="message">
        <asp:Label ID="lblMessage" runat="server" Visible="false" />
    </div>
</asp:Content>
