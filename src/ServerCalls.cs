/*
 * Sends one named server call for the game's handlers and reads lists out of its answer: ok gets
 * the answer's data when the call has no error; failed (when given) gets the errors, or null when
 * the server could not be reached.
 */
using System;
using System.Collections.Generic;

public static class ServerCalls
{
    public static void Send(string call, Dictionary<string, object> parameters, Action<Data> ok, Action<ErrorsData> failed = null, bool priority = false)
    {
        var apiCall = new APICall(call, parameters, (data, errors) =>
        {
            if (errors != null && errors.HasErrors()) failed?.Invoke(errors);
            else ok(data);
        }, _ => failed?.Invoke(null));
        if (priority) API.DoPriorityApiCall(apiCall);
        else API.DoSingleApiCall(apiCall);
    }

    /// <summary>The objects of the list under key, each made into a T; empty when there is none.</summary>
    public static List<T> List<T>(Data data, string key, Func<Data, T> make)
    {
        var list = new List<T>();
        if (data != null && data.Get(key) is List<object> raw)
            foreach (object o in raw) list.Add(make(new Data(o)));
        return list;
    }
}
