<%@ Page Language="C#" Inherits="LansaLor.WebForm1" %>
<!DOCTYPE html>
<html>
<head><title>Log out</title></head>
<body>
    <form id="form1" runat="server"></form>
</body>
</html>
