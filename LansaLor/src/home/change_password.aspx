<%@ Page Language="C#" MasterPageFile="~/inner.master" Inherits="LansaLor.home.change_password" Title="Change Password" %>
<asp:Content ContentPlaceHolderID="cphContent" runat="server">
    <h1>Change Password</h1>
    <div class="login">
        <div>
            <asp:Label ID="lblPassword" runat="server" AssociatedControlID="tbNewPassword" Text="New password:" />
            <asp:TextBox ID="tbNewPassword" runat="server" TextMode="Password" />
            <asp:RequiredFieldValidator ID="rfvPassword1" runat="server" ControlToValidate="tbNewPassword"
                ErrorMessage="Please enter a new password." Display="Dynamic" CssClass="error" />
            <asp:RegularExpressionValidator ID="revPassword1" runat="server" ControlToValidate="tbNewPassword"
                ValidationExpression="[\s\S]{6,}" ErrorMessage="The password must be at least 6 characters long." Display="Dynamic" CssClass="error" />
            <asp:RegularExpressionValidator ID="revPassword2" runat="server" ControlToValidate="tbNewPassword"
                ValidationExpression="\S*" ErrorMessage="The password cannot contain spaces." Display="Dynamic" CssClass="error" />
        </div>
        <div>
            <asp:Label ID="lblConfirmPass" runat="server" AssociatedControlID="tbVerifyPassword" Text="Confirm new password:" />
            <asp:TextBox ID="tbVerifyPassword" runat="server" TextMode="Password" />
            <asp:CompareValidator ID="cvVerifyPassword" runat="server" ControlToValidate="tbVerifyPassword"
                ControlToCompare="tbNewPassword" ErrorMessage="The passwords do not match." Display="Dynamic" CssClass="error" />
        </div>
        <div>
            <asp:Button ID="bUpdate" runat="server" Text="Update" OnCommand="bUpdate_Click" />
            <asp:Label ID="lblSuccess" runat="server" Visible="false" CssClass="message" Text="Your password has been changed." />
        </div>
    </div>
</asp:Content>
