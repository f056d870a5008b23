/*
 * Backs a settings screen. Each change is written into AccountManager.settings and saved per
 * section with AccountManager.Settings.Save, and username and permission changes are also sent
 * through WebManager.ModifyUserRequest. SetUpSettingsScreen fills inputs, labels and toggles from
 * the stored values. Picking a permission level only records it in tempSelectedPermissions.
 * SavePermissionsState commits it, and raising the level needs a password whose SHA-256 matches a
 * string fetched from the web. A coroutine held in waitForEnter lets the Return key trigger that
 * save.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections;
using UnityEngine;
using TMPro;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using UnityEngine.UI;

public class SettingsManager : MonoBehaviour
{
    /// <summary>
    /// Pages of the screen, selected by index in OpenSubScreen; index 3 arms the Return-key save.
    /// </summary>
    public GameObject[] subScreens;
    public TextMeshProUGUI txt_maxDays, txt_maxEvents, txt_refreshTimespan;
    public TMP_InputField IF_Username, IF_Password, IF_Klasse;
    public TextMeshProUGUI IF_Username_Placeholder, IF_Klasse_Placeholder,txt_Error, txt_Success, txt_username_description, txt_permissions_description, txt_permissions_password_description, txt_permissions_basic, txt_permissions_school, txt_permissions_class;
    public Button bt_light, bt_dark, bt_deutsch, bt_english;
    public Image Image_btSavePerms;
    public Toggle[] toggles_permission, toggles_appearance, toggles_language;
    public Toggle toggle_advancedInformation;
    public GameObject ConfirmSubScreen;
    public Color colorSelected;
    /// <summary>
    /// Level picked with the toggles but not yet committed; SavePermissionsState compares it with
    /// the stored level.
    /// </summary>
    private AccountManager.PermissionState tempSelectedPermissions;
    /// <summary>
    /// Handle of the running WaitForEnter coroutine, kept so it can be stopped before another one
    /// starts.
    /// </summary>
    private IEnumerator waitForEnter;

    [Header("Advanced")] public TMP_InputField txt_Id, txt_SignedUp, txt_Version, txt_Connection, txt_OS;

    /// <summary>
    /// Activates only the page at index and hides the rest, so an index outside the array hides
    /// every page. Any pending Return watcher is stopped, and a new one starts only for index 3.
    /// </summary>
    public void OpenSubScreen(int index)
    {
        for (int i = 0; i < subScreens.Length; i++)
        {
            if (i == index)
            {
                subScreens[i].SetActive(true);
                continue;
            }
            subScreens[i].SetActive(false);
        }

        if (waitForEnter != null) StopCoroutine(waitForEnter);
        if (index == 3)
        {
            StartCoroutine(waitForEnter = WaitForEnter());
        }
    }
    async void Start()
    {
        // Advanced details are filled once at startup, and only when
        // AccountManager.Settings.Exist() is true.
        SetAdvancedInformation(AccountManager.Settings.Exist());
    }
    public async void SetAdvancedInformation(bool set)
    {
        if (!set) return;
        // Awaiting the delay returns control to the caller first, so the field updates below run
        // in the continuation.
        await Task.Delay(1);
        this.txt_Id.text = AccountManager.settings.identity.id;
        string bits = Environment.Is64BitOperatingSystem ? "x64" : "x86";
        this.txt_OS.text = $"{Environment.OSVersion.Platform} {bits}\n{Environment.OSVersion.VersionString}\n{Application.platform}";
        this.txt_SignedUp.text = AccountManager.settings.identity.signedUp;
        this.txt_Version.text = $"v{Application.version}";
        PingReply ping = null;
        // Ping.Send waits for a reply or a timeout; a PingException leaves ping null, which is
        // shown as "not established".
        try
        {
            ping = new Ping().Send("server.example");
        }
        catch (PingException)
        {
        }
        string conn = ping != null && ping.Status == IPStatus.Success ? $"{ping.RoundtripTime.ToString()}ms" : "not established";
        // Round-trip bands are under 20 ms Low, under 100 Stable, under 200 High, and otherwise
        // Unstable. For example, a 45 ms reply shows "45ms" with "Stable" on the next line.
        if(ping != null && ping.Status == IPStatus.Success)
        {
            if(ping.RoundtripTime < 20)
            {
                conn += "\nLow";
            }
            else if (ping.RoundtripTime < 100)
            {
                conn += "\nStable";
            }
            else if (ping.RoundtripTime < 200)
            {
                conn += "\nHigh";
            }
            else
            {
                conn += "\nUnstable";
            }
        }
        this.txt_Connection.text = conn;
    }
    /// <summary>
    /// Rebuilds the screen from the stored settings: page 0 opens, the confirm page and messages
    /// are cleared, and inputs, labels and toggles take the saved values.
    /// </summary>
    public void SetUpSettingsScreen()
    {
        OpenSubScreen(0);
        AccountManager.Settings settings = AccountManager.settings;

        ConfirmSubScreen.SetActive(false);

        txt_Error.text = string.Empty;
        txt_Success.text = string.Empty;

        // Only the label for the stored level is coloured here; the other two keep their current
        // colour.
        if (settings.userdata.permissionState == AccountManager.PermissionState.basic)
        {
            txt_permissions_basic.color = colorSelected;
        }
        if (settings.userdata.permissionState == AccountManager.PermissionState.school)
        {
            txt_permissions_school.color = colorSelected;
        }
        if (settings.userdata.permissionState == AccountManager.PermissionState.klasse)
        {
            txt_permissions_class.color = colorSelected;
        }

        SetUsername(settings.userdata.username);
        SetKlasse(settings.userdata.klasse);
        // The enum value is used as an index into the toggle array, so array order must follow
        // enum order. The toggle is turned on first because each setter returns early while its
        // toggle is off.
        toggles_permission[(int)settings.userdata.permissionState].isOn = true;
        SetPermissionsState((int)settings.userdata.permissionState);

        print((int)settings.userdata.appearance);
        toggles_appearance[(int)settings.userdata.appearance].isOn = true;
        // SetAppearanceMode and SetLanguage also save userdata again with the unchanged value.
        SetAppearanceMode((int)settings.userdata.appearance);

        toggles_language[(int)settings.userdata.language].isOn = true;
        SetLanguage((int)settings.userdata.language);

        toggle_advancedInformation.isOn = false;
    }
    /// <summary>
    /// Shows a stored name as the input placeholder; an empty name switches the hint to the
    /// too-short message and the placeholder to a generic label.
    /// </summary>
    public void SetUsername(string username)
    {
        if(username.Length > 0)
        {
            IF_Username_Placeholder.text = username;
            txt_username_description.text = LanguageManager.SetText("Das ist dein Name, mit dem wir dich ansprechen", "This will be the name we call you with. Be creative!");
        }
        else
        {
            txt_username_description.text = LanguageManager.SetText("Benutzername zu kurz", "Username too short");
            IF_Username_Placeholder.text = LanguageManager.SetText("Benutzername", "Username");
        }
    }
    /// <summary>
    /// An empty name only updates the hint. Otherwise the input is cleared so the placeholder shows
    /// the new name, userdata is saved locally, and the change is then sent to the server.
    /// </summary>
    public async void SaveUsername(string username)
    {
        if(username.Length < 1)
        {
            txt_username_description.text = LanguageManager.SetText("Benutzername zu kurz", "Username too short");
            return;
        }
        IF_Username.text = string.Empty;
        IF_Username_Placeholder.text = username;
        txt_username_description.text = LanguageManager.SetText("Das ist dein Name, mit dem wir dich ansprechen", "This will be the name we call you with. Be creative!");
        AccountManager.settings.userdata.username = username;
        AccountManager.Settings.Save(AccountManager.Settings.Type.userdata);
        await WebManager.ModifyUserRequest(true, true, new ModifyUserRequestParameter(WebManager.ModifyUserRequestParameterName.username, username));
    }
    public void SetKlasse(string klasse)
    {
        if(klasse.Length > 0)
        {
            IF_Klasse_Placeholder.text = klasse;
        }
        else
        {
            IF_Klasse_Placeholder.text = LanguageManager.SetText("Deine Klasse", "Your Class");
        }
    }
    /// <summary>
    /// Stores the class locally only and sends no server request;
    /// VertretungsplanManager.vertretungsplanIsLoaded is set to false along with the change.
    /// </summary>
    public void SaveKlasse(string klasse)
    {
        IF_Klasse.text = string.Empty;
        IF_Klasse_Placeholder.text = klasse;
        VertretungsplanManager.vertretungsplanIsLoaded = false;
        AccountManager.settings.userdata.klasse = klasse;
        AccountManager.Settings.Save(AccountManager.Settings.Type.userdata);
    }
    public void SetAppearanceMode(int appearance)
    {
        // Returns unless the toggle at this index is on, so only a selected toggle writes its
        // index, cast to AppearanceMode, into userdata.
        if (!toggles_appearance[appearance].isOn) return;
        AccountManager.settings.userdata.appearance = (AccountManager.AppearanceMode)appearance;
        AccountManager.Settings.Save(AccountManager.Settings.Type.userdata);
    }
    public void SetLanguage(int language)
    {
        if (!toggles_language[language].isOn) return;
        // Without loaded settings there is nothing to write to, so the call is ignored.
        if (AccountManager.settings == null) return;
        AccountManager.settings.userdata.language = (AccountManager.Languages)language;
        AccountManager.Settings.Save(AccountManager.Settings.Type.userdata);

    }
    /// <summary>
    /// Gets 0 for basic, 1 for school and 2 for klasse. Records the choice, resets the button
    /// colour, password, error and success display, and updates the descriptions; basic leaves the
    /// password description unchanged.
    /// </summary>
    public void SetPermissionsState(int permissions)
    {
        if (!toggles_permission[permissions].isOn) return;
        // AppearanceManager.SetColor picks between black and white, and the button's current alpha
        // is kept.
        Image_btSavePerms.color = AppearanceManager.SetColor(new Color(0,0,0,Image_btSavePerms.color.a),new Color(1,1,1, Image_btSavePerms.color.a));
        IF_Password.text = string.Empty;
        txt_Error.text = string.Empty;
        txt_Success.enabled = false;
        
        toggles_permission[permissions].isOn = true;
        if (permissions == 0)
        {
            txt_permissions_description.text = LanguageManager.SetText("Zugriff auf allgemeine Funktionen der App", "Access to general features of SchoolApp");
            tempSelectedPermissions = AccountManager.PermissionState.basic;
        }
        else if(permissions == 1)
        {
            txt_permissions_description.text = LanguageManager.SetText("Zugriff auf den Vertretungsplan", "Access to the Vertretungsplan");
            txt_permissions_password_description.text = LanguageManager.SetText("Das normale Vertretungsplan - Passwort", "The normal password of the Vertretungsplan");
            tempSelectedPermissions = AccountManager.PermissionState.school;
        }
        else if (permissions == 2)
        {
            txt_permissions_description.text = LanguageManager.SetText("Zugriff auf den SchulKalender", "Access to the SchoolCalendar");
            txt_permissions_password_description.text = LanguageManager.SetText("Das klasseninterne Passwort", "The class intern password");
            tempSelectedPermissions = AccountManager.PermissionState.klasse;
        }

        // The password field shows only when the choice is above the stored level. With school (1)
        // stored, choosing klasse (2) shows it, while choosing school or basic hides it.
        IF_Password.gameObject.SetActive(permissions > 0);
        if (permissions <= (int)AccountManager.settings.userdata.permissionState)
        {
            IF_Password.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// A higher level needs the typed password's SHA-256 to equal the fetched string; a mismatch
    /// shows an error, turns the button red and stores nothing. Lowering or keeping the level skips
    /// the check. Green and the success text appear only on an actual change; the level is then
    /// saved and sent as its integer.
    /// </summary>
    public async void SavePermissionsState()
    {
        // Restarting the watcher here lets Return retry after a wrong password.
        if (waitForEnter != null) StopCoroutine(waitForEnter);
        StartCoroutine(waitForEnter = WaitForEnter());
        txt_Error.text = string.Empty;
        txt_Success.enabled = false;
        if (tempSelectedPermissions > AccountManager.settings.userdata.permissionState)
        {
            string response = string.Empty;
            if (tempSelectedPermissions == AccountManager.PermissionState.school)
            {
                // Item2 of the fetched result serves as the expected hash.
                response = (await WebManager.GetString(Password.UrlVertretungsplan)).Item2;
            }
            else if(tempSelectedPermissions == AccountManager.PermissionState.klasse)
            {
                response = (await WebManager.GetString(Password.UrlSchoolCalendar)).Item2;
            }
            if (Password.EncodeSha256(IF_Password.text) != response)
            {
                txt_Error.text = LanguageManager.SetText("Falsches Passwort", "Wrong password");
                Image_btSavePerms.color = new Color(1, 0, 0, Image_btSavePerms.color.a);
                return;
            }
        }
        if (tempSelectedPermissions != AccountManager.settings.userdata.permissionState)
        {
            Image_btSavePerms.color = new Color(0, 1, 0, Image_btSavePerms.color.a);
            txt_Success.enabled = true;
        }
        // All three labels go back to the theme colour first, so only the chosen level stays
        // highlighted.
        txt_permissions_basic.color = AppearanceManager.SetColor(Color.black, Color.white);
        txt_permissions_school.color = AppearanceManager.SetColor(Color.black, Color.white);
        txt_permissions_class.color = AppearanceManager.SetColor(Color.black, Color.white);
        if (tempSelectedPermissions == AccountManager.PermissionState.basic)
        {
            txt_permissions_basic.color = colorSelected;
        }
        else if (tempSelectedPermissions == AccountManager.PermissionState.school)
        {
            txt_permissions_school.color = colorSelected;
        }
        else if (tempSelectedPermissions == AccountManager.PermissionState.klasse)
        {
            txt_permissions_class.color = colorSelected;
        }

        IF_Password.text = string.Empty;
        AccountManager.settings.userdata.permissionState = tempSelectedPermissions;
        AccountManager.Settings.Save(AccountManager.Settings.Type.userdata);
        await WebManager.ModifyUserRequest(true, true, new ModifyUserRequestParameter(WebManager.ModifyUserRequestParameterName.permission, ((int)tempSelectedPermissions).ToString()));
    }
    /// <summary>
    /// Enabling creates a shortcut named after Application.productName in the user's Startup folder
    /// through Windows Script Host, and only when none exists yet. Disabling deletes that shortcut
    /// if present. The setting is saved in either case.
    /// </summary>
    public void SaveAutostart(bool autostart)
    {
        if (autostart && !File.Exists(string.Format("{0}\\{1}.lnk", Environment.GetFolderPath(Environment.SpecialFolder.Startup), Application.productName)))
        {
            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
            IWshRuntimeLibrary.IWshShortcut sc = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "\\" + Application.productName + ".lnk");
            // The exe path replaces the data folder name in Application.dataPath with productName
            // plus ".exe"; the working directory is dataPath cut at its last "/".
            sc.TargetPath = Application.dataPath.Replace("SchoolApp_Data", Application.productName + ".exe");
            sc.Description = "Automatically launches SchoolApp when you start your computer to save you some clicks";
            sc.IconLocation = Path.Combine(Application.dataPath, "ApplicationLogo.png");
            sc.WorkingDirectory = Application.dataPath.Remove(Application.dataPath.LastIndexOf("/"));
            sc.WindowStyle = 0;
            sc.Save();
        }
        else if(!autostart && File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), Application.productName + ".lnk")))
        {
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), Application.productName + ".lnk"));
        }
        AccountManager.settings.userdata.autoStart = autostart;
        AccountManager.Settings.Save(AccountManager.Settings.Type.userdata);
    }
    public void SaveShowYesterday(bool showYesterday)
    {
        AccountManager.settings.schoolCalendar.showYesterday = showYesterday;
        AccountManager.Settings.Save(AccountManager.Settings.Type.schoolcalendar);
    }
    public void SaveShowToday(bool showToday)
    {
        AccountManager.settings.schoolCalendar.showToday = showToday;
        AccountManager.Settings.Save(AccountManager.Settings.Type.schoolcalendar);
    }
    public void SaveCompactMode(bool compactMode)
    {
        AccountManager.settings.schoolCalendar.compactMode = compactMode;
        AccountManager.Settings.Save(AccountManager.Settings.Type.schoolcalendar);
    }
    /// <summary>
    /// Slider callback: the raw float is displayed and the i field of a Result built from it is
    /// stored; the next two methods follow the same pattern.
    /// </summary>
    public void SaveMaxDays(float maxdays)
    {
        txt_maxDays.text = maxdays.ToString();
        AccountManager.settings.schoolCalendar.maxDays = new Result(maxdays, true).i;
        AccountManager.Settings.Save(AccountManager.Settings.Type.schoolcalendar);
    }
    public void SaveMaxEvents(float maxevents)
    {
        txt_maxEvents.text = maxevents.ToString();
        AccountManager.settings.schoolCalendar.maxEvents = new Result(maxevents, true).i;
        AccountManager.Settings.Save(AccountManager.Settings.Type.schoolcalendar);
    }
    public void SaveRefreshTime(float time)
    {
        txt_refreshTimespan.text = time.ToString();
        AccountManager.settings.schoolCalendar.calendarRefreshTimeSpan = new Result(time, true).i;
        AccountManager.Settings.Save(AccountManager.Settings.Type.schoolcalendar);
    }
    public void SaveFullVersion(bool fullVersion)
    {
        AccountManager.settings.vertretungsplan.fullVersion = fullVersion;
        AccountManager.Settings.Save(AccountManager.Settings.Type.vertretungsplan);
    }
    /// <summary>
    /// Full screen uses 1920x1080 and windowed mode uses 960x540, half of each dimension.
    /// </summary>
    public void SaveFullScreen(bool fullscreen)
    {
        if (fullscreen)
        {
            Screen.SetResolution(1920, 1080, fullscreen);
        }
        else
        {
            Screen.SetResolution(960, 540, fullscreen);
        }
        AccountManager.settings.userdata.fullScreen = fullscreen;
        AccountManager.Settings.Save(AccountManager.Settings.Type.userdata);
    }
    /// <summary>
    /// Waits for Return and then saves; because SavePermissionsState starts this coroutine again,
    /// Enter keeps working for later attempts.
    /// </summary>
    private IEnumerator WaitForEnter()
    {
        yield return new WaitUntil(() => { return Input.GetKeyDown(KeyCode.Return);});
        SavePermissionsState();
    }
}
