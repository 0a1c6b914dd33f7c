/*
 * Stores a list of abilities and export notes as a Unity ScriptableObject asset.
 */
using System.Collections.Generic;
using UnityEngine;

public class ABC_ExportedAbilities : ScriptableObject {

    //Export Information 
    public string exportDescription;
    public bool showHelpInformation = true;
    /// <summary>
    /// Defaults to the local time and OS user name when the object is constructed.
    /// </summary>
    public string creationDate = System.DateTime.Now.ToString();
    public string createdBy = System.Environment.UserName;

    public List<ABC_Ability> ExportedAbilities = new List<ABC_Ability>();

}
