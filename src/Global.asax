<%@ Application Language="C#" Inherits="ePracownik.WebApiApplication" %>
