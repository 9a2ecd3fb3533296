/*
 * Serializable record of one link, holding the source and target block instance ids.
 */
using UnityEngine;

[System.Serializable]
public class ConnectionData
{
    public string FromActionId;   // Action01
    public string ToActionId;     // Action02

    public ConnectionData() {}
    
    public ConnectionData(string from, string to)
    {
        FromActionId = from;
        ToActionId = to;
    }
}
