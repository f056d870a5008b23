/*
 * Hashes a string's UTF-8 bytes with SHA-256 and returns the digest as lowercase hex.
 */
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class Password
{ 
    //Variables
    public static readonly string UrlVertretungsplan = "https://schoolapp.example/Assets/Passwords/vertretungsplan.txt";
    public static readonly string UrlSchoolCalendar = "https://schoolapp.example/Assets/Passwords/schoolcalendar.txt";


    //Methods
    public static string EncodeSha256(string str) 
    {
        SHA256Managed hashString = new SHA256Managed();

        byte[] hashValue = hashString.ComputeHash(Encoding.UTF8.GetBytes(str));
        
        StringBuilder sb = new StringBuilder();


        // "x2" writes two digits per byte, so 10 becomes "0a" and the 32-byte digest always
        // becomes 64 characters.
        foreach (byte b in hashValue)
        {
            sb.Append(b.ToString("x2"));
        }

        return sb.ToString();
    }
}
