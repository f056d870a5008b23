/*
 * Static helpers that build query URLs for the user endpoint under QuaroLia.websiteUrl and run
 * them through HttpRequest, which uses the client defined here. Identity and profile values come
 * from AccountManager.settings and are percent-encoded by EncodeQueryValue before they join the
 * URL. ModifyUserRequestParameter arguments arrive already encoded. GetUserRequest relies on
 * GetResponseAsync's "<br>" split and reads the user JSON from the second segment.
 */
using System;
using System.Net.Http;
using UnityEngine;
using System.Security.Cryptography;
using System.Threading.Tasks;

public class WebManager : MonoBehaviour
{
    // Variables
    public enum ModifyUserRequestParameterName { username, lastonline, permission, os };
    /// <summary>
    /// Used by both HttpRequest methods, so any header or timeout set on it applies to all of their
    /// requests.
    /// </summary>
    public static HttpClient client = new HttpClient();


    //Methods
    public static async Task<HttpRequest> AddUserRequest()
    {
        LoadingHandler.ShowScreen(true);
        AccountManager.Settings settings = AccountManager.settings;

        // lastonline is sent with the sign-up value. The permission enum goes in as its number
        // without encoding. The enum arguments print as their names, giving for example
        // "&username=...".
        return await new HttpRequest(QuaroLia.websiteUrl + string.Format("Request/ModifyUser.php?method=addUser&id={0}&signedup={1}&{2}={3}&{4}={5}&{6}={7}&{8}={9}", 
        EncodeQueryValue(settings.identity.id), EncodeQueryValue(settings.identity.signedUp), 
        ModifyUserRequestParameterName.lastonline, EncodeQueryValue(settings.identity.signedUp), 
        ModifyUserRequestParameterName.username, EncodeQueryValue(settings.userdata.username), 
        ModifyUserRequestParameterName.permission, (int)settings.userdata.permissionState, 
        ModifyUserRequestParameterName.os, EncodeQueryValue(GetOperatingSystem()))).GetResponseAsync();
    }
    /// <summary>
    /// Each argument's parameter string is appended as it is; with no arguments, only the method
    /// and the id are sent.
    /// </summary>
    public static async Task<HttpRequest> ModifyUserRequest(bool visible, bool showException, params ModifyUserRequestParameter[] args)
    {
        LoadingHandler.ShowScreen(true);

        string url = QuaroLia.websiteUrl + "Request/ModifyUser.php?method=modifyUser&id=" + EncodeQueryValue(AccountManager.settings.identity.id);

        foreach(ModifyUserRequestParameter parameter in args)
        {
            url = url + "&" + parameter.parameter;
        }

        return await new HttpRequest(url, visible, showException).GetResponseAsync();
    }
    public static async Task<(HttpRequest httprequest, RequestedUserData requestedUserData)> GetUserRequest(params ModifyUserRequestParameter[] args)
    {
        LoadingHandler.ShowScreen(true);

        HttpRequest request = await new HttpRequest(QuaroLia.websiteUrl + "Request/ModifyUser.php?method=getUserByID&id=" + EncodeQueryValue(AccountManager.settings.identity.id)).GetResponseAsync();

        // Index 1 is the JSON part after the success flag; on a failed request nothing is parsed
        // and the data is null.
        RequestedUserData requestedData = request.requestSuccess ? JsonUtility.FromJson<RequestedUserData>(request.requestResponseAsStringArray[1]) : null;
        return (request, requestedData);
    }


    /// <summary>Gets the website as string.</summary>
    /// <returns>The request and the raw response string (empty if there is no internet connection)</returns>
    public static async Task<(HttpRequest httprequest, string result)> GetString(string url)
    {
        HttpRequest request;

        // With no connection, a failed result and an empty string return at once, without the
        // loading screen.
        if(!ExceptionHandler.InternetAvailability(null))
        {
            request = new HttpRequest(visible: true, showException: true){ requestSuccess = false };
            return (request, "");
        }

        request = await new HttpRequest(url).GetStringAsync();

        return (request, request.requestResponseAsString);
    }

    private static string EncodeQueryValue(object value)
    {
        // Convert.ToString turns null into an empty string; "a b&c" is encoded as "a%20b%26c".
        return Uri.EscapeDataString(Convert.ToString(value) ?? "");
    }

    // Statics
    public static string GetOperatingSystem()
    {
        // Produces "<platform> <x64|x86> - <version string>", with the bitness taken from the
        // operating system rather than the process.
        string s = (Environment.Is64BitOperatingSystem) ? "x64" : "x86";
        return string.Format("{0} {1} - {2}", Environment.OSVersion.Platform, s, Environment.OSVersion.VersionString);
    }


    public static async Task PostErrorReport(ExceptionData data)
    {
        print("start");
        HttpClient client = new HttpClient();
        string url = QuaroLia.websiteUrl + "Request/ExceptionHandler.php";
        print(url);

        HttpContent content = new StringContent("e=" + "testSample");
        print(await (await client.PostAsync(url, content)).Content.ReadAsStringAsync());
        print("end");
    }
}
