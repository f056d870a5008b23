/// <summary>
/// Plain holder for an error's title, message, file, line and function.
/// </summary>
public class RequestExceptionData
{
    public string errortitle;
    public string errormessage;
    public string file;
    public string line;
    public string function;
}
