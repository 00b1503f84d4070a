<%@ Control Language="C#" Inherits="LansaLor.controls.footer" %>
<asp:Panel ID="foot" runat="server" CssClass="footer">
    &copy; <%= CopyrightYear %> Qualelix
</asp:Panel>
<asp:Panel ID="PerennialScriptPanel" runat="server" Visible="false" />
