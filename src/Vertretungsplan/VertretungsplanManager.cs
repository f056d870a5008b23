/*
 * Downloads one day's substitution plan as XML from the school's CMS, parses it and fills a scroll
 * view with rows built from prefab templates. LoadVertretungsplan hides the main menu and calls
 * SetVertretungsPlan. That method checks connectivity, swaps in a fresh layout group, picks the
 * day code and saves the file. It then loads and deletes the file and walks the kopf, haupt and
 * fuss sections for the title, the change rows and the extra notes. The static
 * vertretungsplanIsLoaded flag lets later calls skip the download unless a reload is requested.
 */
using System.Net;
using System.Net.NetworkInformation;
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using System.IO;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UnityEngine.UI;
using System.Threading.Tasks;

public class VertretungsplanManager : MonoBehaviour
{

    /// <summary>
    /// morgen stands for the day after today. Each other name gives its day code from its first two
    /// letters, so dienstag becomes "Di".
    /// </summary>
    public enum Wochentage { morgen = 0, montag = 1, dienstag = 2, mittwoch = 3, donnerstag = 4, freitag = 5};

    //Attributes

    //GameObjects
    public GameObject MainMenuScreen;
    public GameObject VertretungsplanScreen;
    public GameObject field_Änderungen;
    public TextMeshProUGUI txt_VetretungsplanSpecification;
    public TextMeshProUGUI txt_vertretungsplan_subtitle;
    public TextMeshProUGUI txt_vertretungsplan_informationen;
    public TextMeshProUGUI txt_vertretungsplan_keineänderungen;
    public GameObject connectionErrorScreen;
    public GameObject txt_loading;
    public GameObject vertretungsplanScreen;
    public VerticalLayoutGroup scrollviewLayoutGroupPrefab_vertretungsplan;
    public ScrollRect ScrollView_Vertretungsplan;

    //System
    public static bool vertretungsplanIsLoaded = false;

    //Methods
    public async void LoadVertretungsplan(bool isReload)
    {
        LoadingHandler.ShowScreen(true);

        //startet, wenn startet auf  vertrtetungsplan anzeigen gedrückt wird
        MainMenuScreen.SetActive(false);

        // When the full version is requested, the class filter is "", which matches every row;
        // otherwise only rows naming the user's class are shown.
        if (isReload || !vertretungsplanIsLoaded)
        {
            await SetVertretungsPlan(Wochentage.morgen, AccountManager.settings.vertretungsplan.fullVersion ? "" : AccountManager.settings.userdata.klasse);
        }

        LoadingHandler.ShowScreen(false);
    }

    public void OpenVertretungsplanInWeb()
    {
        OpenVertretungsplanInWebMethod();
    }

    public async Task SetVertretungsPlan(Wochentage wochentag = Wochentage.morgen, string requestedKlasse = "")
    {
        // Awaiting the delay returns control to the caller before the blocking download below
        // runs.
        await Task.Delay(1);

        //Check internet
        bool internetAvailable = ExceptionHandler.InternetAvailability(new Action(() =>
        {
            LoadingHandler.ShowScreen(false);
            return;
        }));
        // The callback hides the loading screen; returning here leaves the previous content and
        // the loaded flag untouched.
        if (!internetAvailable) return;


        // add new layoutGroup
        if (ScrollView_Vertretungsplan.GetComponentInChildren<VerticalLayoutGroup>() != null) Destroy(ScrollView_Vertretungsplan.GetComponentInChildren<VerticalLayoutGroup>().gameObject);
        GameObject content = Instantiate(scrollviewLayoutGroupPrefab_vertretungsplan.gameObject, ScrollView_Vertretungsplan.transform);
        ScrollView_Vertretungsplan.content = content.GetComponent<RectTransform>();


        string tag = null;
        Dictionary<string, string> dictWochentage_DateTime = new Dictionary<string, string>() { { "Mon", "Mo" }, { "Tue", "Di" }, { "Wed", "Mi" }, { "Thu", "Do" }, { "Fri", "Fr" }, { "Sat", "Sa" }, { "Sun", "So" } };

        // mittwoch gives "M" plus "i", that is "Mi". For morgen, tomorrow's English day name is
        // cut to three letters, so Thursday becomes "Thu" and maps to "Do".
        if (wochentag != Wochentage.morgen) tag = char.ToUpper(wochentag.ToString()[0]) + wochentag.ToString().Substring(1, 1);
        else tag = dictWochentage_DateTime[DateTime.Today.AddDays(1).DayOfWeek.ToString().Remove(3)];

        // Weekend files are never requested: asking for morgen on a Friday gives "Sa", which
        // becomes "Mo".
        if (tag == "Sa" || tag == "So") tag = "Mo";

        string urlVertretung = "https://cms.sachsen.schule/fileadmin/_special/gruppen/837/Vertretungsplan/p" + tag + ".xml";
        // The download lands in this temporary file, which is deleted right after parsing loads
        // it.
        string saveFile = Path.Combine(Application.dataPath, "Vertretungsplan.xml");

        //Load file and check for connection
        using (var client = new WebClient())
        {
            try
            {
                // DownloadFile blocks until it is done and throws on any network or HTTP failure.
                client.DownloadFile(urlVertretung, saveFile);
                this.connectionErrorScreen.SetActive(false);
                this.txt_loading.SetActive(false);
            }
            catch (Exception e)
            {
                LoadingHandler.ShowScreen(false);

                ExceptionHandler.ShowErrorScreen(new ExceptionData(title: LanguageManager.SetText("Verbindung fehlgeschlagen", "Connecting failed"), message: LanguageManager.SetText("Überprüfe deine Internetverbindung und versuche es nochmal", "Check your internet connection and try again"), e: e));
                // Returning here keeps vertretungsplanIsLoaded unchanged, so the next
                // LoadVertretungsplan call tries again.
                return;
            }
        }


        string forKlasse = "";
        string klasse = "";
        string stunde = "";
        string fach = "";
        string lehrer = "";
        string raum = "";
        string info = "";

        // Counts the change rows shown. It decides whether the "Änderungen" heading is added
        // before the first row and whether the no-changes text appears.
        int i = 0;


        XmlDocument doc = new XmlDocument();
        // A null resolver stops the parser from fetching external DTDs or entities that the file
        // refers to.
        doc.XmlResolver = null;
        doc.Load(saveFile);
        XmlElement root = doc.DocumentElement;
        File.Delete(saveFile);

        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.Name == "kopf")
            {
                foreach (XmlNode kopf_sub in node.ChildNodes)
                {
                    if (kopf_sub.Name == "titel")
                    {
                        // With a class filter, the title reads for example "7a - <plan title>".
                        if (requestedKlasse == "")
                            txt_VetretungsplanSpecification.text = kopf_sub.InnerText;
                        else
                            txt_VetretungsplanSpecification.text = requestedKlasse + " - " + kopf_sub.InnerText;
                    }
                }
            }

            if (node.Name == "haupt")
            {

                foreach (XmlNode aenderungen in node.ChildNodes)
                {
                    // The first column is matched as a substring: a filter of "7a" accepts a row
                    // reading "7a, 7b", and "" accepts all rows.
                    if (aenderungen.ChildNodes.Item(0).InnerText.Contains(requestedKlasse))
                    {
                        if (i == 0)
                        {
                            TextMeshProUGUI newTxt = Instantiate<TextMeshProUGUI>(txt_vertretungsplan_subtitle, content.transform);
                            newTxt.text = "Änderungen";
                            newTxt.color = AppearanceManager.SetColor(Color.black, Color.white);
                        }
                        // Columns are read by position, so every row needs at least six children
                        // in the order class, lesson, subject, teacher, room, info.
                        klasse = aenderungen.ChildNodes.Item(0).InnerText;
                        stunde = aenderungen.ChildNodes.Item(1).InnerText;
                        fach = aenderungen.ChildNodes.Item(2).InnerText;
                        lehrer = aenderungen.ChildNodes.Item(3).InnerText;
                        raum = aenderungen.ChildNodes.Item(4).InnerText;
                        info = aenderungen.ChildNodes.Item(5).InnerText;

                        // Empty cells show a dash placeholder; an empty info cell is left blank.
                        if (stunde.Length == 0) stunde = "----";
                        if (fach.Length == 0) fach = "----";
                        if (lehrer.Length == 0) lehrer = "----";
                        if (raum.Length == 0) raum = "----";


                        GameObject newField = Instantiate(field_Änderungen, content.transform, false);
                        TMP_Text[] textfields = newField.GetComponentsInChildren<TMP_Text>();

                        // Each text in the template is filled by matching its lowercased object
                        // name, so a child named "Txt_Raum" gets the room; a name that matches
                        // none keeps its template text.
                        foreach (TMP_Text text in textfields)
                        {
                            if (text.gameObject.name.ToLower().Contains("klasse")) text.text = klasse;
                            if (text.gameObject.name.ToLower().Contains("stunde")) text.text = stunde;
                            if (text.gameObject.name.ToLower().Contains("fach")) text.text = fach;
                            if (text.gameObject.name.ToLower().Contains("lehrer")) text.text = lehrer;
                            if (text.gameObject.name.ToLower().Contains("raum")) text.text = raum;
                            if (text.gameObject.name.ToLower().Contains("info")) text.text = info;

                            text.color = AppearanceManager.SetColor(Color.black, Color.white);
                        }
                        i++;
                    }
                }
                // Runs after all rows of this haupt section; when nothing matched, the no-changes
                // template is added to the list.
                if (i == 0)
                {
                    TextMeshProUGUI newTxt = Instantiate<TextMeshProUGUI>(txt_vertretungsplan_keineänderungen, content.transform);


                    newTxt.color = AppearanceManager.SetColor(Color.black, Color.white);
                }
            }

            // Reset for every root child, so only a fuss section fills it, one line per child.
            string infotext = string.Empty;
            if (node.Name == "fuss")
            {
                foreach (XmlNode fuss_sub in node.ChildNodes)
                {
                    infotext += fuss_sub.InnerText + "\n";
                }

                // Children with empty text still add a newline, which makes the string non-empty
                // and shows the block.
                if (infotext != string.Empty)
                {
                    TextMeshProUGUI newTxt = Instantiate<TextMeshProUGUI>(txt_vertretungsplan_subtitle, content.transform);
                    newTxt.text = "Zusätzliche Informationen";
                    newTxt.color = AppearanceManager.SetColor(Color.black, Color.white);

                    TextMeshProUGUI newTxt2 = Instantiate<TextMeshProUGUI>(txt_vertretungsplan_informationen, content.transform);
                    newTxt2.text = infotext;
                    newTxt2.color = AppearanceManager.SetColor(Color.black, Color.white);
                }
            } 
        }


        if (forKlasse.Length == 0) 
            txt_vertretungsplan_keineänderungen.enabled = true;
        else
            txt_vertretungsplan_keineänderungen.enabled = false;


        LoadingHandler.ShowScreen(false);

        // Set only after the whole document has been built into the view.
        vertretungsplanIsLoaded = true;
    }

    public void OpenVertretungsplanInWebMethod(Wochentage wochentag = Wochentage.morgen)
    {
        string tag = null;
        Dictionary<string, string> dictWochentage_DateTime = new Dictionary<string, string>() { { "Mon", "Mo" }, { "Tue", "Di" }, { "Wed", "Mi" }, { "Thu", "Do" }, { "Fri", "Fr" }, { "Sat", "Sa" }, { "Sun", "So" } };

        if (wochentag != Wochentage.morgen)
            tag = char.ToUpper(wochentag.ToString()[0]) + wochentag.ToString().Substring(1, 1);
        else
            tag = dictWochentage_DateTime[DateTime.Today.AddDays(1).DayOfWeek.ToString().Remove(3)];
        // Uses the same day-code rules as SetVertretungsPlan, so for the same day both point to
        // the same file.
        if (tag == "Sa" || tag == "So") tag = "Mo";

        string urlVertretung = "https://cms.sachsen.schule/fileadmin/_special/gruppen/837/Vertretungsplan/p" + tag + ".xml";
        // Process.Start with a URL hands it to the system's default handler, usually the web
        // browser.
        Process.Start(urlVertretung);

    }
}
