/*
 * Copies an ExceptionData and the current account's name and id into public fields, which ToJson
 * serializes with JsonUtility and prefixes with "e=" to form a form field.
 */
using System;
using UnityEngine;

public class ErrorReport
{
    public string infotitle = "No title provided";
    public string infomessage = "No message provided";

    public string exceptionmessage = "No exception provided";
    public string exceptionstacktrace = "No stacktrace provided";

    public string username = "unspecified";
    public string id = "unspecified";
    public string date = "unspecified";

    public ErrorReport(ExceptionData e, AccountManager.Settings user)
    {
        this.infotitle = e.infoTitle;
        this.infomessage = e.infoMessage;

        this.exceptionmessage = e.exceptionMessage;
        this.exceptionstacktrace = e.exceptionStackTrace;

        this.username = user.userdata.username;
        this.id = user.identity.id;
        // Colons are swapped for underscores, so a local time like 14:05:09 becomes 14_05_09; the
        // rest follows the current culture's date format.
        this.date = DateTime.Now.ToString().Replace(':', '_');
    }

    public string ToJson()
    {
        return "e=" + JsonUtility.ToJson(this);
    }
}
