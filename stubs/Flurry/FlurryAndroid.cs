// Stand-in for the Flurry analytics plug-in (FlurryAndroid): records the sessions and events it is
// given and writes them to the log.
using System.Collections.Generic;
using System.Linq;

public class FlurryAndroid
{
    static FlurryAndroid s_instance;
    public static FlurryAndroid Instance => s_instance ??= new FlurryAndroid();

    public int SessionsStarted { get; private set; }
    public List<KeyValuePair<string, Dictionary<string, string>>> Events { get; } = new List<KeyValuePair<string, Dictionary<string, string>>>();

    public void onStartSession(string apiKey)
    {
        SessionsStarted++;
        UnityEngine.Debug.Log("Flurry: session started");
    }

    public void logEvent(string eventName) => Record(eventName, null);

    public void logEvent(string eventName, Dictionary<string, string> parameters) => Record(eventName, new Dictionary<string, string>(parameters));

    void Record(string eventName, Dictionary<string, string> parameters)
    {
        Events.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, parameters));
        UnityEngine.Debug.Log("Flurry: event " + eventName + (parameters == null ? "" : " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}"));
    }
}
