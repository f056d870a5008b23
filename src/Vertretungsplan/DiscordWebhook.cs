/*
 * Sends error and log messages to a Discord webhook as embed JSON built by string concatenation.
 * SendErrorReport and SendLogMessage fill in the embed text and hand it to SendEmbed. SendEmbed
 * checks connectivity, posts with a synchronous WebRequest and reports the outcome as
 * ExceptionHandledData. Only log messages are marked necessary, so only their failures open an
 * error screen; every failure is logged through ExceptionHandler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Net.NetworkInformation;
using UnityEngine.UI;
using System.IO;
using System.Net;
using TMPro;
using System.Threading.Tasks;

public class DiscordWebhook
{
    /// <summary>
    /// Being async void, it returns to callers such as HttpRequest at the first await, and they
    /// cannot wait for or observe the post.
    /// </summary>
    public static async void SendErrorReport(ExceptionData data)
    {
        string infomessage = data.infoMessage.Trim().Replace("/n", " ");
        string infotitle = data.infoTitle.Trim().Replace("/n", " ");
        // Newlines, carriage returns, double quotes and backslashes are replaced so the text can
        // sit inside a JSON string literal without closing it.
        string exceptionmessage = data.exceptionMessage.Trim().Replace("/n", " ").Replace("\n", " ").Replace("\r", " ").Replace("\"", " ").Replace("\\", "/");
        string exceptionstacktrace = data.exceptionStackTrace.Trim().Replace("/n", " ").Replace("\n", " ").Replace("\r", " ").Replace("\"", " ").Replace("\\", "/");
        // A trace of 1500 characters is cut to its first 1019; one of exactly 1020 stays whole.
        if(exceptionstacktrace.Length > 1020)
            exceptionstacktrace = exceptionstacktrace.Remove(1019);
            
        string user = AccountManager.settings.userdata.username.Trim().Replace("/n", " ").Replace("\n", " ").Replace("\r", " ").Replace("\"", " ").Replace("\\", "/") + " #" + AccountManager.settings.identity.id + " |  v" + Application.version + "  " + Application.platform;
        // A second pass covers the id, version and platform parts and turns any remaining double
        // quote into an apostrophe.
        user = user.Replace("\"", "'").Replace("\n", " ").Replace("\\", "/");
        
        await SendEmbed("{\"username\": \"SchoolApp\",\"embeds\": [{\"title\": \"Automated Error Report\",\"color\": 16711680,\"fields\": [{\"name\": \"" + infotitle + "\",\"value\": \"" + infomessage + "\",\"inline\": false},{\"name\": \"Exception\",\"value\": \"" + exceptionmessage + "\",\"inline\": false},{\"name\": \"StackTrace\",\"value\": \"" + exceptionstacktrace + "\"},{\"name\": \"User\",\"value\": \"" + user + "\"}],\"footer\":{\"text\": \"" + DateTime.Today.ToLongDateString() + " - " + DateTime.Now.ToLongTimeString() + "\"}}  ]}", false);
    }

    public static async Task<ExceptionHandledData> SendLogMessage(string title, string username, string id, string platform, string color)
    {
        
        // Missing values become the literal text "null" so that no embed field is sent empty.
        if(title == null || title.Length < 1) title = "null";
        if(username == null || username.Length < 1) username = "null";
        if(id == null || id.Length < 1) id = "null";
        if(platform == null || platform.Length < 1) platform = "null";

        // color is inserted unquoted as a JSON number; necessary is true, so a failed post shows
        // an error screen.
        return await SendEmbed("{\"username\": \"SchoolApp\",\"embeds\": [{\"title\": \"" + title + "\",\"color\": " + color + ",\"fields\": [{\"name\": \"Username\",\"value\": \"" + username + "\",\"inline\": \"true\"},{\"name\": \"ID\",\"value\": \"" + id + "\",\"inline\": \"true\"},{\"name\": \"Betriebssystem\",\"value\": \"" + platform + "\",\"inline\": \"true\" }],\"footer\":{\"text\": \"" + DateTime.Today.ToLongDateString() + " - " + DateTime.Now.ToLongTimeString() + "\"}} ]}", true);
    }
         
    private static async Task<ExceptionHandledData> SendEmbed(string escapedjson, bool necessary = false)
    {
        // The short delay hands the caller an incomplete task before the synchronous request below
        // blocks.
        await Task.Delay(1);

        try
        {
            // Throwing an empty exception routes a missing connection into the same catch path as
            // a failed post.
            if (!NetworkInterface.GetIsNetworkAvailable() || Application.internetReachability == NetworkReachability.NotReachable)
                throw new Exception();
        
            //Start data Request
            WebRequest wr = WebRequest.Create("https://discord.com/api/webhooks/WEBHOOK_ID/WEBHOOK_TOKEN");
            wr.ContentType = "application/json";
            wr.Method = "POST";
        
            // Disposing the writer closes the request stream, which has to finish before
            // GetResponse is called.
            using(var sw = new StreamWriter(wr.GetRequestStream()))
            {
                sw.Write(escapedjson);
            } 
            // The response is not read; an error status from the server surfaces as a WebException
            // and lands in the catch block.
            wr.GetResponse();
            
            return new ExceptionHandledData(exceptionOccurred: false);
        }
        catch (Exception e)
        {
            ExceptionHandler.ThrowLogError(new ExceptionData(){infoTitle = "Sending Webhook failed",
                exceptionMessage = e.Message, exceptionStackTrace = e.StackTrace});
            
            if(necessary) 
                ExceptionHandler.ShowErrorScreen(new ExceptionData()
                {
                    infoTitle = LanguageManager.SetText("Verbindung fehlgeschlagen", "Connecting failed"), 
                    infoMessage = LanguageManager.SetText("Du brauchst für diesen Vorgang eine Internetverbindung", "You need a connection to the internet for that action"),
                    exceptionMessage = e.Message, 
                    exceptionStackTrace = e.StackTrace
               });

            return new ExceptionHandledData(exceptionOccurred: true);
        }
    }
}
