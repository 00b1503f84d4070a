<%@ Control Language="C#" Inherits="LansaLor.controls.outside_footer" %>
<asp:Panel ID="footer" runat="server" CssClass="footer">
    &copy; <%= CopyrightYear %> Qualelix
</asp:Panel>
