/*
 * One server error: its numeric ID (6 asks for a two-factor code) and its text code.
 */
public class Error
{
    public int ID { get; private set; }
    public string ErrorCode { get; private set; }

    public Error(Data d)
    {
        if (d == null) return;
        ID = d.Get<int>("id");
        ErrorCode = d.Get<string>("code");
    }

    public override string ToString() { return ErrorCode + "#" + ID; }
}
