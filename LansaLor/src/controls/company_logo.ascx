<%@ Control Language="C#" Inherits="LansaLor.controls.company_logo" %>
<asp:Panel ID="pnlMain" runat="server" CssClass="logo">
    <asp:Image ID="company_logo1" runat="server" ImageUrl="~/images/logo.svg" AlternateText="Company logo" />
    <asp:Label ID="lblQualelix" runat="server" CssClass="brand" Text="Qualelix" />
    <asp:Label ID="lblWeb" runat="server" CssClass="brand" Text="Web" />
    <asp:Label ID="QualelixLabel" runat="server" Text="Customer Portal" />
</asp:Panel>
