<%@ Application Language="C#" Inherits="iTVCenter.Global" %>
