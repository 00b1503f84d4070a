<%@ Page Language="C#" MasterPageFile="~/inner.master" Inherits="LansaLor.home.customer_add" Title="Add Customer" %>
<asp:Content ContentPlaceHolderID="cphContent" runat="server">
    <h1>Link another customer number to your login</h1>
    <div>
        <asp:Label ID="lblCustomerNumber" runat="server" AssociatedControlID="txtCustNum" Text="Customer number:" />
        <asp:TextBox ID="txtCustNum" runat="server" MaxLength="15" />
        <asp:RequiredFieldValidator ID="rfvCustNum" runat="server" ControlToValidate="txtCustNum"
            ErrorMessage="Please enter the customer number." Display="Dynamic" CssClass="error" />
    </div>
    <asp:Panel ID="PanelRegistrationCode" runat="server">
        <asp:Label ID="LabelRegistrationCode" runat="server" AssociatedControlID="txtRegistrationCode" Text="Registration code:" />
        <asp:TextBox ID="txtRegistrationCode" runat="server" MaxLength="20" />
        <asp:RequiredFieldValidator ID="rfvRegistrationCode" runat="server" ControlToValidate="txtRegistrationCode"
            ErrorMessage="Please enter the registration code." Display="Dynamic" CssClass="error" />
        <asp:Label ID="LabelRegistrationCode2" runat="server" CssClass="hint" Text="The registration code is printed on the customer's bill." />
        <asp:HyperLink ID="hlEmailAuthentication" runat="server" NavigateUrl="~/home/EmailLinkAuthentication.aspx"
            Text="Have the registration code e-mailed to you" />
    </asp:Panel>
    <asp:Button ID="btnLinkAccount" runat="server" Text="Link Customer" OnClick="btnLinkAccount_Click" />
    <asp:Label ID="lblSuccessMessage" runat="server" CssClass="message" />
    <asp:Label ID="lblErrorMessage" runat="server" CssClass="error" />
</asp:Content>
