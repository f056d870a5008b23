/*
 * Backs the credits screen. On start it fills a text field from a text file in the data folder,
 * turning the file's short custom tags into TextMeshPro rich-text tags. Its public methods are
 * button handlers that open web pages or Discord links through Process.Start. The QuaroLia class
 * holds those links as static strings: nested DiscordMinisterium covers developer profiles and a
 * channel link, and Website covers the homepage.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Diagnostics;
using System.IO;

public class CreditsManager : MonoBehaviour
{
	public TextMeshProUGUI txt_credits;

	private void Start ()
	{
		// Each short tag maps to a fixed set of rich-text tags, so "<title>Team</title>" becomes
		// "<b><smallcaps><size=50>Team</b></smallcaps></size>". If the file is missing,
		// ReadAllText throws and the text is never set.
		txt_credits.text = File.ReadAllText(Application.dataPath + "/Datenschutzerklärung.txt").Replace("<sm>", "<smallcaps>").Replace("</sm>", "</smallcaps>").Replace("<uc>", "<uppercase>").Replace("</uc>", "</uppercase>").Replace("<title>", "<b><smallcaps><size=50>").Replace("</title>", "</b></smallcaps></size>").Replace("<sub:>", "<b><cspace=-2><size=28>").Replace("</sub:>", "</b></cspace></size>");
	}

	public void OpenCreditsUnity ()
	{
		// Process.Start given a URL hands it to the system's default handler for that scheme; the
		// other Open methods work the same way.
		Process.Start("https://unity.com/");
	}

	public void OpenCreditsBlender ()
	{
		Process.Start("https://www.blender.org/");
	}

	public void OpenCreditsCanva ()
	{
		Process.Start("https://www.canva.com");
	}

	public void OpenCreditsDiscord ()
	{
		Process.Start("https://discord.com/");
	}

	public void OpenCreditsWebsite ()
	{
		QuaroLia.Website.OpenWebsite();
	}

	public void OpenLink (string url)
	{
		Process.Start(url);
	}

	/// <summary>
	/// The name is matched against Developer.username. An unknown name yields null, which
	/// OpenDeveloper does not accept.
	/// </summary>
	public void ContactDeveloper (string name)
	{
		QuaroLia.DiscordMinisterium.OpenDeveloper(QuaroLia.DiscordMinisterium.GetDeveloper(name));
	}

	public void ContactDiscordMinisterium ()
	{
		QuaroLia.DiscordMinisterium.OpenDiscordMinisterium();
	}

	public void JoinQuaroLia ()
	{
		QuaroLia.OpenInvitation();
	}
}

public class QuaroLia
{
	public static readonly string invitationLink = "https://discord.gg/INVITE_CODE";
	public static readonly string ServerLink = "discord://discord.com/channels/100000000000000001";
	public static readonly string websiteUrl = "https://homepage.example/";


	public static void OpenQuaroLia ()
	{
		Process.Start(ServerLink);
	}

	public static void OpenInvitation ()
	{
		Process.Start(invitationLink);
	}

	public class DiscordMinisterium
	{
		public static readonly string channelID = "discord://discord.com/channels/100000000000000001/100000000000000002/100000000000000003";
		public static readonly string userUrl = "discord://discord.com/users/";
		public static readonly Developer dev_ElviLix = new Developer(){
		username = "ElviLix",
		discriminator = "0001",
		id = "200000000000000001"
		};
		public static readonly Developer dev_DorvaVo = new Developer(){
		username = "DorvaVo",
		discriminator = "0002",
		id = "200000000000000002"
		};
		public static readonly Developer dev_Evmevan = new Developer(){
		username = "Evmevan",
		discriminator = "0003",
		id = "200000000000000003"
		};
		public static readonly Developer dev_BockWurst = new Developer(){
		username = "SampleDev",
		discriminator = "0004",
		id = "200000000000000004"
		};

		/// <summary>
		/// GetDeveloper and GetDeveloperById search this list in order, so for a duplicate username
		/// or id the earlier entry wins.
		/// </summary>
		public static List<Developer> developers = new List<Developer>(){
		dev_ElviLix,
		dev_DorvaVo,
		dev_Evmevan,
		dev_BockWurst,
		};

		public class Developer
		{
			public string username;
			public string discriminator;
			public string id;
		}

		/// <summary>
		/// Linear search for an exact, case-sensitive username match; returns null when nothing
		/// matches.
		/// </summary>
		public static Developer GetDeveloper (string name)
		{
			foreach (Developer dev in developers)
			{
				if (dev.username == name) return dev;
			}
			return null;
		}

		public static Developer GetDeveloperById (string id)
		{
			foreach (Developer dev in developers)
			{
				if (dev.id == id) return dev;
			}
			return null;
		}

		/// <summary>
		/// dev must not be null; the link is userUrl followed by the developer's id.
		/// </summary>
		public static void OpenDeveloper (Developer dev)
		{
			Process.Start(userUrl + dev.id);
		}

		public static void OpenDiscordMinisterium ()
		{
			Process.Start(channelID);
		}
	}

	public class Website
	{
		public static readonly string url = "https://website.example";

		/// <summary>
		/// args is appended unchanged, so OpenWebsite("/help") opens url followed by "/help"; the
		/// default opens url itself.
		/// </summary>
		public static void OpenWebsite (string args = "")
		{
			Process.Start(url + args);
		}
	}
}
