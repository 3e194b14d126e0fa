/*
 * Serves the channel list page. OnProcess takes a channel list from the request, or falls back to
 * a favourite list. CreateHtmlChannels then renders that list's channels as link rows built by
 * HtmlChannelRow, and the page bytes go out through SendBuffer. When no list can be chosen,
 * CreateError renders a message page that links back to this same URI.
 */
using System;
using System.Collections.Generic;
using HttpServer;
using HttpServer.Sessions;

//Tv-Server
using WELTETIX.TV.Channels;
 
using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.IO;



namespace WELTETIX.TV.RemoteTv
{
  internal class ChannelModule : BaseModule
  {
    public   
      ChannelModule(IIPhoneWebServerManager parent)
      :base(parent)
    {
    }

    protected override string UriPath
    {
      get { return TvUriPath.ChannelsGet; }
    }

    protected override bool OnProcess(IHttpRequest request, IHttpResponse response, IHttpSession session)
    {
      //Parameters
      int channelListId = -1;
     
      // TryParse writes 0 when parsing fails, so a list value that is not a number requests list 0
      // instead of using the favourite fallback.
      if (request.QueryString[TvUriPath.ParamList].Value != null)
      {
        string value = request.QueryString[TvUriPath.ParamList].Value;
        Int32.TryParse(value,out channelListId);
      }

      // Each favourite overwrites the choice, so the last favourite wins unless a name contains
      // "iphone" in any case, which stops the search. For example, favourites 3, 5 (named "iPhone
      // TV") and 7 give 5, and without the iPhone one they give 7.
      if (channelListId < 0)
      {
        //
        //No list requested: use a favourite list (preferably the iPhone one)
        //
        List<IChannelList> lists = new List<IChannelList>();
        Configuration.ChannelManager.ChannelListsGet(lists, typeof(ChannelList), null);
        foreach (IChannelList list in lists)
        {
          if (list.Type == ChannelType.Favourite)
          {
            channelListId = list.Id;
            if (list.DisplayName.ToLower().Contains("iphone"))
            {
              //Take this one!
              break;
            }
          }
        }
      }

      {
        //Create HTML
        byte[] buffer;
       
        // The id is still negative only when no favourite list exists, which leads to the error
        // page.
        if (channelListId >= 0)
        {
          List<IChannelBase> list = new List<IChannelBase>();
          Configuration.ChannelManager.ChannelListGetChannels(list, channelListId,typeof(Channel));
        
          buffer = CreateHtmlChannels(list);
        }
        else
        {
          buffer = CreateError("No favorite list iPhone found!");
        }
        return SendBuffer(request, response, buffer, buffer.Length, MimeTypes.Text_HTML);
      }
    }

    private string HtmlChannelRow(string uriRootPath, IChannelBase channel)
    {
      // The link is the root path plus the channel id, so channel 12 gives "<root>=12&bla=xyz".
      // The root built in CreateHtmlChannels already ends with the channel parameter name.
      string domUriPath = string.Format("{0}={1}&bla=xyz", uriRootPath, channel.Id);

      // The display name goes in the middle cell of a three-cell button table; the outer cells are
      // empty and styled only by CSS class.
      string buttonText = string.Format
      (
        c_CRLF + "<table width=\"100%\" cellspacing=\"0\"><tr>"                                        +
        c_CRLF + "<td class=\"LiveTVButton\" align=\"left\"></td>"                                     +
        c_CRLF + "<td class=\"YellowButton\" align=\"left\">{0}</td>"                                  +
        c_CRLF + "<td class=\"MoreButton\" align=\"right\"></td>"                                      +
        c_CRLF + "</tr></table>"
        , channel.DisplayName
      );

      return string.Format(c_CRLF +
                           "<tr><td>" +
                           "<a href=\"{0}\">{1}</a>" +
                           "</td></tr>"
                           , domUriPath, buttonText);
    }

    /// <summary>
    /// Builds the page in order: document start, header, body start, logo and settings bar, one row
    /// per channel, version footer and document end. The result is then converted to bytes.
    /// </summary>
    private byte[] CreateHtmlChannels(IList<IChannelBase>channels)
    {
      string html = c_HtmlDocStart;
      html += c_HtmlHeader;
      html += c_HtmlBodyStart;

      //Logo + Settings
      html += c_CRLF + "<table width=\"100%\" cellspacing=\"0\">" +
              c_CRLF + "<tr>"                                     +
              c_CRLF +   "<td class=\"HeaderLogo\" align=\"left\"></td>"         +
              c_CRLF +   "<td class=\"HeaderText\" align=\"left\">iTVCenter</td>" +
              c_CRLF +   "<td class=\"SettingsButton\" align=\"left\">"               +
              c_CRLF +   "<a href=\"/DistanTv/settings.aspx\">" +      
              c_CRLF +     "<img src=\"/DistanTv/theme/_common/Settings-Button.jpg\"/></a>" +
              c_CRLF +   "</td>" +
              c_CRLF + "</tr>" +
              c_CRLF + "</table>";
      
      string domUriRootPath = TvUriPath.ChannelPreview + "?" + TvUriPath.ParamChannel;

      html += c_CRLF + "<table width=\"100%\" cellspacing=\"0\">";
      // The typed foreach casts every element to IChannel, so an entry that does not implement it
      // throws InvalidCastException.
      foreach (IChannel channel in channels)
      {
        html += HtmlChannelRow(domUriRootPath, channel);
      }  
      html += c_CRLF + "</table>";

      //Version
      html += c_CRLF + "<table width=\"100%\" cellspacing=\"0\"><tr>"                                   +
              c_CRLF +   "<td class=\"weltetixLogo\"></td>"                                                 +
              c_CRLF +   "<td width=\"34px\"></td><td class=\"Version\" align=\"left\">iTVCenter V 0.2</td>" +
              c_CRLF + "</tr></table>";

      html += c_HtmlDocEnd;

      return String2Bytes(html);
    }

    /// <summary>
    /// Sends the buffer as one non-chunked keep-alive OK response with its exact length, headers
    /// before body.
    /// </summary>
    private bool SendHtml(IHttpResponse response, byte[] buffer)
    {
      response.Chunked = false;
      response.Connection = ConnectionType.KeepAlive;
      response.ContentLength = buffer.Length;
      response.ContentType = "html";
      response.Status = System.Net.HttpStatusCode.OK;
      response.SendHeaders();

      response.SendBody(buffer);

      return true;
    }

    /// <summary>
    /// The link returns to the channel list URI, so the favourite fallback runs again.
    /// </summary>
    private byte[] CreateError(string message)
    {
      string html = c_HtmlDocStart;
      html += c_HtmlHeader +
              c_HtmlBodyStart +
              "<div class=\"ErrorPage\">";

      html += string.Format("<h1 class=\"ErrorMessage\" >{0}</h1>", message);
      html += string.Format("<h1 class=\"ErrorLink\"><a href=\"{0}\">Press here to return!</a></h1>", 
                            TvUriPath.ChannelsGet);
      html += "</div>";
      html += c_HtmlDocEnd;

      return String2Bytes( html );
    }
  }
}
