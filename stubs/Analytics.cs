// Stand-in for the analytics plug-in (Analytics, GoogleUniversalAnalytics), not rebuilt: each hit's
// type, category, action, label, value and non-interaction flag are gathered and kept in sentHits;
// nothing goes over the network.
using System.Collections.Generic;

public static class Analytics
{
    public static GoogleUniversalAnalytics gua = new GoogleUniversalAnalytics();
}

public class GoogleUniversalAnalytics
{
    public enum HitType { Event }

    public class Hit
    {
        public HitType hitType;
        public string category, action, label;
        public int value;
        public bool nonInteraction;
        public override string ToString() => hitType + " " + category + "/" + action + "/" + label + " = " + value + (nonInteraction ? " (non-interaction)" : string.Empty);
    }

    public readonly List<Hit> sentHits = new List<Hit>();
    Hit hit;

    public void beginHit(HitType type) { hit = new Hit { hitType = type }; }
    public void addEventCategory(string category) { hit.category = category; }
    public void addEventAction(string action) { hit.action = action; }
    public void addEventLabel(string label) { hit.label = label; }
    public void addEventValue(int value) { hit.value = value; }
    public void addNonInteractionHit() { hit.nonInteraction = true; }
    public void sendHit() { sentHits.Add(hit); }
}
