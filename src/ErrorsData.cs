/*
 * Wraps the "errors" array of a server reply: each entry becomes an Error. Errors and GetErrors()
 * hand out the same list.
 */
using System.Collections.Generic;

public class ErrorsData
{
    private readonly List<Error> errors = new List<Error>();

    public ErrorsData(List<object> raw)
    {
        if (raw == null) return;
        foreach (object entry in raw)
            errors.Add(new Error(new Data(entry)));
    }

    public List<Error> Errors { get { return errors; } }

    public List<Error> GetErrors() { return errors; }

    public bool HasErrors() { return errors.Count > 0; }
}
