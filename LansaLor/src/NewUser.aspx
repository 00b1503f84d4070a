<%@ Page Language="C#" Inherits="LansaLor.NewUser" %>
<%@ Register Src="~/controls/outside_Header.ascx" TagPrefix="uc" TagName="outside_Header" %>
<%@ Register Src="~/controls/outside_footer.ascx" TagPrefix="uc" TagName="outside_footer" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>Customer Portal - Create a Login</title>
    <link href="css/site.css" rel="stylesheet" type="text/css" />
</head>
<body>
    <form id="form1" runat="server" defaultbutton="btnCreate">
        <uc:outside_Header ID="outside" runat="server" />
        <div class="content login">
            <asp:Panel ID="SuccessPanel" runat="server" Visible="false" CssClass="message">
                Your login has been created. An e-mail has been sent to your address: follow its link to activate the login.
            </asp:Panel>
            <asp:Label ID="txtError" runat="server" CssClass="error" />
            <div>
                <asp:Label ID="CustomerNumber" runat="server" AssociatedControlID="txtCustNum" Text="Customer number: *" />
                <asp:TextBox ID="txtCustNum" runat="server" MaxLength="15" />
                <asp:RequiredFieldValidator ID="rfvCustNum" runat="server" ControlToValidate="txtCustNum"
                    ErrorMessage="Please enter your customer number." Display="Dynamic" CssClass="error" />
                <asp:HyperLink ID="hlEmailCustomerNumber" runat="server" Visible="false" Text="Don't know your customer number?" />
            </div>
            <asp:Panel ID="PanelRegistrationCode" runat="server">
                <asp:Label ID="LabelRegistrationCode" runat="server" AssociatedControlID="txtRegistrationCode" Text="Registration code: *" />
                <asp:TextBox ID="txtRegistrationCode" runat="server" MaxLength="20" />
                <asp:RequiredFieldValidator ID="rfvRegistrationCode" runat="server" ControlToValidate="txtRegistrationCode"
                    ErrorMessage="Please enter your registration code." Display="Dynamic" CssClass="error" />
                <asp:Label ID="LabelRegistrationCode2" runat="server" CssClass="hint" Text="The registration code is printed on your bill." />
                <asp:HyperLink ID="hlEmailAuthentication" runat="server" NavigateUrl="~/home/EmailLinkAuthentication.aspx"
                    Text="Already have a login? Have the code of another customer number e-mailed to you" />
            </asp:Panel>
            <asp:Panel ID="Panel2" runat="server">
                <asp:Label ID="FirstName" runat="server" AssociatedControlID="txtNameFirst" Text="First name:" />
                <asp:Label ID="Label5" runat="server" Text="*" />
                <asp:TextBox ID="txtNameFirst" runat="server" MaxLength="50" />
                <asp:RequiredFieldValidator ID="rfvNameFirst" runat="server" ControlToValidate="txtNameFirst"
                    ErrorMessage="Please enter your first name." Display="Dynamic" CssClass="error" />
            </asp:Panel>
            <asp:Panel ID="Panel3" runat="server">
                <asp:Label ID="LastName" runat="server" AssociatedControlID="txtNameLast" Text="Last name:" />
                <asp:Label ID="Label6" runat="server" Text="*" />
                <asp:TextBox ID="txtNameLast" runat="server" MaxLength="50" />
                <asp:RequiredFieldValidator ID="rfvNameLast" runat="server" ControlToValidate="txtNameLast"
                    ErrorMessage="Please enter your last name." Display="Dynamic" CssClass="error" />
            </asp:Panel>
            <asp:Panel ID="Panel5" runat="server">
                <asp:Label ID="Email1" runat="server" AssociatedControlID="txtEmail1" Text="E-mail address:" />
                <asp:Label ID="Label9" runat="server" Text="*" />
                <asp:TextBox ID="txtEmail1" runat="server" MaxLength="50" />
                <asp:Label ID="Label10" runat="server" CssClass="hint" Text="This is your login name." />
                <asp:RequiredFieldValidator ID="rfvEmail1" runat="server" ControlToValidate="txtEmail1"
                    ErrorMessage="Please enter your e-mail address." Display="Dynamic" CssClass="error" />
                <asp:RegularExpressionValidator ID="revEmail1" runat="server" ControlToValidate="txtEmail1"
                    ValidationExpression="[^@\s]+@[^@\s]+" ErrorMessage="Please enter a valid e-mail address." Display="Dynamic" CssClass="error" />
            </asp:Panel>
            <asp:Panel ID="Panel6" runat="server">
                <asp:Label ID="Email2" runat="server" AssociatedControlID="txtEmail2" Text="E-mail address again:" />
                <asp:Label ID="Label11" runat="server" Text="*" />
                <asp:TextBox ID="txtEmail2" runat="server" MaxLength="50" />
                <asp:Label ID="Label12" runat="server" CssClass="hint" Text="To check that it is typed right." />
                <asp:RequiredFieldValidator ID="rfvEmail2" runat="server" ControlToValidate="txtEmail2"
                    ErrorMessage="Please enter your e-mail address again." Display="Dynamic" CssClass="error" />
                <asp:CompareValidator ID="cvEmail2" runat="server" ControlToValidate="txtEmail2" ControlToCompare="txtEmail1"
                    ErrorMessage="The e-mail addresses do not match." Display="Dynamic" CssClass="error" />
            </asp:Panel>
            <asp:Panel ID="Panel7" runat="server">
                <asp:Label ID="Password1" runat="server" AssociatedControlID="txtPassword1" Text="Password:" />
                <asp:Label ID="Label13" runat="server" Text="*" />
                <asp:TextBox ID="txtPassword1" runat="server" TextMode="Password" />
                <asp:Label ID="Label14" runat="server" CssClass="hint" Text="At least 8 characters, with a letter. Passwords are case sensitive." />
                <asp:RequiredFieldValidator ID="rfvPassword1" runat="server" ControlToValidate="txtPassword1"
                    ErrorMessage="Please enter a password." Display="Dynamic" CssClass="error" />
                <asp:RegularExpressionValidator ID="revPassword1" runat="server" ControlToValidate="txtPassword1"
                    ValidationExpression=".{8,}" ErrorMessage="The password must have at least 8 characters." Display="Dynamic" CssClass="error" />
                <asp:RegularExpressionValidator ID="revPassword2" runat="server" ControlToValidate="txtPassword1"
                    ValidationExpression=".*[A-Za-z].*" ErrorMessage="The password must have a letter." Display="Dynamic" CssClass="error" />
            </asp:Panel>
            <asp:Panel ID="Panel8" runat="server">
                <asp:Label ID="Password2" runat="server" AssociatedControlID="txtPassword2" Text="Password again:" />
                <asp:Label ID="Label15" runat="server" Text="*" />
                <asp:TextBox ID="txtPassword2" runat="server" TextMode="Password" />
                <asp:Label ID="Label16" runat="server" CssClass="hint" Text="To check that it is typed right." />
                <asp:CompareValidator ID="CompareValidator1" runat="server" ControlToValidate="txtPassword2" ControlToCompare="txtPassword1"
                    ErrorMessage="The passwords do not match." Display="Dynamic" CssClass="error" />
            </asp:Panel>
            <asp:Panel ID="Panel9" runat="server">
                <asp:Label ID="Phone" runat="server" AssociatedControlID="txtPhoneNum" Text="Phone:" />
                <asp:Label ID="Label17" runat="server" Text="" />
                <asp:TextBox ID="txtPhoneNum" runat="server" MaxLength="13" />
                <asp:Label ID="Label18" runat="server" CssClass="hint" Text="999-999-9999" />
                <asp:RegularExpressionValidator ID="revPhoneNum" runat="server" ControlToValidate="txtPhoneNum"
                    ValidationExpression="\(?\d{3}[)-]\d{3}-\d{4}" ErrorMessage="Please enter the phone number as 999-999-9999." Display="Dynamic" CssClass="error" />
            </asp:Panel>
            <asp:Panel ID="Panel10" runat="server">
                <asp:Label ID="PhoneExt" runat="server" AssociatedControlID="txtPhoneExt" Text="Extension:" />
                <asp:Label ID="Label19" runat="server" Text="" />
                <asp:TextBox ID="txtPhoneExt" runat="server" MaxLength="10" />
                <asp:Label ID="Label20" runat="server" CssClass="hint" Text="Digits only" />
                <asp:RegularExpressionValidator ID="revPhoneExt" runat="server" ControlToValidate="txtPhoneExt"
                    ValidationExpression="\d{1,10}" ErrorMessage="Please enter digits only." Display="Dynamic" CssClass="error" />
            </asp:Panel>
            <asp:Panel ID="Panel11" runat="server">
                <asp:Label ID="MobilePhone" runat="server" AssociatedControlID="txtPhoneNumMobile" Text="Mobile:" />
                <asp:Label ID="Label21" runat="server" Text="" />
                <asp:TextBox ID="txtPhoneNumMobile" runat="server" MaxLength="13" />
                <asp:Label ID="Label22" runat="server" CssClass="hint" Text="999-999-9999" />
                <asp:RegularExpressionValidator ID="revPhoneNumMobile" runat="server" ControlToValidate="txtPhoneNumMobile"
                    ValidationExpression="\(?\d{3}[)-]\d{3}-\d{4}" ErrorMessage="Please enter the mobile number as 999-999-9999." Display="Dynamic" CssClass="error" />
            </asp:Panel>
            <asp:Panel ID="Panel12" runat="server">
                <asp:Label ID="FaxNum" runat="server" AssociatedControlID="txtPhoneNumFax" Text="Fax:" />
                <asp:Label ID="Label23" runat="server" Text="" />
                <asp:TextBox ID="txtPhoneNumFax" runat="server" MaxLength="13" />
                <asp:Label ID="Label24" runat="server" CssClass="hint" Text="999-999-9999" />
                <asp:RegularExpressionValidator ID="revPhoneNumFax" runat="server" ControlToValidate="txtPhoneNumFax"
                    ValidationExpression="\(?\d{3}[)-]\d{3}-\d{4}" ErrorMessage="Please enter the fax number as 999-999-9999." Display="Dynamic" CssClass="error" />
            </asp:Panel>
            <asp:Panel ID="Panel13" runat="server">
                <asp:Label ID="Label25" runat="server" Text="*" />
                <asp:Label ID="lblRequired" runat="server" CssClass="hint" Text="Required" /><br />
                <asp:Button ID="btnCreate" runat="server" Text="Create Login" OnClick="btnCreate_Click" />
            </asp:Panel>
        </div>
        <uc:outside_footer ID="footer" runat="server" />
    </form>
</body>
</html>
