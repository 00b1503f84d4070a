<%@ Page Language="C#" MasterPageFile="~/inner.master" Inherits="LansaLor.reports._default" Title="Reports" %>
<asp:Content ContentPlaceHolderID="cphContent" runat="server">
    <h1>Reports</h1>
    <div id="SystemMessageDiv" runat="server" class="message">
        <asp:Label ID="lblMessage" runat="server" Visible="false" />
    </div>
    <div id="UserDiv" runat="server">
        <asp:HyperLink runat="server" NavigateUrl="~/reports/AgingReport.aspx" Text="Aging Report" />
    </div>
    <div id="CustomerNumberDiv" runat="server" class="hint">Reports cover every customer under your master account.</div>
</asp:Content>
