<%@ Control Language="C#" Inherits="LansaLor.controls.nav" %>
<div class="subnav" id="subnav">
    <a href="<%= ResolveUrl("~/home/default.aspx") %>">Welcome</a>
    <a href="<%= ResolveUrl("~/home/change_password.aspx") %>">Change Password</a>
    <% if (ShowNewAndManagedCustomerMenuItems) { %>
    <a href="<%= ResolveUrl("~/home/customer_add.aspx") %>">Add Customer</a>
    <a href="<%= ResolveUrl("~/home/customer_manage.aspx") %>">Manage Customers</a>
    <% } %>
    <% if (ShowAddServiceTicketMenuItem) { %>
    <a id="hlAddTicket" runat="server" href="~/service_tickets/_create.aspx">New Service Ticket</a>
    <% } %>
    <a href="<%= ResolveUrl("~/WebForm1.aspx") %>">Log Out</a>
</div>
<script type="text/javascript">
    // Marks the link of the page being shown.
    function LoadNav() {
        var links = document.getElementById('subnav').getElementsByTagName('a');
        for (var i = 0; i < links.length; i++)
            if (links[i].pathname.toLowerCase() == window.location.pathname.toLowerCase())
                links[i].className = 'current';
    }
</script>
