<%@ Page Language="C#" MasterPageFile="~/SiteCommon.master" Inherits="iTVCenter.LiveTV" %>
<%@ Register TagPrefix="itv" TagName="Header" Src="~/Header.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderMain" runat="server">
<itv:Header ID="MyHeader" runat="server" Title="LiveTV" />
<div id="toomuchchannelswarning" runat="server" visible="false"><asp:Literal ID="TooMuchChannelsWarningLiteral" runat="server" Text='<%# TooMuchChannelsWarning %>' /></div>
<asp:Repeater ID="RepeaterChannels" runat="server">
<ItemTemplate><a class="Channel" href='<%# Eval("Url") %>'><img src='<%# Eval("UrlLogo") %>' alt="" /><span><%# Eval("DisplayName") %></span><small><%# Eval("EpgCurrent") %></small></a></ItemTemplate>
</asp:Repeater>
<p class="Version"><%# VersionText %> <%# DemoText %></p>
</asp:Content>
