<%@ Page Language="C#" MasterPageFile="~/SiteCommon.master" Inherits="iTVCenter.Progress" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderMain" runat="server">
<p><asp:Literal ID="Literal1" runat="server" Text='<%# Title %>' /></p>
<video src='<%# Url %>' controls="controls" autoplay="autoplay"></video>
<p><a href='<%# Url %>'><asp:Literal ID="Literal2" runat="server" Text='<%# Localize("Progress.Play") %>' /></a></p>
</asp:Content>
