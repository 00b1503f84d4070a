<%@ Application Language="C#" Inherits="LansaLor.Global" %>
