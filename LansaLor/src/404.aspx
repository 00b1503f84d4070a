<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Customer Portal - Page Not Found</title></head>
<body>
    <h1>Page not found</h1>
    <p>The page you asked for does not exist. <a href="<%= ResolveUrl("~/Default.aspx") %>">Return to the main page</a></p>
</body>
</html>
