<%@ Page Language="C#" MasterPageFile="~/inner.master" Inherits="LansaLor.home.EmailLinkAuthentication" Title="E-mail Registration Code" %>
<asp:Content ContentPlaceHolderID="cphContent" runat="server">
    <h1>E-mail a registration code</h1>
    <asp:Panel ID="SuccessPanel" runat="server" Visible="false" CssClass="message">
        The registration code has been sent to your e-mail address.
        <a href="customer_add.aspx">Link the customer number</a>
    </asp:Panel>
    <asp:Panel ID="EntryPanel" runat="server">
        <asp:Label ID="txtError" runat="server" CssClass="error" Visible="false" />
        <asp:Panel ID="PanelCustNum" runat="server">
            <asp:Label ID="LabelCustNum" runat="server" AssociatedControlID="txtCustNum" Text="Customer number:" />
            <asp:TextBox ID="txtCustNum" runat="server" MaxLength="15" />
            <asp:RequiredFieldValidator ID="rfvCustNum" runat="server" ControlToValidate="txtCustNum"
                ErrorMessage="Customer Number is required." Display="Dynamic" CssClass="error" />
            <asp:Label ID="LabelCustNum2" runat="server" CssClass="hint"
                Text="The code is sent to your login's e-mail address when the customer has that address on file." />
        </asp:Panel>
        <asp:Panel ID="PanelSubmit" runat="server">
            <asp:Label ID="LabelSubmit" runat="server" Text="" />
            <asp:Button ID="btnSubmit" runat="server" Text="Submit" OnClick="Submit" />
            <asp:Label ID="LabelSubmit2" runat="server" CssClass="hint" Text="" />
        </asp:Panel>
    </asp:Panel>
</asp:Content>
