/*
 * Builds one escaped "name=value" query pair from an enum name and a string.
 */
using UnityEngine;

public class ModifyUserRequestParameter
{
    public string name;
    public string value;
    public string parameter { get; private set; }

    public ModifyUserRequestParameter(WebManager.ModifyUserRequestParameterName _name, string _value)
    {
        this.name = _name.ToString();
        this.value = _value;
        
        // The marker is escaped too, so an empty os value yields "os=%25uninstantiated%25".
        if(this.value == null || this.value == "") this.value = "%uninstantiated%";

        this.parameter = this.name + "=" + System.Uri.EscapeDataString(this.value);
    }
}
