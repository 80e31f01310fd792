// Stand-in for the Flurry analytics plug-in (FlurryAndroid): records the sessions and events it is
// given, times the timed events until they end, and writes them to the log.
using System.Collections.Generic;
using System.Linq;

public class FlurryAndroid
{
    static FlurryAndroid s_instance;
    public static FlurryAndroid Instance => s_instance ??= new FlurryAndroid();

    public int SessionsStarted { get; private set; }
    public List<KeyValuePair<string, Dictionary<string, string>>> Events { get; } = new List<KeyValuePair<string, Dictionary<string, string>>>();
    // The timed events not ended yet, with the time they were logged at.
    public Dictionary<string, float> TimedEvents { get; } = new Dictionary<string, float>();

    public void onStartSession(string apiKey)
    {
        SessionsStarted++;
        UnityEngine.Debug.Log("Flurry: session started");
    }

    public void logEvent(string eventName, bool isTimed) => Record(eventName, null, isTimed);

    public void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed) => Record(eventName, new Dictionary<string, string>(parameters), isTimed);

    public void endTimedEvent(string eventName, Dictionary<string, string> parameters)
    {
        if (TimedEvents.Remove(eventName, out float start))
            UnityEngine.Debug.Log("Flurry: event " + eventName + " ended after " + (UnityEngine.Time.time - start) + " s");
    }

    void Record(string eventName, Dictionary<string, string> parameters, bool isTimed)
    {
        Events.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, parameters));
        if (isTimed) TimedEvents[eventName] = UnityEngine.Time.time;
        UnityEngine.Debug.Log("Flurry: event " + eventName + (isTimed ? " (timed)" : "") + (parameters == null ? "" : " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}"));
    }
}
