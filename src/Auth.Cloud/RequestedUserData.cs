/*
 * Public fields that WebManager.GetUserRequest fills from a JSON response segment.
 */
using System.Net.Http;
using UnityEngine;

public class RequestedUserData
{
    public string username;
    public int permission;
    public string signedup;
    public string lastonline;
    public string os;
}
