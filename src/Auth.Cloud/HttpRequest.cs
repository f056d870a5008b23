/*
 * Sends a GET to one URL through WebManager's shared HttpClient and reports the outcome as a fresh
 * HttpRequest object, leaving the instance that made the call unchanged. Both request methods can
 * show the loading screen, check connectivity, read the body as text and split it on "<br>", then
 * hide the loading screen in finally. GetResponseAsync treats the first segment as a success flag
 * and sends a webhook report when it is false. GetStringAsync marks every completed request as
 * successful. On failure, both can show an error screen, always send a webhook report and return
 * an object with httpSuccess false.
 */
using System;
using UnityEngine;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Headers;

public class HttpRequest
{
    /// <summary>
    /// Only decides whether the loading screen is shown at the start; the finally block hides it
    /// either way.
    /// </summary>
    private bool backgroundprocessVisible;
    private bool showExceptionScreen;
    /// <summary>
    /// Has a public setter so callers such as WebManager.GetString can build a failed result
    /// directly.
    /// </summary>
    public bool requestSuccess
    {
        get;
        set;
    }
    public bool httpSuccess
    {
        get;
        private set;
    }
    public string[] requestResponseAsStringArray
    {
        get;
        private set;
    }
    public string requestResponseAsString
    {
        get;
        private set;
    }
    public HttpResponseHeaders httpRequestInformation
    {
        get;
        private set;
    }
    public TimeSpan requestDuration
    {
        get;
        private set;
    }
    public string httpUrl { get; set;}


    public HttpRequest(string url = null, bool visible = true, bool showException = true)
    {
        this.httpUrl = url;
        this.backgroundprocessVisible = visible;
        this.showExceptionScreen = showException;
    }

    public async Task<HttpRequest> GetResponseAsync()
    {
        DateTime requestStart = DateTime.Now;

        if(this.backgroundprocessVisible)
            LoadingHandler.ShowScreen(true);

        // The callback hides the loading screen; the early return below lies outside try, so
        // finally does not run for it.
        bool available = ExceptionHandler.InternetAvailability(new Action(() => { LoadingHandler.ShowScreen(false); return; }));

        if(!available)
            return new HttpRequest(visible: true, showException: true){ httpSuccess = false };

        try
        {
            HttpResponseMessage responseMessages = await WebManager.client.GetAsync(this.httpUrl);
            string responseString = responseMessages.Content.ReadAsStringAsync().Result;
            // A body like "True<br>{...}" splits into ["True", "{...}"]; empty pieces between
            // adjacent separators are dropped, so indexes count only non-empty parts.
            string[] split = responseString.Split(new string[] { "<br>" }, StringSplitOptions.RemoveEmptyEntries);

            // An empty body, or a first segment that is not "True" or "False" in any letter case,
            // throws here and goes to the catch block.
            if(!Convert.ToBoolean(split[0]))
                DiscordWebhook.SendErrorReport(new ExceptionData()
                {
                    infoTitle = "Web Request Error", infoMessage = responseString
                });
            

            // requestDuration spans from before the loading screen and connectivity check to the
            // end of reading the body.
            return new HttpRequest(this.httpUrl, visible: true, showException: true)
            {
                requestSuccess = Convert.ToBoolean(split[0]),
                requestResponseAsString = responseString,
                requestResponseAsStringArray = split,
                httpSuccess = responseMessages.IsSuccessStatusCode,
                httpRequestInformation = responseMessages.Headers,
                requestDuration = (DateTime.Now - requestStart)
            };

        }
        catch (Exception e)
        {
            if(this.showExceptionScreen) 
                ExceptionHandler.ShowErrorScreen(new ExceptionData(LanguageManager.SetText("WebRequest fehlgeschalgen", "WebRequest failed"),
                LanguageManager.SetText("Überprüfe deine Internetverbindung und versuche es erneut.", "Check your connection to the internet and try again."),
                 e));
            
            // The webhook report is sent even when the error screen is suppressed.
            DiscordWebhook.SendErrorReport(new ExceptionData("WebRequest error", this.httpUrl, e));

            return new HttpRequest(visible: true, showException: true){ httpSuccess = false };
        }
        finally
        {
            LoadingHandler.ShowScreen(false);
        }
    }

    public async Task<HttpRequest> GetStringAsync()
    {
        DateTime requestStart = DateTime.Now;

        if(this.backgroundprocessVisible)
            LoadingHandler.ShowScreen(true);

        bool available = ExceptionHandler.InternetAvailability(new Action(() => { LoadingHandler.ShowScreen(false); return; }));

        if(!available)
            return new HttpRequest(visible: true, showException: true){ httpSuccess = false };

        try
        {
            HttpResponseMessage responseMessages = await WebManager.client.GetAsync(this.httpUrl);
            string responseString = responseMessages.Content.ReadAsStringAsync().Result;
            string[] split = responseString.Split(new string[] { "<br>" }, StringSplitOptions.RemoveEmptyEntries);
            
            // Unlike GetResponseAsync, the first segment is not parsed, so any response that reads
            // without throwing counts as a success.
            return new HttpRequest(this.httpUrl, visible: true, showException: true)
            {
                requestSuccess = true,
                requestResponseAsString = responseString,
                requestResponseAsStringArray = split,
                httpSuccess = responseMessages.IsSuccessStatusCode,
                httpRequestInformation = responseMessages.Headers,
                requestDuration = (DateTime.Now - requestStart)
            };

        }
        catch (Exception e)
        {
            if(this.showExceptionScreen) 
                ExceptionHandler.ShowErrorScreen(new ExceptionData(LanguageManager.SetText("WebRequest fehlgeschalgen", "WebRequest failed"),
                LanguageManager.SetText("Überprüfe deine Internetverbindung und versuche es erneut.", "Check your connection to the internet and try again."),
                 e));
            
            DiscordWebhook.SendErrorReport(new ExceptionData("WebRequest error", this.httpUrl, e));

            return new HttpRequest(visible: true, showException: true){ httpSuccess = false };
        }
        finally
        {
            LoadingHandler.ShowScreen(false);
        }
    }
}
