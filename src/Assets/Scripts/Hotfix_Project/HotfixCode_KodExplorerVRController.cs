/// <summary>
/// Shape of the login reply: a success flag and data string.
/// </summary>
public class selfKodResponse
{
    public bool code;
    public string  data;
}
