/*
 * Routes errors to a shared error popup. Once started, it listens to Unity's log and turns every
 * Error or Exception entry into a popup and, outside the editor, a report sent through
 * DiscordWebhook. The popup objects are static fields that MainManager.Awake assigns before any
 * Start runs, and ShowPopUp, InternetAvailability and LoadingHandler write to them directly.
 * ExceptionData carries the texts that are shown and reported, and ExceptionHandledData pairs a
 * failure flag with arbitrary results.
 */
using System;
using System.Net.NetworkInformation;
using UnityEngine;
using TMPro;

public class ExceptionHandler : MonoBehaviour
{
	public static GameObject errorScreen;

	public static TextMeshProUGUI txt_infoTitle, txt_infoMessage, txt_exceptionMessage;

	private void Start ()
	{
		errorScreen.SetActive(false);
		// ThrowLogError calls Debug.LogError, so its entries also come back through this listener.
		Application.logMessageReceived += _onLogMessageReceived;
	}

	private void _onLogMessageReceived (string condition, string stackTrace, LogType type)
	{
		if (type == LogType.Error || type == LogType.Exception)
		{
			ExceptionData exceptionData = new ExceptionData();
			exceptionData.exceptionMessage = condition;

			exceptionData.infoTitle = LanguageManager.SetText("Ein unbekannter Fehler ist aufgetreten", "An unknown error occured");
			exceptionData.infoMessage = LanguageManager.SetText("Falls der Fehler weiterhin bestehen sollte, kontaktiere die Entwickler und melde das Problem.", "If the error persists, contact die developers and report the error.");
			exceptionData.exceptionStackTrace = stackTrace;
			ShowErrorScreen(exceptionData);
		}
	}

	public static void ShowErrorScreen (ExceptionData e)
	{
		// A null title or message falls back to a generic text, and null details show as an empty
		// string. ExceptionData's own placeholders are not null, so these fallbacks apply only to
		// fields set to null explicitly.
		ShowPopUp(e.infoTitle == null ? LanguageManager.SetText("Ein Fehler ist aufgretreten", "An Error occured") : e.infoTitle, e.infoMessage == null ? LanguageManager.SetText("Etwas ist schiefgelaufen... Versuch es später erneut!", "Something went wrong... Try again later!") : e.infoMessage, e.exceptionMessage == null ? string.Empty : "Details: " + e.exceptionMessage);
		if (Application.isEditor) return;
		DiscordWebhook.SendErrorReport(e);
	}

	public static void ThrowLogError (ExceptionData e)
	{
		Debug.Log(e.infoTitle + " | " + e.exceptionMessage);
		// _onLogMessageReceived receives this entry and opens the generic popup before any popup
		// the caller shows afterwards.
		Debug.LogError(e.exceptionMessage + " | " + e.exceptionStackTrace);
	}

	public static void ShowPopUp (string title, string message = "", string details = "")
	{
		txt_infoTitle.text = title;
		// In stored strings "/n" marks a line break; details are shown unchanged.
		txt_infoMessage.text = message.Replace("/n", "\n");
		txt_exceptionMessage.text = details;
		errorScreen.SetActive(true);
	}

	/// <summary>
	/// Check if the internet is available or not
	/// </summary>
	/// <param name="action">Function that will be called when the internet is not available</param>
	/// <returns>Returns true when internet is available</returns>
	public static bool InternetAvailability (Action action = null)
	{
		// Both checks must report a connection. No request is sent; only the local network state
		// is read.
		if (NetworkInterface.GetIsNetworkAvailable() && Application.internetReachability != NetworkReachability.NotReachable)
		{
			return true;
		} else
		{
			ShowPopUp(LanguageManager.SetText("Verbindung fehlgeschlagen", "Connection failed"), LanguageManager.SetText("Du musst für diese Aktion mit dem Internet verbunden sein.", "You need to be establish a connection to the internet for this action"));
			// The optional action runs only on failure, after the popup has been shown.
			if (action != null) action();
			return false;
		}
	}

}
public class LoadingHandler
{
	public static GameObject loadingScreen;

	public static void ShowScreen (bool active = true)
	{
		loadingScreen.SetActive(active);
	}
}

public class ExceptionData
{
	public string infoTitle = "_No Title provided_";
	public string infoMessage = "_No Description provided_";
	public string exceptionMessage = "_No Message provided_";
	public string exceptionStackTrace = "_No Stacktrace provided_";

	/// <summary>
	/// Only non-null arguments replace the placeholders. An object initializer used with this
	/// constructor runs afterwards and can overwrite any field.
	/// </summary>
	public ExceptionData (string title = null, string message = null, Exception e = null)
	{
		if (title != null) infoTitle = title;
		if (message != null) infoMessage = message;
		if (e != null)
		{
			exceptionMessage = e.Message;
			exceptionStackTrace = e.StackTrace;
		}
	}
}
public class ExceptionHandledData
{
	public bool exceptionOccured = false;
	public object[] args = new object[0];

	/// <summary>
	/// With no extra arguments, args is an empty array.
	/// </summary>
	public ExceptionHandledData (bool exceptionOccurred = false, params object[] args)
	{
		exceptionOccured = exceptionOccurred;
		this.args = args;
	}
}
